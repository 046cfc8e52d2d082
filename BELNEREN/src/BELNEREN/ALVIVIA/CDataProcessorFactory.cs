/*
 * Builds an IDataProcessor for a requested processor type, choosing among each concrete class's
 * constructors by which of the optional message and encoding-character strings are supplied. The
 * two shorter Make overloads fill the missing arguments with null and pass them to the
 * three-argument Make. That overload first turns empty strings into null, so "" and an omitted
 * argument pick the same constructor.
 */
namespace BELNEREN.ALVIVIA
{

    public class CDataProcessorFactory
    {
        public static IDataProcessor Make(eDataProcessorType teProcessorType) {
            return Make(teProcessorType, null, null);
        }
        public static IDataProcessor Make(eDataProcessorType teProcessorType, string tsMessage) {
            return Make(teProcessorType, tsMessage, null);
        }

        /// <summary>
        /// A type not matched by any case raises CIFLException instead of returning null, so every
        /// handled case returns a constructed processor.
        /// </summary>
        public static IDataProcessor Make(eDataProcessorType teProcessorType, string tsMessage, string tsEncodingCharacters)
        {
            IDataProcessor loDataProcessor = null;

            // Turning "" into null here lets CRecord pass string.Empty to mean "no message";
            // without it, the message-taking constructors would receive an empty message.
            if (tsMessage == string.Empty) {
                tsMessage = null;
            }

            if (tsEncodingCharacters == string.Empty) {
                tsEncodingCharacters = null;
            }

            // Example: Make(CDelimitedProcessor, "", ",") turns the message into null, fails the
            // first test and calls new CDelimitedProcessor(","), so the processor starts without a
            // message.
            switch (teProcessorType) { 
                 // HL7 and X12 processors take only the message in their constructor. Encoding
                 // characters, when given, are set afterwards through the EncodingCharacters
                 // property; otherwise the constructor's own value stays.
                 case eDataProcessorType.CHL7Processor:                 if(tsMessage != null){loDataProcessor = new CHL7Processor(tsMessage);}else { loDataProcessor = new CHL7Processor(); }
                                                                        if(tsEncodingCharacters != null){loDataProcessor.EncodingCharacters = tsEncodingCharacters;}
                                                                        break;
                 // Delimited, fixed-length and database processors take the encoding characters
                 // first. A message is passed only together with encoding characters, so a message
                 // given alone ends in the parameterless constructor.
                 case eDataProcessorType.CDelimitedProcessor:           if(tsMessage != null && tsEncodingCharacters != null ) { loDataProcessor = new CDelimitedProcessor(tsEncodingCharacters, tsMessage); }
                                                                        else if (tsEncodingCharacters != null ) { loDataProcessor = new CDelimitedProcessor(tsEncodingCharacters); }
                                                                        else {loDataProcessor = new CDelimitedProcessor();}
                                                                        break;
                 case eDataProcessorType.CFixedLengthProcessor:         if (tsMessage != null && tsEncodingCharacters != null) { loDataProcessor = new CFixedLengthProcessor(tsEncodingCharacters, tsMessage); }
                                                                        else if (tsEncodingCharacters != null) { loDataProcessor = new CFixedLengthProcessor(tsEncodingCharacters); }
                                                                        else { loDataProcessor = new CFixedLengthProcessor(); }
                                                                        break;
                 // Token, e-mail and XML processors use only the message, and any encoding
                 // characters are not applied to them.
                 case eDataProcessorType.CTokenProcessor:               if(tsMessage != null){loDataProcessor = new CTokenProcessor(tsMessage);}else { loDataProcessor = new CTokenProcessor(); }
                                                                        break;
                 case eDataProcessorType.CX12Processor:                 if (tsMessage != null) { loDataProcessor = new CX12Processor(tsMessage); } else { loDataProcessor = new CX12Processor(); }
                                                                        if (tsEncodingCharacters != null) { loDataProcessor.EncodingCharacters = tsEncodingCharacters; }
                                                                        break;
                 // The printer-dump processor always gets both values, so null reaches its
                 // constructor for either one that was missing or empty.
                 case eDataProcessorType.CPrinterDumpProcessor:         loDataProcessor = new CPrinterDumpProcessor(tsEncodingCharacters, tsMessage);
                                                                        break;
                 case eDataProcessorType.CEMailProcessor:               if(tsMessage != null){loDataProcessor = new CEMailProcessor(tsMessage);}else { loDataProcessor = new CEMailProcessor(); }
                                                                        break;
                 case eDataProcessorType.CDatabaseProcessor:            if (tsMessage != null && tsEncodingCharacters != null) { loDataProcessor = new CDatabaseProcessor(tsEncodingCharacters, tsMessage); }
                                                                        else if (tsEncodingCharacters != null) { loDataProcessor = new CDatabaseProcessor(tsEncodingCharacters); }
                                                                        else { loDataProcessor = new CDatabaseProcessor(); }
                                                                        break;
                 case eDataProcessorType.CXMLDataProcessor:             if (tsMessage != null) { loDataProcessor = new CXMLDataProcessor(tsMessage); }
                                                                        else { loDataProcessor = new CXMLDataProcessor(); }
                                                                        break;
                 // The error carries the unmatched enum value's name as its message argument.
                 default:                                               throw new CIFLException(eALVIVIAMessageCode.IFLMESSAGE_052, new string[] { teProcessorType.ToString() });            
            }

            return loDataProcessor;
        }

    }// public class CDataProcessorFactory

}// namespace BELNEREN.ALVIVIA
