/*
 * Decides whether a record is ignored, rejected or accepted, using numbered criteria in one
 * node.ini section. The constructor requires the section to exist and its Type to be Ignore or
 * Reject. It takes the data processor type from its arguments, or otherwise from the section's
 * DataProcessorType key. ValidateRecord walks DataPath1, DataPath2, and so on up to the first
 * missing path, extracting each value through an XMP translator. A value is flagged when its value
 * map returns the ignore string or when its regular expression does not match. Any flagged value
 * turns the whole record into Ignore or Reject according to Type; otherwise it is Valid. The
 * string and data-processor overloads rebuild their input as a CRecord and reach the same core.
 */
using System;
using System.Collections;


namespace BELNEREN.ALVIVIA
{
    /// <summary>
	/// This class validates Raw Message Data.
	/// </summary>
	public class CValidateRecord
	{
		#region Member declarations.
			/// <summary>
			/// Opened on node.ini in the constructor. Every criteria key is read through it on
			/// every ValidateRecord call.
			/// </summary>
			private CINIAccessor moINIAccessor;
			/// <summary>
			/// Replaced by the processor of each CRecord that is validated, so the string overload
			/// parses with whichever processor was seen last.
			/// </summary>
			private IDataProcessor moDataProcessor;
			private string msSectionName;	
			private string msNodePath;
            /// <summary>
            /// Caches value mappers by map file name, so each map file is loaded once per instance
            /// across all records.
            /// </summary>
            private Hashtable maMapTables = new Hashtable(5); 
            private string msValidationType = string.Empty;
		#endregion
		#region Constructors
		/// <summary>
		/// Knowing DataProcessor an encoding characters of the specified data. 
		/// Data will identify the data processor class recording key specified.
		/// </summary>
		public CValidateRecord(string tsNodePath, string tsSectionName) : 
		this(tsNodePath, tsSectionName, eDataProcessorType.Unknown, null)
			{}

		/// <summary>
		/// Creates a CValidateRecord. 
		/// </summary>
		public CValidateRecord(string tsNodePath, string tsSectionName,
			eDataProcessorType teDataProcessorType, string tsEncodingCharacters)
		{
			// Both null and empty section names throw before node.ini is opened.
			if (tsSectionName == null || tsSectionName == string.Empty)
			{
				throw(new CIFLException(eALVIVIAMessageCode.INISectionNameEmpty));
			}
			moINIAccessor = new CINIAccessor(System.IO.Path.Combine(tsNodePath, "node.ini"));
			// IsInList returns "0" when the section name is not among the file's sections.
			if (CFunctions.IsInList(tsSectionName, moINIAccessor.Sections) == "0")
			{
				throw(new CIFLException(eALVIVIAMessageCode.SectionNotFound, tsSectionName));
			}

			msNodePath = tsNodePath; 
			msSectionName = tsSectionName;
			// Unknown means the processor type and encoding are taken from the section; the
			// two-argument constructor always comes this way.
			if (teDataProcessorType == eDataProcessorType.Unknown)
			{
				string lsDataProcessorType;
				lsDataProcessorType = moINIAccessor.GetKeyValue(tsSectionName,"DataProcessorType"); 
				tsEncodingCharacters = moINIAccessor.GetKeyValue(tsSectionName,"DataEncodingCharacters"); 
				// An empty encoding value is turned into null before it reaches the factory.
				if (tsEncodingCharacters == string.Empty)
				{
					tsEncodingCharacters = null;
				}				        			
				// If the section has no DataProcessorType, the type stays Unknown and no processor
				// is made. The string overload then throws DataProcessorNotAvailiable.
				if (lsDataProcessorType != null && lsDataProcessorType != 
					string.Empty)
				{
					teDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType),
						lsDataProcessorType); 				
				}
			}
			if (teDataProcessorType != eDataProcessorType.Unknown)
			{
                // The processor is created with no data; the string overload later parses records
                // into it.
                moDataProcessor = CDataProcessorFactory.Make(teDataProcessorType, null, tsEncodingCharacters);
			}

