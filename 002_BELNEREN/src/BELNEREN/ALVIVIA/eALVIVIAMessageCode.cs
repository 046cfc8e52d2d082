using System.Xml.Serialization;
using System.Resources;
namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Remarks:
	/// Use ENUMNAME.TOSTRING() to get the English Value.
	/// Use ENUMNAME.VALUE__ to get the underlying integer data type.
	/// Use CTYPE(INTVALUE, COLLATELABELENUM) to explicitely convert from an integer to ENUMNAMESpace.ENUMName value.
	/// Use ENUNMNAME.PARSE(COLLATELABELENUM, STRINGVALUE, IGNORECASE) to initialize an enumeration from a string.
	/// </remarks>
	public enum eALVIVIAMessageCode
	{

		/// <remarks/>
		FileNotFound,

		/// <remarks/>
		SpecialRecordClassFunction,

		/// <remarks/>
		DirectoryNotFound,

		/// <remarks/>
		IncorrectHL7EncodingCharacters,

		/// <remarks/>
		IncorrectX12EncodingCharacters,

		/// <remarks/>
		RequiresEncodingCharacters,

		/// <remarks/>
		InvalidX12SegmentPath,

		/// <remarks/>
		InvalidX12ElementPath,

		/// <remarks/>
		InvalidHL7SegmentName,

		/// <remarks/>
		ParameterIsRequired,

		/// <remarks/>
		InvalidHL7DataPath,

		/// <remarks/>
		EmptyHL7DataProcessor,

		/// <remarks/>
		HL7SegmentIsEmpty,

		/// <remarks/>
		InvalidX12DataValue,

		/// <remarks/>
		InvalidX12DataPath,

		/// <remarks/>
		InvalidX12SegmentName,

		/// <remarks/>
		DuplicateX12SegmentIsNotAllowed,

		/// <remarks/>
		InvalidX12Message,

		/// <remarks/>
		InvalidX12ControlNumber,

		/// <remarks/>
		NullX12Message,

		/// <remarks/>
		SegmentDoesNotExist,

		/// <remarks/>
		InvalidLengthOfX12ElementOfISASegment,

		/// <remarks/>
		X12SegmentIsMissingOrDislocated,

		/// <remarks/>
		SegmentIndexOutOfRange,

		/// <remarks/>
		ElementIndexOutOfRange,

		/// <remarks/>
		SegmentNameIsRequired,

		/// <remarks/>
		EmptyX12DataProcessor,

		/// <remarks/>
		X12STLoopError,

		/// <remarks/>
		X12SegmentRequiredForSet,

		/// <remarks/>
		RepeaterNotSupported,

		/// <remarks/>
		HL7SegmentRequiredForSet,

		/// <remarks/>
		MethodOrOperationNotSupport,

		/// <remarks/>
		SetEncodingCharOnceOnly,

		/// <remarks/>
		SetOneSegmentOnly,

		/// <remarks/>
		HL7CannotContainSeparator,

		/// <remarks/>
		X12CannotContainSeparator,

		/// <remarks/>
		EncodingCharactersCanNotBeNull,

		/// <remarks/>
		ParseMessageIsRequired,

		/// <remarks/>
		IncorrectFixedLengthEncodingCharacters,

		/// <remarks/>
		DataPathNotFound,

		/// <remarks/>
		IncorrectMessageLength,

		/// <remarks/>
		CannotContainRepeaterInNewValue,

		/// <remarks/>
		EmptyTokenDataProcessor,

		/// <remarks/>
		FromSegmentIsAfterToSegment,

		/// <remarks/>
        FieldContainsRepeaters,

		/// <remarks/>
        InvalidHL7AckCode,

		/// <remarks/>
		InvalidTokenFormat,

		/// <remarks/>
		SetEncodingCharsTokenNotSupported,

		/// <remarks/>
		InvalidTokenName,

		/// <remarks/>
        InvalidDataPath,

		/// <remarks/>
	    DataValueContainsEncodingCharacter,

		/// <remarks/>
		TokenMethodNotSupported,

		/// <remarks/>
		UnsupportedDataProcessor,

		/// <remarks/>
		XMPFunctionIsNotDefined,

		/// <remarks/>
		XMPFunctionFoundMultiple,

		/// <remarks/>
		XMPFunctionNotSupportingOut,

		/// <remarks/>
		XMPFunctionParameterCannotConvert,

		/// <remarks/>
		XMPFunctionNotSupportedParameterType,

		/// <remarks/>
		SOBIsEqualEOB,

		/// <remarks/>
		INIPathIsRequired,

		/// <remarks/>
		INIFileDoesNotExist,

		/// <remarks/>
		INISectionNameEmpty,

		/// <remarks/>
		INISectionOrKeyNamesEmpty,

		/// <remarks/>
		XMPFunctionSignatureMismatch,

		/// <remarks/>
		NodePathEmpty,

		/// <remarks/>
		ComparerIsRequired,

		/// <remarks/>
		EmptyFile,

		/// <remarks/>
		InvalidFixedLengthDataPath,

		/// <remarks/>
		InvalidDelimitedDataPath,

		/// <remarks/>
		EmptyFixedLengthProcessor,

		/// <remarks/>
		EmptyDelimitedProcessor,

		/// <remarks/>
		XMPTranslatorError,

		/// <remarks/>
		XMPDataExpressionIsIllFormed,

		/// <remarks/>
		FileTooBigForMemoryBatchSort,

		/// <remarks/>
        OperationAborted,

		/// <remarks/>
		InvalidReportConfiguration,

		/// <remarks/>
		RejectAndIgnoreMessagesNotBothSpecified,

		/// <remarks/>
		ReportRecordIsEmpty,

		/// <remarks/>
		ReportFileAlreadyExists,

		/// <remarks/>
		ReportColumnNameMustBeString,

		/// <remarks/>
		MapFromValueIsRequired,

		/// <remarks/>
		InvalidInputParameter,

		/// <remarks/>
		CanNotConvertToInteger,

		/// <remarks/>
		CCustomFunctionCannotBeInstantiated,

		/// <remarks/>
		BGenAppTypeRequired,

		/// <remarks/>
		BGenNodePathRequired,

		/// <remarks/>
		BGenNodePathDoesNotExist,

		/// <remarks/>
		BGendCreateBatchFailed,

		/// <remarks/>
		BGenRegenerateFailed,

		/// <remarks/>
		MissingINIFile,

		/// <remarks/>
		CannotConvertToFloat,

		/// <remarks/>
		XMPUnknowDataProcessor,

		/// <remarks/>
		HL7FieldIsRequired,

		/// <remarks/>
		HL7DataProcessorRequired,

		/// <remarks/>
		SectionNotFound,

		/// <remarks/>
		DataProcessorNotAvailiable,

		/// <remarks/>
		WrongSortValue,

		/// <remarks/>
		EmptyPrinterDumpProcessor,

		/// <remarks/>
		InvalidValidationType,

		/// <remarks/>
		MissingXMPVariable,

		/// <remarks/>
		InvalidFileEncodingCodePage,

		/// <remarks/>
		AttachmentArraysDontAlignUp,

		/// <remarks/>
		EmptyEMailProcessor,

		/// <remarks/>
		InvalidEMailMessage,

		/// <remarks/>
		XMPUnknowCRecord,

		/// <remarks/>
		InvalidBuildmocOutput,

		/// <remarks/>
		SpecialHL7Field,

		/// <remarks/>
		InvalidNodePathForHeartBeat,

		/// <remarks/>
		RequiredINIKeyMissing,

		/// <remarks/>
		InvalidTimeUnit,
		
		/// <remarks/>
		CDataProcessorInputEncodingCharacterMustEqualSelect,
		
		/// <remarks/>
		CDataProcessorUnsupportedOutputDataEncoding,

		/// <remarks/>
		InvalidNodeIniValue,
		
		/// <remarks/>
		AssemblyNameNotMatch,

		/// <remarks/>
		KeysWithoutValue,
		
		/// <remarks/>
		SQLDBFileNotFound,

		/// <remarks/>
		ScrubLookupTableNotFound,

		/// <remarks/>
		DataProcessorTypeNotMatchInCopyRecord,
		
		/// <remarks/>
		DataProcessorEncodingNotMatchInCopyRecord,
		
		/// <remarks/>
		NoRecordInLookupTable,

		/// <remarks/>
		XMPGlobalVariableNotSet,

		/// <remarks/>
		SegmentNamesMustMatchInConcatenateFields,
	}
}
