using System;
using System.IO;
using System.Collections;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Base Abstract Interface Class for all interface classes.
	/// </summary>
	public abstract class CISInterface
	{
        #region Member declarations.

        protected CFunctions moFunctions;

        protected eDataProcessorType meInputDataProcessorType;
        protected eDataProcessorType meOutputDataProcessorType;

        protected string msInputDataEncodingCharacters;
        protected string msOutputDataEncodingCharacters;

        protected CINIAccessor moNodeIni;
        private System.DateTime mdIniLastWriteTime = System.DateTime.MinValue;

        private System.DateTime moLastWatchDogKick = System.DateTime.MinValue;
        /// <summary>
        /// kickWatchDogTimer calls the host's delegate at most once per this many seconds.
        /// </summary>
        private int mnSecondsBetweenWatchDogKicks = 5;

        // optimization members.
        private CXMPTranslator moAckTranslator;
        private CValidateRecord moRejectRecordValidator;
        private CValidateRecord moIgnoreRecordValidator;
        // keep instance of CXlator instances in hash table
        private Hashtable moXmpHash;

        private string msNodePath;
        private string msINIFilePath;

        private CRecord moCRecordInput;
        private Delegate mdUpdateTimestampDelegate;

        private CConfigurationUpgrade moConfigurationUpgrade;
        protected string msConfiguration;

        #endregion

        #region Properties
        /// <summary>
        /// The numeric order matters: WriteLine writes a line only when its level is at most
        /// TracingLevel.
        /// </summary>
        public enum TracingType { Off = 0, Error = 1, Warning = 2, Info = 3, Verbose = 4 }

        private string msInterfaceName;
        private TracingType meTracingLevel;
        public TracingType TracingLevel
        {
            get { return meTracingLevel; }
            set { meTracingLevel = value; }
        }

        public CFunctions Functions
        {
            get { return moFunctions; }
        }
        #endregion

        //Constructor
        /// <summary>
        /// Initializes the CISInterface instance.
        /// </summary>
        public CISInterface(string tsNodePath)
        {
            // The instance is not kept, so only the work its constructor does counts.
            CPatchInterface loPatchInterface = new CPatchInterface(tsNodePath);// (Please don't remove it!)
            // Set member variables
            msNodePath = tsNodePath;
            msINIFilePath = Path.Combine(msNodePath, "node.ini");

            // mdIniLastWriteTime starts at DateTime.MinValue, so this first call always loads
            // moNodeIni. The reads below depend on it.
            ReloadIniValuesIfRequired();

            moFunctions = new CFunctions(tsNodePath);

            moXmpHash = new Hashtable(10);

            //assigning values
            meInputDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType),
                moNodeIni.GetKeyValue("Format", "InputDataProcessorName", "CHL7Processor"));
            msInputDataEncodingCharacters = moNodeIni.GetKeyValue("Format", "InputDataEncodingCharacters", String.Empty);
            // Enum.Parse, here and for the input type above, is case-sensitive and throws on a
            // name that is not a member of eDataProcessorType, so a misspelt processor name stops
            // construction. Missing keys fall back to CHL7Processor for input and CTokenProcessor
            // for output.
            meOutputDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType),
                moNodeIni.GetKeyValue("Format", "OutputDataProcessorName", "CTokenProcessor"));
            msOutputDataEncodingCharacters = moNodeIni.GetKeyValue("Format", "OutputDataEncodingCharacters", String.Empty);

            // Cache of Validators - Optimization
            if (moNodeIni.HasSection("RejectCriteria"))
                moRejectRecordValidator = new CValidateRecord(tsNodePath, "RejectCriteria",
                    meInputDataProcessorType, msInputDataEncodingCharacters);

            // Both validators exist only for criteria sections that node.ini has at construction;
            // the public IsValidRecord never adds one later.
            if (moNodeIni.HasSection("IgnoreCriteria"))
                moIgnoreRecordValidator = new CValidateRecord(tsNodePath, "IgnoreCriteria",
                    meInputDataProcessorType, msInputDataEncodingCharacters);

            // One input record is built here and re-parsed for every GetAck call.
            moCRecordInput = new CRecord("1", "1", meInputDataProcessorType,
                msInputDataEncodingCharacters, "");

            // The interface name is the first three characters of the last path segment, e.g.
            // "...\\ABC01" gives "ABC". Substring throws if that segment is shorter than three
            // characters, including when the path ends in a separator.
            msInterfaceName = msNodePath.Substring(msNodePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1, 3);
            // With tracing Off by default, WriteLine writes nothing until TracingLevel is raised.
            meTracingLevel = TracingType.Off;

            moConfigurationUpgrade = new CConfigurationUpgrade(msNodePath);
            // The configuration upgrade runs last, after the ini-based members are set.
            msConfiguration = moConfigurationUpgrade.UpgradeNow();
        }

        #region Public Methods
        /// <summary>
        /// Create a unique ini file for each thread if needed.  
        /// This function has to be called from the Subclass
        /// </summary>
        /// <param name="tsNodePath"></param>
        public void CreateProcessINIFile(string tsNodePath)
        {
            string fileName = System.IO.Path.Combine(tsNodePath, "process.ini");

            // Only a missing file is created, and it is left empty. The using block closes its
            // handle.
            if (!File.Exists(fileName))
            {
                using (File.Create(fileName)) { };
                CINIAccessor loINIFile = new CINIAccessor(fileName);
            }
        }

        /// <summary>
        /// Checks if the input record is semantically valid
        /// Reports invalid record into <paramref name="tsLogMessage"/>
        /// </summary>
        /// <param name="tsNodePath"></param>
        /// <param name="tsRecord"></param>
        /// <param name="tsAckMessage"></param>
        /// <param name="tsLogMessage"></param>
        /// <returns></returns>
        public virtual bool GetAck(string tsNodePath, string tsRecord, string tsRecordId, out string tsAckMessage,
            out string tsBatchId, out string tsLogMessage)
        {
            // Any exception turns the result into false. A CInterfaceException message is logged
            // as is, and other messages are prefixed "E|".
            bool lbValidRecord = true;//Default to true
            tsAckMessage = String.Empty;
            tsLogMessage = String.Empty;
            tsBatchId = String.Empty;
            // msNodePath takes the path of each call, and WriteLine and the private IsValidRecord
            // then use that folder. msINIFilePath keeps the constructor's path, so node.ini is
            // still read from there.
            msNodePath = tsNodePath;
            try
            {
                ReloadIniValuesIfRequired();

                string lsRawRecord = null;
                CUtil.GetIFSRecordType(tsRecord, out lsRawRecord);

                if (moCRecordInput == null)
                {
                    moCRecordInput = new CRecord(tsRecordId, tsBatchId,
                        meInputDataProcessorType, msInputDataEncodingCharacters, lsRawRecord);
                }
                else
                {
                    // The cached record is re-parsed with the payload stripped by
                    // GetIFSRecordType.
                    moCRecordInput.DataProcessor.Parse(lsRawRecord);
                }

                // Acknowledgements are built only for HL7 input. For other input tsAckMessage
                // stays empty.
                if (meInputDataProcessorType == eDataProcessorType.CHL7Processor)
                {
                    // The key is read from the current moNodeIni on each call, so the choice
                    // between the default ack and the XMP ack follows the loaded file.
                    string lsAckMessageXmp = moNodeIni.GetKeyValue("AckMessage", "AckMessageXMPFile");
                    // Without AckMessageXMPFile, a default HL7 ack is generated from the message
                    // itself.
                    if (lsAckMessageXmp == null || lsAckMessageXmp == String.Empty)
                    {
                        //Generate a default ACK
                        CHL7Processor loHL7Processor = new CHL7Processor(lsRawRecord);
                        tsAckMessage = loHL7Processor.GenerateAck();
                    }
                    else
                    {
                        // The ack translator is built from the first file name seen. Later changes
                        // to that key do not replace it.
                        if (moAckTranslator == null)
                        {
                            moAckTranslator = new CXMPTranslator(lsAckMessageXmp, msNodePath);
                        }
                        // tsBatchId is still empty at this point.
                        tsAckMessage
                            = moAckTranslator.Translate(tsRecordId, tsBatchId, lsRawRecord).DataProcessor.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is CInterfaceException)
                {
                    tsLogMessage = ex.Message;
                }
                else
                {
                    tsLogMessage = "E|" + ex.Message;
                }
                lbValidRecord = false;
            }
            return lbValidRecord;
        }


        /// <summary>
        /// Used by the connections to filter raw records destined for this adapter.  
        /// Optional implementation for Output Adapters.  Default is to accept all raw records.
		/// </summary>
		/// <param name="tsNodePath"></param>
		/// <param name="toInputRecord"></param>
		/// <param name="toReport"></param>
		/// <param name="taLogMessages"></param>
		/// <returns></returns>
        public bool IsValidRecord(string tsNodePath, CRecord toInputRecord, CReport toReport,
            ref ArrayList taLogMessages)
        {
            bool lbIsValidRecord = true;
            try
            {
                string lsInvalidRecordMsg = null;
                // Reject criteria run first, and ignore criteria run only on a record that passed
                // them; criteria without a section in node.ini pass every record. Log prefixes are
                // "I|" for ignore, "N|" for reject, "E|" for other errors and "#|" for the stack trace.
                eRecordDispositionType leRecordDisposition = moRejectRecordValidator == null ? eRecordDispositionType.Valid : moRejectRecordValidator.ValidateRecord(toInputRecord, out lsInvalidRecordMsg);
                if (leRecordDisposition == eRecordDispositionType.Valid && moIgnoreRecordValidator != null) leRecordDisposition = moIgnoreRecordValidator.ValidateRecord(toInputRecord, out lsInvalidRecordMsg);
                switch (leRecordDisposition)
                {
                    case eRecordDispositionType.Ignore:
                        taLogMessages.Add("I|" + lsInvalidRecordMsg);
                        // An ignored record is reported in the fourth AddEntry argument; a
                        // rejected one goes in the third, as does an exception below.
                        if (toReport != null) toReport.AddEntry(toInputRecord.DataProcessor, null, null, lsInvalidRecordMsg + " " + toInputRecord.ToString(),null);
                        lbIsValidRecord = false;
                        break;
                    case eRecordDispositionType.Reject:
                        taLogMessages.Add("N|" + lsInvalidRecordMsg);
                        if (toReport != null) toReport.AddEntry(toInputRecord.DataProcessor, null, lsInvalidRecordMsg + " " + toInputRecord.ToString(), null, null);
                        lbIsValidRecord = false;
                        break;
                    case eRecordDispositionType.Valid:
                        break;
                    default:
                        // This throw is caught below, so an unknown disposition is logged as
                        // "E|Unsupported eRecordDispositionType" with the stack trace, and the
                        // record counts as invalid.
                        throw new Exception("Unsupported eRecordDispositionType");
                }
            }
            catch (Exception ex)
            {
                if (ex is CInterfaceException)
                {
                    taLogMessages.Add(ex.Message);
                }
                else
                {
                    taLogMessages.Add("E|" + ex.Message);
                }
                taLogMessages.Add("#|" + ex.StackTrace);
                // On an exception the record is also reported, and the method returns false.
                if (toReport != null) toReport.AddEntry(toInputRecord.DataProcessor, null, ex.Message + " " + toInputRecord.ToString(), null,null);
                return false;
            }
            return lbIsValidRecord;
        }

        /// <summary>
		/// Used by the connections to filter raw records destined for this adapter.  Optional implementation for Output Adapters
		/// </summary>
		/// <param name="tsNodePath"></param>
		/// <param name="toRecord"></param>
		/// <param name="taLogMessages"></param>
		/// <returns></returns>
        private bool IsValidRecord(string tsNodePath, CRecord toRecord, 
            ref ArrayList taLogMessages)
		{
            // This form writes no report entries, builds its validators from msNodePath, and
            // leaves the record valid for any disposition other than Ignore or Reject.
            bool lbIsValidRecord = true;
            try
            {
                string lsInvalidRecordMsg = null;

                // Validators are created on demand here, for the criteria sections node.ini has.
                // Criteria without a section pass every record.
                if (moRejectRecordValidator == null && moNodeIni.HasSection("RejectCriteria"))
                   moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria",
                     meInputDataProcessorType, msInputDataEncodingCharacters);

                eRecordDispositionType leRecordDisposition = moRejectRecordValidator == null ? eRecordDispositionType.Valid : moRejectRecordValidator.ValidateRecord(toRecord, out
                    lsInvalidRecordMsg);
                if (leRecordDisposition == eRecordDispositionType.Valid)
                {
                    if (moIgnoreRecordValidator == null && moNodeIni.HasSection("IgnoreCriteria"))
                        moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria",meInputDataProcessorType, msInputDataEncodingCharacters);

                    if (moIgnoreRecordValidator != null) leRecordDisposition = moIgnoreRecordValidator.ValidateRecord(toRecord, out lsInvalidRecordMsg);
                }
                switch (leRecordDisposition)
                {
                    case eRecordDispositionType.Ignore:
                        taLogMessages.Add("I|" + lsInvalidRecordMsg);
                        lbIsValidRecord = false;
                        break;
                    case eRecordDispositionType.Reject:
                        taLogMessages.Add("N|" + lsInvalidRecordMsg);
                        lbIsValidRecord = false;
                        break;
                    case eRecordDispositionType.Valid:
                        break;
                }

            }
            catch (Exception ex)
            {
                if (ex is CInterfaceException)
                {
                    taLogMessages.Add(ex.Message);
                }
                else
                {
                    taLogMessages.Add("E|" + ex.Message);
                }
                taLogMessages.Add("#|" + ex.StackTrace);
                return false;
            }
            return lbIsValidRecord;
		}


        /// <summary>
        /// Used by the Manager process to relay raw records to Adapter.  Mandatory implementation for Output Adapters
        /// </summary>
        /// <param name="tsRecord"></param>
        /// <param name="taOutRecords"></param>
        /// <param name="taLogMessages"></param>
        /// <returns></returns>
        public virtual int ProcessRec(string tsNodePath, string tsRecord, string tsRecordId,
            string tsBatchId, out string[] taOutRecords, out string[] taLogMessages,
            Delegate tdUpdateTimeStamp)
        {
            // In this base version both out arrays stay null and lbResult stays false, so it
            // always returns 0.
            bool lbResult = false;
            taOutRecords = null;
            taLogMessages = null;
            // The host's delegate, handed in here, is the one kickWatchDogTimer asks.
            mdUpdateTimestampDelegate = tdUpdateTimeStamp;
            ReloadIniValuesIfRequired();

            int lnIsValid = 0;
            // A return value combines these bits, e.g. 0x05 means records are available and should
            // go to the next queue.
            if (taOutRecords != null && taOutRecords.Length > 0) lnIsValid |= 0x01; //bit0 indicates if any record is available
            if (taLogMessages != null && taLogMessages.Length > 0) lnIsValid |= 0x02; //bit1 indicates if out record log messages are available
            if (lbResult) lnIsValid |= 0x04; //bit2 indicates if out record should go to the next in queue
            return lnIsValid;
        }

        /// <summary>
        /// Used by the connections to filter raw records destined for this adapter.  Optional implementation for Output Adapters
        /// </summary>
        /// <param name="tsNodePath"></param>
        /// <param name="tsRecord"></param>
        /// <param name="tsRecordId"></param>
        /// <param name="tsBatchId"></param>
        /// <returns></returns>
        public virtual bool FilterRec(string tsNodePath, string tsRecord, string tsRecordId, string tsBatchId)
        {
            ReloadIniValuesIfRequired();
            // The base version accepts every record.
            return true;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Overloaded version of GenerateXlator without toXMPVariables parameter
        /// </summary>
        /// <param name="tsXmp"></param>
        /// <param name="tsNodePath"></param>
        /// <param name="toRecord"></param>
        /// <param name="tdUpdateTimeStampDelegate"></param>
        /// <returns></returns>
        public CRecord GenerateXlator(string tsXmp, string tsNodePath, CRecord toRecord,
            Delegate tdUpdateTimeStampDelegate)
        {
            // A null toXMPVariables selects the one-argument Translate.
            return GenerateXlator(tsXmp, tsNodePath, toRecord, tdUpdateTimeStampDelegate, null);
        }
        
        /// <summary>
        /// Reusable translate - helps avoiding recompile of xmp everytime.
        /// </summary>
        /// <param name="tsXmp"></param>
        /// <param name="tsNodePath"></param>
        /// <param name="toRecord"></param>
        /// <param name="toXMPVariables">Key is the name of the XMP variable, value is pretty 
        /// much a simple object</param>
        /// <param name="tdUpdateTimeStampDelegate"></param>        
        /// <returns></returns>
        public CRecord GenerateXlator(string tsXmp, string tsNodePath, CRecord toRecord,
            Delegate tdUpdateTimeStampDelegate, Hashtable toXMPVariables)
        {
            #region Transform record to desired out format
            CXMPTranslator loXlator = null;
            // The host's delegate, handed in here, is the one kickWatchDogTimer asks.
            mdUpdateTimestampDelegate = tdUpdateTimeStampDelegate;
            // Translators are cached by XMP name. The node path and delegate given on the first
            // call for a name are the ones kept.
            if (moXmpHash.ContainsKey( tsXmp ))
            {
                loXlator = moXmpHash[tsXmp] as CXMPTranslator;
            }
            else
            {
                // The delegate is also handed to the new translator, and the cached translator
                // keeps it for later calls.
                loXlator = new CXMPTranslator(tsXmp, tsNodePath, tdUpdateTimeStampDelegate);
                moXmpHash[tsXmp] = loXlator;
            }

            CRecord loTranslatedMsg;
            if (toXMPVariables == null)
            {
                loTranslatedMsg = loXlator.Translate(toRecord);
            }
            else
            {
                loTranslatedMsg = loXlator.Translate(toRecord, toXMPVariables);
            }

            #endregion
            return loTranslatedMsg;
        }

        /// <summary>
        /// Checks the watch dog timer for the current process/thread if more than mnSecondsBetweenWatchDogKicks 
        /// seconds have passed since the last kick and throws a CIFLException depending on the result
        /// reported by the update timestamp delegate.
        /// </summary>
        public void kickWatchDogTimer()
        {
            // Without a delegate from ProcessRec or GenerateXlator, kicking does nothing.
            // moLastWatchDogKick starts at DateTime.MinValue, so the first call with a delegate
            // always invokes it.
            if (mdUpdateTimestampDelegate != null)
            {
                // The delegate is called only when more than mnSecondsBetweenWatchDogKicks seconds
                // have passed since moLastWatchDogKick. A true result throws.
                if (DateTime.Now > moLastWatchDogKick + new TimeSpan(0, 0, mnSecondsBetweenWatchDogKicks))
                {
                    // The kick time is taken before the call, so after a failure report or an
                    // exception the delegate is not asked again for 5 seconds.
                    moLastWatchDogKick = DateTime.Now;
                    // DynamicInvoke passes no arguments, so the delegate must take none.
                    // Convert.ToBoolean treats a null result as false, meaning no failure.
                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke()))
                        throw (new CIFLException(eALVIVIAMessageCode.WatchDogThreadReportedFailure, "CISInterface"));
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Backquotes are doubled first, so the markers added afterwards are not doubled. This
        /// keeps each log entry on one line, e.g. "a`b\r\n" becomes "a``b`CR`LF".
        /// </summary>
        private string EscapeString(string Msg)
        {
            //replace backquote with doubled backqoute
            Msg = Msg.Replace("`", "``");
            //replace CR with `CR and LF with `LF
            Msg = Msg.Replace("\n", "`LF");
            Msg = Msg.Replace("\r", "`CR");
            return Msg;
        }

        /// <summary>
        /// Reloads values from the node.ini file and sets various member variables.
        /// </summary>
        private void ReloadIniValuesIfRequired()
        {
            // The file is reloaded read-only whenever its write time differs from
            // mdIniLastWriteTime.
            if (mdIniLastWriteTime != File.GetLastWriteTime(msINIFilePath))
                moNodeIni = new CINIAccessor(eINIAccessMode.ReadOnly, msINIFilePath);
        }

        #endregion

        #region Tracing
        // loggin process entries
        public void WriteLine(TracingType teLevel, string tsMsg, string tsNodeType, string tsBatchId, string tsRecordId)
        {
            // A line is written only when its level is not Off and does not exceed TracingLevel.
            // With Warning, Error and Warning lines are written.
            if ((teLevel == TracingType.Off) || (meTracingLevel < teLevel)) return;
            // There is one log file per interface per day, named like "ABCyyyyMMdd.log", in the
            // node folder.
            string lsFile = String.Format("{0}\\{1}{2}.log", msNodePath, msInterfaceName, System.DateTime.Now.ToString("yyyyMMdd"));
            string lsLevel = (teLevel == TracingType.Error ? "E" : "T");
            // The node name is padded to 5 characters and the batch id right-aligned in 16. Errors
            // are marked "E" and everything else "T". A null tsBatchId throws.
            string lsStrOut = System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff") + " " + msNodePath.Substring(msNodePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1).PadRight(5, ' ') 
                + " " + tsNodeType + " " + lsLevel + " " + tsRecordId + " " + tsBatchId.PadLeft(16, ' ') + " " + tsMsg;
            // escape string
            lsStrOut = EscapeString(lsStrOut);
            // The file is opened in append mode and closed again for each line.
            using (StreamWriter loSW = new StreamWriter(lsFile, true))
            {
                loSW.WriteLine(lsStrOut);
            }
        }
        #endregion
    }
}