            msValidationType = moINIAccessor.GetKeyValue(tsSectionName, "Type");
            // The comparison is exact and case-sensitive, so a missing or differently cased Type
            // throws UnsupportedValidationType.
            if (msValidationType != "Ignore" && msValidationType != "Reject")
                throw (new CIFLException(eALVIVIAMessageCode.UnsupportedValidationType, msValidationType));
		}

		#endregion

		/// <summary>
		/// Gets instance of the parser.
		/// </summary>
		public IDataProcessor DataProcessor
		{
			get {return moDataProcessor;}
		}
		           
        public eRecordDispositionType ValidateRecord(CRecord toInputRecord,
            out string tsMessage)
        {
            // The record's own processor decides below whether values are trimmed (fixed length)
            // or unescaped (HL7).
            moDataProcessor = toInputRecord.DataProcessor;
            tsMessage = null;
            string lsLogMessage = null;
            string lsRegExprLogMessage = null;
            // This starting value is always overwritten by the disposition decision at the end.
            eRecordDispositionType retStatus = eRecordDispositionType.Ignore;
            
            // iterate thru possible strings/data
            CXMPTranslator loXlator = new CXMPTranslator(string.Empty, msNodePath);
            loXlator.InputRecord = toInputRecord;

            // The loop runs until the first missing DataPathN key. For example, with DataPath1 and
            // DataPath3 but no DataPath2, only criterion 1 is checked.
            for (int lnCount = 1; lnCount < int.MaxValue; lnCount++)
            {
                string lsDataPathKey = "DataPath" + lnCount.ToString();
                string lsDataNameKey = "DataName" + lnCount.ToString();
                string validateValueMapKey = "Map" + lnCount.ToString();
                string validateIgnoreValueKey = "IgnoreString" + lnCount.ToString();
                string validateMapOptionKey = "MapOption" + lnCount.ToString();
                // 'Regular Expression'
                string validateRegExKey = "RegExpression" + lnCount.ToString();

                string lsDataPathValue = moINIAccessor.GetKeyValue(msSectionName, lsDataPathKey);
                string lsDataNameValue = moINIAccessor.GetKeyValue(msSectionName, lsDataNameKey);
                string validateValueMap = moINIAccessor.GetKeyValue(msSectionName, validateValueMapKey);
                string validateIgnoreValue = moINIAccessor.GetKeyValue(msSectionName, validateIgnoreValueKey);
                // Defaults apply per criterion: IGNORE as the ignore string and ExactMatch as the
                // map option.
                if (validateIgnoreValue == null || validateIgnoreValue == string.Empty)
                {
                    validateIgnoreValue = "IGNORE";
                }
                string validateMapOption = moINIAccessor.GetKeyValue(msSectionName, validateMapOptionKey);
                if (validateMapOption == null || validateMapOption == string.Empty)
                {
                    validateMapOption = "ExactMatch";
                }
                string validateRegEx = moINIAccessor.GetKeyValue(msSectionName, validateRegExKey);
                // The break comes only after all keys for this index have been read, so a
                // criterion without a path ends the loop and none of its settings are used.
                if (lsDataPathValue == null || lsDataPathValue == string.Empty)
                {
                    break; // no more dataPathKey, get out of for loop.
                }

                //Evaluate DataPath value using XMP translate technique.                
                string lsCurrentDataValue = loXlator.parseDataExpression(lsDataPathValue, null, true);

                // Fixed-length values carry padding and are trimmed. The null check guards the
                // Trim.
                if (moDataProcessor is CFixedLengthProcessor)
                {
                    // trim the DataValue from XMP
                    lsCurrentDataValue = lsCurrentDataValue == null ? null : lsCurrentDataValue.Trim();
                }
                // A missing value becomes an empty string, so the map and the regex both see ""
                // rather than null.
                if (lsCurrentDataValue == null)
                {
                    lsCurrentDataValue = string.Empty;
                }
                // HL7 escape sequences are decoded with the processor's encoding characters before
                // the value is compared.
                if (moDataProcessor is CHL7Processor)
                {
                    lsCurrentDataValue = CHL7Processor.UnEscape(moDataProcessor.EncodingCharacters, lsCurrentDataValue);
                }

                // if Mapfile and validateValueMap is valid then do follwing              
                if (validateValueMap != null && validateValueMap.Trim() != string.Empty
                    && validateIgnoreValue != null && validateIgnoreValue != string.Empty &&
                    validateMapOption != null && validateMapOption != string.Empty)
                {
                    validateValueMap = validateValueMap.Trim();

                    // Enum.Parse is case-sensitive and throws for a MapOption that is not an
                    // eMapOptions name.
                    eMapOptions myMapOpt = (eMapOptions)Enum.Parse(typeof(eMapOptions), validateMapOption);

                    // get the Value Mapping instance to work with
                    string tmpFileName = CValueMapper.GetMapFileName(msNodePath, validateValueMap);
                    // A mapper is added only on first use of a map file and then taken from the
                    // cache.
                    if (maMapTables[tmpFileName] == null)
                    {
                        maMapTables.Add(tmpFileName, new CValueMapper(msNodePath, validateValueMap));
                    }
                    CValueMapper myMapTable = (maMapTables[tmpFileName] as CValueMapper);
                    
                    string msg = string.Empty;
                    // A value counts as flagged only when the mapper's output text equals the
                    // ignore string exactly.
                    myMapTable.MapValue(lsCurrentDataValue, out msg, myMapOpt);
                    if (msg == validateIgnoreValue)
                    {
                    	// Entries are joined with commas and each begins with a space. For
                    	// example, DataName1 "Facility" with value "X1", then DataName2 "Code"
                    	// with value "7", gives " Facility/X1, Code/7".
                    	if ( lsLogMessage != null )
                    		lsLogMessage += ",";
                    	// The friendly DataName is preferred; without one, the raw data path
                    	// labels the value.
                    	if ( lsDataNameValue != null && lsDataNameValue != string.Empty )
                    		lsLogMessage += string.Format(" {0}/{1}", lsDataNameValue, lsCurrentDataValue);
                    	else
                    		lsLogMessage += string.Format(" {0}/{1}", lsDataPathValue, lsCurrentDataValue);
                	}                    
                }
                // if RegEx Expression then do the REVExpression match.
                if ( (validateRegEx != null) && (validateRegEx != string.Empty))
                {
                	// if there is no match than we will log the failed check.
                	if (CFunctions.IsRegexMatch(lsCurrentDataValue, validateRegEx, true) == "0")
                	{
                    	// Failed regex checks build their own list in the same format, separate
                    	// from the map list, so one value can appear in both.
                    	if ( lsRegExprLogMessage != null )
                    		lsRegExprLogMessage += ",";
                    	if ( lsDataNameValue != null && lsDataNameValue != string.Empty )
                    		lsRegExprLogMessage += string.Format(" {0}/{1}", lsDataNameValue, lsCurrentDataValue);
                    	else
                    		lsRegExprLogMessage += string.Format(" {0}/{1}", lsDataPathValue, lsCurrentDataValue);
                    }
                }
            }
            
            if ( (lsLogMessage != null) || (lsRegExprLogMessage != null) )
            {
            	// The action word "ignored" or "rejected" follows the section's Type.
            	string lsTemp = String.Format(ALVIVIAMessages.ValidationFailed, 
                    (msValidationType == "Ignore" ? "ignored" : "rejected"), lsLogMessage);
            	if (lsLogMessage != null) 
            	{
            		lsTemp += String.Format(ALVIVIAMessages.ValidationFailedMessage, lsLogMessage);
            	} 
            	if (lsRegExprLogMessage != null)
                {
                    // When both kinds failed, the map part comes first and "; and " joins it to
                    // the regex part.
                    if (lsLogMessage != null) lsTemp += "; and ";
                    lsTemp += String.Format(ALVIVIAMessages.ValidationFailedMessageRegExpression,
            			lsRegExprLogMessage);
                }
                tsMessage = lsTemp;
           	}

            // The disposition depends only on whether a message was built, so one flagged value is
            // enough to make the record Ignore or Reject.
            if (tsMessage != null && tsMessage != string.Empty)
            {
                retStatus = msValidationType == "Ignore"
                    ? eRecordDispositionType.Ignore : eRecordDispositionType.Reject;
            }
            else
            {
                retStatus = eRecordDispositionType.Valid;
            }
            return retStatus;
        }
        /// <summary>
        /// Validates Record
        /// </summary>
        /// <param name="toInputDataProcessor">Should be half parsed. By this moment it will be 
        /// aware about the format before Xlate or HL7 translate to get DataPath value onto.
        /// </param>
        /// <param name="tsMessage">out parameter with description of error.</param>
        /// <returns></returns>
        public eRecordDispositionType ValidateRecord(IDataProcessor toInputDataProcessor,
            out string tsMessage)
		{
            // The processor's serialized text is re-parsed into a new record whose id and batch id
            // are both "0".
            CRecord loInputRecord = new CRecord("0", "0",
                toInputDataProcessor.DataProcessorType, toInputDataProcessor.EncodingCharacters,
                toInputDataProcessor.ToString());
            return ValidateRecord(loInputRecord, out tsMessage);
        }
        /// <summary>
        /// Validates Record
        /// </summary>
        /// <param name="tsRecord">Raw Record Data.</param>
        /// <param name="tsMessage">out parameter with description of error.</param>
        /// <returns></returns>
        public eRecordDispositionType ValidateRecord(string tsRecord, out string tsMessage)
		{
			// The out value is set first so that it is null whenever this overload throws.
			tsMessage = null;
			if (tsRecord == null || tsRecord == string.Empty)
			{
				throw(new CIFLException(eALVIVIAMessageCode.ParameterEmpty, "tsRecord"));
			}
			if (moDataProcessor == null)
			{
				throw(new CIFLException(eALVIVIAMessageCode.DataProcessorNotAvailiable));
			}
			// Parses into the cached processor, then goes through the processor overload, which
			// serializes it back into a fresh CRecord.
			moDataProcessor.Parse(tsRecord);            

            return ValidateRecord(moDataProcessor, out tsMessage);            
		}             
	}
}
