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

		/// <remarks/>
		ALVIVIA_ERROR_MSG_CODE0,

		/// <remarks/>
		ALVIVIA_ERROR_MSG_CODE58,

		/// <remarks/>
		ALVIVIA_ERROR_MSG_CODE74,

		/// <remarks/>
		ALVIVIA_ERROR_MSG_CODE9,

		/// <remarks/>
		AckCodeMustBeAA_AE_AR,

		/// <remarks/>
		ArgsReadPathFromExceedsReadPathTo,

		/// <remarks/>
		AttemptedSegmentDuplication,

		/// <remarks/>
		BATCHGROUPER_FILENAME_NOT_SPECIFIED,

		/// <remarks/>
		BATCHGROUPER_PATHSARRAY_NOT_SPECIFIED,

		/// <remarks/>
		BGenInvalidNodePath,

		/// <remarks/>
		BGenInvalidRegenFile,

		/// <remarks/>
		BadMethodCall,

		/// <remarks/>
		BatchSortDiskSortInputFileEmpty,

		/// <remarks/>
		BatchSortMemorySortExceedMaxFileSize,

		/// <remarks/>
		CLIENTCODE_REQUESTED_FRAMEWORK_SHUTDOWN,

		/// <remarks/>
		ConfigEntryBad,

		/// <remarks/>
		CorruptedDataObject,

		/// <remarks/>
		DataPathDoesNotPointToAField,

		/// <remarks/>
		DataPathIsInvalid,

		/// <remarks/>
		DataPathMustBeIntegerAndGreaterThan0,

		/// <remarks/>
		EmptySegmentFound,

		/// <remarks/>
		EmptyVariableName,

		/// <remarks/>
		EmptyX12SegmentBlock,

		/// <remarks/>
		EncodingCharaterStringIsNotValid,

		/// <remarks/>
		FixedLengthFieldDoesNotExist,

		/// <remarks/>
		FunctionExecutionError,

		/// <remarks/>
		FunctionIsNotInTheRecordClass,

		/// <remarks/>
		FunctionParameterTypeMismatch,

		/// <remarks/>
		HL7SegmentDelimitersFound,

		/// <remarks/>
		IFLMESSAGE_052,

		/// <remarks/>
		IFLMSG_WATCHDOG_TIMER_EXPIRED,

		/// <remarks/>
		INIEntryNotFound,

		/// <remarks/>
		InvalidAssemblyInConfigFiles,

		/// <remarks/>
		InvalidEncoding,

		/// <remarks/>
		InvalidEncodingCharacterList,

		/// <remarks/>
		InvalidEncodingCharacters,

		/// <remarks/>
		InvalidFloatNumber,

		/// <remarks/>
		InvalidINISequenceValue,

		/// <remarks/>
		InvalidIncomingFixedLengthMessage,

		/// <remarks/>
		InvalidSegmentArrangement,

		/// <remarks/>
		InvalidTimeUnitForHeartBeat,

		/// <remarks/>
		InvalidUseOfSegmentSeparatorToSet,

		/// <remarks/>
		InvalidUseOfSubElementInSegmentBlock,

		/// <remarks/>
		InvalidX12ISALength,

		/// <remarks/>
		InvalidX12MessageFormat,

		/// <remarks/>
		MethodNotImplemented,

		/// <remarks/>
		MethodNotSupported,

		/// <remarks/>
		MimeParseError,

		/// <remarks/>
		MissingOrWrongINIEntry,

		/// <remarks/>
		NewMandatoryKeys,

		/// <remarks/>
		NodePathNotFound,

		/// <remarks/>
		NodeStoppedDuringXMPTranslate,

		/// <remarks/>
		NonNumericOrEmptyFixedLengthDataPath,

		/// <remarks/>
		OperationNotApplicable,

		/// <remarks/>
		ParameterEmpty,

		/// <remarks/>
		ParameterIsNullorEmpty,

		/// <remarks/>
		PathIsNullOrNotExists,

		/// <remarks/>
		ProcessingStatusLevelUpdateFailed,

		/// <remarks/>
		RepeaterIsNotValidHere,

		/// <remarks/>
		RepeaterIsRequired,

		/// <remarks/>
		RepeatersNotAllowed,

		/// <remarks/>
		ReportConfigurationFileIsInvalid,

		/// <remarks/>
		ReportRecordHasMalformedKey,

		/// <remarks/>
		ScrubDBDoNotExist,

		/// <remarks/>
		ScrubDBRecordsEmpty,

		/// <remarks/>
		ScrubDBTableNotExist,

		/// <remarks/>
		SegmentDataPathIsRequired,

		/// <remarks/>
		SegmentIndexesOutOfRange,

		/// <remarks/>
		SegmentMultipleFoundAndSegmentNameIsRequired,

		/// <remarks/>
		SetDataPathMustBeNonNegativeInteger,

		/// <remarks/>
		TimerCanceled,

		/// <remarks/>
		TokenNotInContext,

		/// <remarks/>
		TsdataValueCannotContainSeparator,

		/// <remarks/>
		UnknownOrMissingElement,

		/// <remarks/>
		UnrecognizedEncodingCharacters,

		/// <remarks/>
		UnsupportedBatchType,

		/// <remarks/>
		UnsupportedValidationType,

		/// <remarks/>
		ValueMapFileNotFound,

		/// <remarks/>
		VariableDoesNotExistInGlobalVariableList,

		/// <remarks/>
		WatchDogThreadReportedFailure,

		/// <remarks/>
		XMPFunctionEncodingCharactersDoNotMatch,

		/// <remarks/>
		XMPFunctionProcessorTypeDoNotMatch,

		/// <remarks/>
		XMPHL7TransformationNotDefined,

		/// <remarks/>
		XMPTranslateFailedDueToException,

		/// <remarks/>
		XMPTranslatorCanNotFindTheDesiredFunction,

		/// <remarks/>
		XMPTranslatorCannotFindFunction,

		/// <remarks/>
		XMPTranslatorInvalidDataProcessor,

		/// <remarks/>
		XMPTranslatorInvalidFormat,

		/// <remarks/>
		XMPTranslatorInvalidFunctionArgument,

		/// <remarks/>
		XMPTranslatorInvalidRecord,

		/// <remarks/>
		XMPTranslatorInvalidXMPVariable,

		/// <remarks/>
		XMPTranslatorXMPPathMissing,

		/// <remarks/>
		XPathInvalid,
	}
}
