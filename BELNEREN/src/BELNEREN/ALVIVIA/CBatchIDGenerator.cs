/*
 * Produces a batch id for each incoming record, either read out of the record itself or taken from
 * a counter kept in process.ini in the node directory. The constructor checks the node path and
 * opens NODE.INI. In counter mode it also reads the sequence bounds and seeds process.ini.
 * GetBatchID decides whether the record closes a batch, and ReturnBatchID then picks the mode from
 * Batch/Type, which it re-reads on every call. In counter mode the current id is read before
 * GenerateSequenceNumber is called, so the record that ends a batch still carries that batch's id.
 */
using System;
using System.IO;


namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Generates New Batch Id or gets current batch id and returns
    /// </summary>
    public class CBatchIDGenerator
    {
        #region member declarations
        private string msNodePath;
        private CINIAccessor moINIFile;
        private CFunctions moFunctions;
        /// <summary>
        /// The bounds are read only when Batch/Type is "Counter" at construction; otherwise both
        /// stay 0.
        /// </summary>
        private int mnMaxBatch;
        private int mnMinBatch;
        private string msBatchType;
        /// <summary>
        /// Set on each DataPath-mode call from the CRecord built for that record.
        /// </summary>
        IDataProcessor moDataProcessor;
        /// <summary>
        /// Created once on first DataPath use and reused; only its InputRecord is replaced per
        /// call.
        /// </summary>
        private CXMPTranslator moXMPTranslator = null;
        #endregion

        #region constructor
        /// <summary>
        /// This method creates a CBatchIDGenerator Instance on a given Path.
        /// </summary>
        /// <param name="tsNodePath">Node path</param>
        public CBatchIDGenerator(string tsNodePath)
        {
            // Whitespace-only paths are rejected as empty before the directory check touches the
            // disk.
            if (tsNodePath == null || tsNodePath.Trim() == String.Empty)
            {
                throw (new CIFLException(eALVIVIAMessageCode.NodePathEmpty));
            }

            if ((!System.IO.Directory.Exists(tsNodePath)))
            {
                throw (new CIFLException(eALVIVIAMessageCode.NodePathNotFound, tsNodePath));
            }

            this.msNodePath = tsNodePath;

            moINIFile = new CINIAccessor(Path.Combine(this.msNodePath, "NODE.INI"));

            // The comparison is case-sensitive, and the defaults are 999999 and 1. Convert.ToInt32
            // throws if either key holds a non-numeric value.
            if (moINIFile.GetKeyValue("Batch", "Type") == "Counter")
            {
                mnMaxBatch = Convert.ToInt32(moINIFile.GetKeyValue("Batch", "BATCH_SEQ_MAX", "999999"));
                mnMinBatch = Convert.ToInt32(moINIFile.GetKeyValue("Batch", "BATCH_SEQ_MIN", "1"));

                //creating process.ini file
                CreateProcessINIFile();
            }

        }

        #endregion

        /// <summary>
        /// return  batch Id  based on node.ini.  BatchId can be data extraction from record or
        /// counter based.
        /// </summary>
        /// <param name="tsRecord"></param>
        /// <returns></returns>
        public string GetBatchID(string tsRecord)
        {
            string record;
            // The record type is split off here. The payload returned in record, not tsRecord, is
            // what the token test and the data-path extraction see.
            eRecordType reType = CUtil.GetIFSRecordType(tsRecord, out record);

            string tokenCommand = moINIFile.GetKeyValue("EndOfBatch", "TokenCommand");
            bool endOfBatch = false;

            // Token detection applies only when TokenCommand is configured and the record is
            // RawMessageData. In every other case the prefix test runs on the whole tsRecord; for
            // example "B|123" ends the batch under the default prefix.
            if (tokenCommand != null && tokenCommand.Trim() != string.Empty && reType == eRecordType.RawMessageData)
            {
                CTokenProcessor loTP = new CTokenProcessor(record);
                // Both the record's Command token and the configured command are trimmed, so
                // surrounding spaces on either side do not prevent a match.
                if (loTP.Get("Command").Trim() == tokenCommand.Trim())
                {
                    endOfBatch = true;
                    string lsTokenName = moINIFile.GetKeyValue("EndOfBatch", "TokenName");
                    string lsTokenValue = moINIFile.GetKeyValue("EndOfBatch", "TokenValue");
                    // When TokenName and TokenValue are both set, the record must also carry that
                    // value to end the batch. If either one is blank, the Command match alone
                    // decides.
                    if ((lsTokenName != null && lsTokenName.Trim() != string.Empty) && (lsTokenValue != null && lsTokenValue.Trim() != string.Empty))
                    {
                        if (loTP.Get(lsTokenName.Trim()).Trim() != lsTokenValue.Trim())
                            endOfBatch = false;
                    }
                }
            }
            else if (tsRecord.StartsWith(moINIFile.GetKeyValue("EndOfBatch", "RecordStartWithString", "B|")))
                endOfBatch = true;
            // The stripped payload is passed on, so DataPath extraction never sees the record-type
            // prefix.
            return ReturnBatchID(endOfBatch, record);
        }

         /// <summary>
        /// This method creates a CFunctions Instance for the given node path.
        /// </summary>
        internal CFunctions IFLCFunctions
        {
            get
            {
                // Created lazily. The counter branch of ReturnBatchID relies on this getter having
                // filled moFunctions.
                if (moFunctions == null)
                {
                    moFunctions = new CFunctions(msNodePath);
                }
                return moFunctions;
            }
        }

        /// <summary>
        /// This method creates a process.ini file.
        /// if the process.ini file exists, it doesn't create a new one.
        /// </summary>
        private void CreateProcessINIFile()
        {
            string fileName = Path.Combine(this.msNodePath, "process.ini");

            // An existing file is left as is, so the counter's value survives a new instance.
            if (!File.Exists(fileName))
            {
                // The stream from File.Create is disposed at once, so the file is closed before
                // CINIAccessor writes to it.
                using (File.Create(fileName)) { }   
                
                CINIAccessor loINIFile = new CINIAccessor(fileName);
                // Seeds the counter with the minimum, for example 1 under the default
                // BATCH_SEQ_MIN.
                loINIFile.SetKey("SequenceNumber", "BatchId", mnMinBatch.ToString());
            }
        }

        /// <summary>
        /// Function returning the BatchId
        /// </summary>
        /// <param name="tbEndofBatch"></param>
        /// <returns></returns>
        private string ReturnBatchID(bool tbEndofBatch, string tsRawRecord)
        {
            string lsBatchId = "";
            // Re-read on every call. A missing or blank Type throws INIEntryNotFound even though
            // the constructor did not require it.
            msBatchType = moINIFile.GetKeyValue("Batch", "Type");
            if (msBatchType == null || msBatchType.Trim() == "")
            {
                throw (new CIFLException(eALVIVIAMessageCode.INIEntryNotFound, "Batch", "Type"));
            }

            // Matching is case-sensitive. Any value other than "DataPath" or "Counter" throws
            // UnsupportedBatchType.
            switch (msBatchType)
            {
                case "DataPath":
                    {
                        string BatchIdDataPath = moINIFile.GetKeyValue("Batch", "BatchIDDataPath");
                        if (BatchIdDataPath == null || BatchIdDataPath.Trim() == "")
                        {
                            throw (new CIFLException(eALVIVIAMessageCode.INIEntryNotFound, "Batch", "BatchIDDataPath"));
                        }
                        string lsDataProcessorName = moINIFile.GetKeyValue("Format", "InputDataProcessorName");
                        if (lsDataProcessorName == null || lsDataProcessorName.Trim() == "")
                        {
                            throw (new CIFLException(eALVIVIAMessageCode.INIEntryNotFound, "Format", "InputDataProcessorName"));
                        }
                        // Enum.Parse is case-sensitive and throws ArgumentException for a name
                        // that eDataProcessorType lacks.
                        eDataProcessorType leDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), lsDataProcessorName);
                        string lsEncodingCharacter = moINIFile.GetKeyValue("Format", "InputDataEncodingCharacters");

                        if (moXMPTranslator == null)
                        {
                            moXMPTranslator = new CXMPTranslator(string.Empty, msNodePath);                                               
                        }                        
                        // A fresh CRecord with empty record and batch ids wraps this payload. The
                        // translator's data processor is whichever one that record builds.
                        moXMPTranslator.InputRecord = new CRecord(String.Empty, string.Empty, leDataProcessorType, lsEncodingCharacter, tsRawRecord);
                        moDataProcessor = moXMPTranslator.InputRecord.DataProcessor;

                        // Evaluates the configured BatchIDDataPath expression against the input
                        // record.
                        string lsDataPathBatchId = moXMPTranslator.parseDataExpression(BatchIdDataPath, null, true);

                        // Fixed-length fields carry padding, so the value is trimmed. The null
                        // check guards the Trim.
                        if (moDataProcessor is CFixedLengthProcessor)// trim Value received from XMP                                                  
                            lsDataPathBatchId = lsDataPathBatchId == null ? null : lsDataPathBatchId.Trim();
                        // A missing value becomes an empty string before any HL7 unescaping.
                        if (lsDataPathBatchId == null)
                            lsDataPathBatchId = string.Empty;

                        // HL7 escape sequences in the extracted id are decoded using the record's
                        // encoding characters.
                        if (moDataProcessor is CHL7Processor)// if it is HL7 then Unescape the result                        

                            lsDataPathBatchId = CHL7Processor.UnEscape(moDataProcessor.EncodingCharacters, lsDataPathBatchId);

                        lsBatchId = lsDataPathBatchId;

                        break;
                    }
                case "Counter":
                    {
                        //get the current batch Id
                        lsBatchId = IFLCFunctions.GetCurrentSequenceNumber
                            ("process.ini", "SequenceNumber", "BatchId");

                        // Example: the counter holds 7 and the record ends the batch. This call
                        // returns 7, and GenerateSequenceNumber is then called with the bounds
                        // (defaults 1 and 999999) for the next batch.
                        if (tbEndofBatch == true)
                        {
                            // The field is used directly; this works only because the
                            // IFLCFunctions getter just above has already assigned it.
                            moFunctions.GenerateSequenceNumber
                                    ("process.ini", "SequenceNumber", "BatchId", mnMinBatch, mnMaxBatch);
                        }

                        break;
                    }
                default:
                    {
                        throw (new CIFLException(eALVIVIAMessageCode.UnsupportedBatchType, msBatchType, "Batch", "Type"));
                    }
            }
            return lsBatchId;
        }
    }
}
