using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>
	/// Each message code and each resource text must exist and format with as many arguments as its
	/// callers pass; a text with a placeholder beyond that count fails here.
	/// </summary>
	public class MessageTests
	{
		// Number of arguments the call sites pass, by code or ALVIVIAMessages property
		// (index = count); all others are thrown without arguments and are not formatted.
		static readonly string[] saArgsByCount =
		{
			"",
			"ALVIVIA_ERROR_MSG_CODE0 ALVIVIA_ERROR_MSG_CODE74 ALVIVIA_ERROR_MSG_CODE9 AckCodeMustBeAA_AE_AR AttemptedSegmentDuplication "
			+ "BATCHGROUPER_FILENAME_NOT_SPECIFIED BATCHGROUPER_PATHSARRAY_NOT_SPECIFIED BGenInvalidNodePath BGenInvalidRegenFile BadMethodCall "
			+ "BatchSortDiskSortInputFileEmpty CLIENTCODE_REQUESTED_FRAMEWORK_SHUTDOWN ConfigEntryBad CorruptedDataObject "
			+ "DataPathMustBeIntegerAndGreaterThan0 EmptySegmentFound EmptyVariableName EmptyX12SegmentBlock FileNotFound "
			+ "FixedLengthFieldDoesNotExist FunctionExecutionError FunctionIsNotInTheRecordClass IFLMESSAGE_052 IFLMSG_WATCHDOG_TIMER_EXPIRED "
			+ "INIFileDoesNotExist InvalidDataPath InvalidEncoding InvalidEncodingCharacterList InvalidEncodingCharacters InvalidFloatNumber "
			+ "InvalidHL7SegmentName InvalidINISequenceValue InvalidSegmentArrangement InvalidTimeUnitForHeartBeat InvalidTokenName "
			+ "InvalidUseOfSubElementInSegmentBlock InvalidX12ElementPath InvalidX12MessageFormat InvalidX12SegmentName InvalidX12SegmentPath "
			+ "MethodNotImplemented MethodNotSupported NodePathNotFound NodeStoppedDuringXMPTranslate NonNumericOrEmptyFixedLengthDataPath "
			+ "OperationNotApplicable ParameterEmpty ParameterIsNullorEmpty PathIsNullOrNotExists ProcessingStatusLevelUpdateFailed "
			+ "RepeatersNotAllowed ReportRecordHasMalformedKey ScrubDBDoNotExist ScrubDBRecordsEmpty SectionNotFound SegmentDataPathIsRequired "
			+ "SegmentMultipleFoundAndSegmentNameIsRequired SegmentNameIsRequired SetDataPathMustBeNonNegativeInteger TimerCanceled "
			+ "TokenNotInContext UnknownOrMissingElement UnrecognizedEncodingCharacters UnsupportedValidationType ValidationFailedMessage "
			+ "ValidationFailedMessageRegExpression ValueMapFileNotFound VariableDoesNotExistInGlobalVariableList WatchDogThreadReportedFailure "
			+ "XMPHL7TransformationNotDefined XMPTranslatorCanNotFindTheDesiredFunction XMPTranslatorCannotFindFunction "
			+ "XMPTranslatorInvalidDataProcessor XMPTranslatorInvalidFormat XMPTranslatorInvalidRecord XMPTranslatorInvalidXMPVariable "
			+ "XMPTranslatorXMPPathMissing XPathInvalid",
			"ALVIVIA_ERROR_MSG_CODE58 ArgsReadPathFromExceedsReadPathTo DataPathDoesNotPointToAField DataPathIsInvalid ElementIndexOutOfRange "
			+ "EncodingCharaterStringIsNotValid INIEntryNotFound InvalidIncomingFixedLengthMessage InvalidX12ISALength MimeParseError "
			+ "MissingOrWrongINIEntry NewMandatoryKeys RepeaterIsRequired ReportConfigurationFileIsInvalid ScrubDBTableNotExist "
			+ "SegmentIndexOutOfRange SegmentIndexesOutOfRange TsdataValueCannotContainSeparator ValidationFailed "
			+ "XMPFunctionEncodingCharactersDoNotMatch XMPFunctionProcessorTypeDoNotMatch XMPTranslatorInvalidFunctionArgument",
			"BatchSortMemorySortExceedMaxFileSize FunctionParameterTypeMismatch RepeaterIsNotValidHere UnsupportedBatchType "
			+ "XMPTranslateFailedDueToException",
			"HL7SegmentDelimitersFound InvalidAssemblyInConfigFiles InvalidUseOfSegmentSeparatorToSet",
		};

		[Fact]
		public void CIFLExceptionCarriesFormattedTextWithBatchAndRecordId()
		{
			// The record id comes before the batch id in the call, but the text shows the batch
			// first, and the record id is trimmed (" r1 " becomes 'r1').
			CIFLException loEx = new CIFLException(" r1 ", "b1", eALVIVIAMessageCode.SegmentNameIsRequired, "1.2");

			Assert.Equal("BatchId: 'b1'.\tRecordId: 'r1'.\tSegment name is required for token path, 1.2.", loEx.Message);
		}

		[Fact]
		public void EveryCodeAndMessageHasATextThatFormatsWithItsCallersArguments()
		{
			// ALVIVIAMessages is not public, so it is found by name and its texts are read as
			// static non-public string properties.
			Type loMessages = typeof(CIFLException).Assembly.GetType("BELNEREN.ALVIVIA.ALVIVIAMessages");
			string[] laProperties = loMessages.GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToArray();
			ResourceManager loResources = new ResourceManager("BELNEREN.ALVIVIA.ALVIVIAMessages", typeof(CIFLException).Assembly);

			// Union drops a name that is both a code and a property, so it is checked once,
			// through the code branch.
			foreach (string lsName in Enum.GetNames(typeof(eALVIVIAMessageCode)).Union(laProperties))
			{
				// Gives -1 for an unlisted name; index 0 is never matched, so it stays empty. For
				// example, SegmentIndexesOutOfRange is at index 2 and gets "a0", "a1".
				int lnArgs = Array.FindIndex(saArgsByCount, s => s.Split(' ').Contains(lsName));
				// Null, not an empty array, marks a text that is never formatted.
				string[] laArgs = lnArgs < 1 ? null : Enumerable.Range(0, lnArgs).Select(i => "a" + i).ToArray();
				// Codes go through CIFLException, which formats its text with the arguments;
				// the other texts are formatted by their callers.
				string lsText = null;
				Exception loError = Record.Exception(() =>
				{
					if (Enum.IsDefined(typeof(eALVIVIAMessageCode), lsName))
						lsText = new CIFLException((eALVIVIAMessageCode)Enum.Parse(typeof(eALVIVIAMessageCode), lsName), laArgs).Message;
					else
					{
						lsText = (string)loMessages.GetProperty(lsName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
						if (laArgs != null)
							lsText = string.Format(lsText, laArgs);
					}
				});
				// A failure names the code or property and the exception text, so one run lists
				// every bad entry.
				Assert.True(loError == null && !string.IsNullOrEmpty(lsText), lsName + ": " + (loError == null ? "no text" : loError.Message));
			}
		}
	}
}
