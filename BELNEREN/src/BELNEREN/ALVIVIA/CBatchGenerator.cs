using System;
using System.IO;
using System.Text;

namespace BELNEREN.ALVIVIA {
    /// <summary>
    /// Appends records to a per-batch accumulation file and turns it into a .CRE batch file when an
    /// end-of-batch condition is met.
    /// </summary>
    public class CBatchGenerator {

        /// <summary>
        /// Files are named &lt;ApplicationType&gt;.&lt;BatchId&gt;.ACC.DAT while accumulating and
        /// &lt;ApplicationType&gt;.&lt;BatchId&gt;.CRE once closed.
        /// </summary>
        private const string ACC_FILENAME = "{0}.{1}.ACC.DAT";
        private const string CRE_FILENAME = "{0}.{1}.CRE";

        private string msApplicationType;
        private string msNodePath;

        // FIX 0525191355 ++
        // BatchGenerator May Use Diff Section Name in Node.ini 
        // from SerialNumber Class
        private string msBlockCharsSectionName = null;
        // FIX 0525191355 --

        #region "Constructor(s)"
			
        // 0627191540
        // DEndofBatch
        private DEndOfBatchDelegate mdEndofBatch;

        // UpdateTimeStamp
        private Delegate mdUpdateTimeStamp;

        /// <summary>
        /// Both arguments are checked here and nowhere else, so the node directory must already
        /// exist when the generator is built.
        /// </summary>
        public CBatchGenerator(string tsApplicationType,
            string tsNodePath)
        {
            // Only null or empty is rejected, so a blank name still passes and becomes part of
            // every file name.
            if (tsApplicationType == null || tsApplicationType == string.Empty) 
            {
                throw new CIFLException(eALVIVIAMessageCode.BGenAppTypeRequired);
            }

            msApplicationType = tsApplicationType;
            msNodePath = tsNodePath;
            ValidateNodePath(msNodePath);
        }
			
        #endregion

        #region "Helper method"

        /// <summary>
        /// Resolves both paths in full and requires a trailing separator, so a sibling like "nodeX"
        /// does not match "node"; the comparison ignores case.
        /// </summary>
        private bool IsInsideNodePath(string tsPath) {
            string basePath = Path.GetFullPath(msNodePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                basePath += Path.DirectorySeparatorChar;
            }
            // GetFullPath folds ".." segments first. With node "C:\node", the path "C:\node\..\x"
            // resolves to "C:\x" and fails the test.
            return Path.GetFullPath(tsPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void ValidateNodePath(string tsNodePath) {
            if (tsNodePath == null || tsNodePath == string.Empty) {
                throw new CIFLException(eALVIVIAMessageCode.BGenNodePathRequired);
            }

            if (!Directory.Exists(tsNodePath)) {
                throw new CIFLException(eALVIVIAMessageCode.BGenInvalidNodePath, tsNodePath);
            }
        }

        /// <summary>
        /// Makes an empty .ACC.DAT when nothing was accumulated, then moves it to .CRE, replacing
        /// any existing batch of that id.
        /// </summary>
        protected string CreateBatch(string tsBatchId) 
        {
            string creFilePath = Path.Combine(msNodePath, 
                string.Format(CRE_FILENAME, msApplicationType, tsBatchId));

            string accFilePath = Path.Combine(msNodePath, 
                string.Format(ACC_FILENAME, msApplicationType, tsBatchId));

            if (!File.Exists(accFilePath)) {
                // Regen is empty too
                using (File.CreateText(accFilePath)) {
                }
            }

            // Delete the existing file if it exists
            if (File.Exists(creFilePath)) {
                // File.Move does not overwrite, so an existing .CRE with the same id must be
                // deleted first or the move throws.
                File.Delete(creFilePath);
            }
            // After the move no .ACC.DAT remains, so the next record for this id starts a new
            // accumulation file.
            File.Move(accFilePath, creFilePath);

            return creFilePath;
        }

        /// <summary>
        /// File.AppendText creates the file on first use. The file is opened and closed again for
        /// each record.
        /// </summary>
        protected void Accumulate(string tsBatchId, string tsRecord) {
            // Escaping keeps every record on one line of the accumulation file.
            tsRecord = CFunctions.Escape(tsRecord);
            
            using (StreamWriter stream = File.AppendText(Path.Combine(msNodePath, 
                string.Format(ACC_FILENAME, msApplicationType, tsBatchId)))) {
                // Write this entry
                stream.WriteLine(tsRecord);
            }
        }

        /// <summary>
        /// NODE.INI is read again on every call, so its settings are looked up for each pointed
        /// file.
        /// </summary>
        protected void AccumulateFile(string tsBatchId, string tsFileName) {
            // Code is clearer and more maintainable this way...
            CINIAccessor ciniConfig = new CINIAccessor(Path.Combine(msNodePath, "NODE.INI"));

            string sectionName = ApplicationType;

            // FIX 0525191355 ++
            // BatchGenerator May Use Diff Section Name in Node.ini 
            // from SerialNumber Class
            if (BlockingCharactersSectionName != null) {
                // A non-null section name set by the caller replaces the application type as the
                // NODE.INI section.
                sectionName = BlockingCharactersSectionName;
            }
            else {
                sectionName = ApplicationType;
            }
            
            // Record boundaries come from the section's SOB/EOB settings; EOB defaults to "13,10",
            // with no start marker by default.
            string SOB = ciniConfig.GetKeyValue(sectionName, "SOB", "");
            string EOB = ciniConfig.GetKeyValue(sectionName, "EOB", "13,10");
            string trim = ciniConfig.GetKeyValue(sectionName, "TrimBlockingCharacters", "0");

            // With ENCODING unset, the pointed file is read as UTF-8.
            string encoding = ciniConfig.GetKeyValue(sectionName, "ENCODING", "UTF-8");

            Encoding enc = null;
            try {
                // An unknown encoding name is reported as InvalidEncoding, with the name as given.
                enc = Encoding.GetEncoding(encoding);
            } catch {
                // Possibly a bad information or an encoding entry that System.Text doesn't recongnize
                throw new CIFLException(eALVIVIAMessageCode.InvalidEncoding, encoding);
            }

            using (StreamWriter stream = File.AppendText(Path.Combine(msNodePath, 
                string.Format(ACC_FILENAME, msApplicationType, tsBatchId)))) {
                CDataBlocker dataBlocker = new CDataBlocker(SOB, EOB, enc, trim, tsFileName, UpdateTimeStamp);

                // UpdateTimeStamp
                int count = 0;
                string msg;
                while ((msg = dataBlocker.ReadNextRecord()) != null) {
                    // UpdateTimeStamp
                    if (UpdateTimeStamp != null) {
                        // The counter advances only while a callback is set, so the callback fires
                        // on every 500th record read.
                        count++;
                        if (count % 500 == 0) {
                            // The callback's result is discarded here, so a cancellation request
                            // does not stop file accumulation.
                            Convert.ToBoolean(UpdateTimeStamp.DynamicInvoke(null));
                        }
                    }
                    
                    // Escape record so it is stored on a single line
                    msg = CFunctions.Escape(msg);

                    // Write this entry
                    stream.WriteLine(msg);
                }
            }
        }
        #endregion "Helper method"			

        #region "Public method(s)"

        /// <summary>
        /// Returns the new .CRE path when the batch closes, the existing .CRE path for a regenerate
        /// record, or null while the batch stays open. Records other than EndOfBatch are stored
        /// before the end-of-batch check, so the closing record belongs to the batch it closes.
        /// </summary>
        public string AddRecord(string tsBatchId, string tsRecord)
        { 
            CINIAccessor ciniConfig = new CINIAccessor(Path.Combine(msNodePath, "NODE.INI"));

            string recordData;
            // The record type decides handling; every type not listed is appended to the batch as
            // is.
            eRecordType tokenType = CUtil.GetIFSRecordType(tsRecord, out recordData);
            switch (tokenType) 
            {
                default:
                    // The payload from GetIFSRecordType is stored, not the raw tsRecord.
                    Accumulate(tsBatchId, recordData);
                    break;
                case eRecordType.EndOfBatch:
                    // There was an EIB-type token, so nothing is accumulated
                    break;
                case eRecordType.RegenerateBatch:
                    // The payload is trimmed to a batch id. The existing .CRE is returned as it
                    // is, and no end-of-batch check runs.
                    string regenFilePath = Path.Combine(msNodePath, string.Format(CRE_FILENAME, msApplicationType, recordData.Trim()));

                    // If the batch doesn't exist, throw
                    if (!IsInsideNodePath(regenFilePath) || File.Exists(regenFilePath) == false) {
                        // A path outside the node directory gets the same error as a missing
                        // batch.
                        throw new CIFLException(eALVIVIAMessageCode.BGenInvalidRegenFile, regenFilePath);
                    }

                    // Return the path
                    return regenFilePath;

                case eRecordType.FilePointer:
                    // Path.Combine returns recordData alone when it is rooted, so the inside check
                    // below is what keeps it within the node directory.
                    string fileName = Path.Combine(msNodePath, recordData);
                    // A file pointer outside the node path is reported as a missing file.
                    if (!IsInsideNodePath(fileName)) {
                        throw new CIFLException(eALVIVIAMessageCode.FileNotFound, fileName);
                    }
                    // The pointed file's records join the current batch. The end-of-batch checks
                    // below see only the pointer record, not those records.
                    AccumulateFile(tsBatchId, fileName);
                    break;
            }

            // 0627191614 PF/PPE - Add support of ssEndofBatch.EndofBatch
            if (mdEndofBatch != null) {
                // FIX 0702191509 ++
                // Use RawMessageData instead of raw record 
                if (mdEndofBatch(recordData)) {
                    return CreateBatch(tsBatchId);
                }
                // FIX 0702191509 --
                // FIX 0316191525 ++
                // call mdEndofBatch first, then check EndofBatchTokenCommand
                return null;
                // FIX 0316191525 --
            }

            // Reached only when no EndofBatch delegate is set. With a delegate set, it alone
            // decides and these NODE.INI rules are not read.
            string eob_TokenCommand = ciniConfig.GetKeyValue("EndOfBatch", "TokenCommand");
            // The token-command rule applies only to raw message records; otherwise the
            // record-prefix rule (default "B|") is checked on the unparsed record.
            if (eob_TokenCommand != null && eob_TokenCommand != string.Empty && tokenType == eRecordType.RawMessageData) {
                // Since it's a raw message, there's a possibility this eob is a EIB-type transaction
                eob_TokenCommand = eob_TokenCommand.Trim();
                CTokenProcessor token = new CTokenProcessor(recordData);
                // Command values are compared after trimming, and the comparison is
                // case-sensitive.
                if (token.Get("Command").Trim() == eob_TokenCommand) {
                    bool validEOB = true;

                    // Make sure the optional paramaters TokenName and TokenValue match
                    string eob_TokenName = ciniConfig.GetKeyValue("EndOfBatch", "TokenName");
                    string eob_TokenValue = ciniConfig.GetKeyValue("EndOfBatch", "TokenValue");
                    // If only one of TokenName and TokenValue is set, both are ignored and the
                    // Command match alone closes the batch.
                    if (eob_TokenName != null && eob_TokenName != string.Empty && eob_TokenValue != null && eob_TokenValue != string.Empty) {
                        // When TokenName and TokenValue are configured, that token must also equal
                        // TokenValue for the batch to close.
                        if (token.Get(eob_TokenName.Trim()).Trim() != eob_TokenValue.Trim()) {
                            validEOB = false;
                        }
                    }

                    if (validEOB) {
                        // Create the batch
                        return CreateBatch(tsBatchId);
                    }
                }
            }
            else if (tsRecord.StartsWith(ciniConfig.GetKeyValue("EndOfBatch", "RecordStartWithString", "B|"))) 
            {
                // Check if this is the beginning of a batch.  If it is, then we will create the batch.
                // B| is the default start string
                return CreateBatch(tsBatchId);
            }

            // Don't create the batch yet
            return null;
        }
        #endregion

        #region "Public property"
        /// <summary>
        /// Write-only. When set, it decides for every record whether the batch closes.
        /// </summary>
        public DEndOfBatchDelegate EndofBatch {
            set { mdEndofBatch = value; }
        }

        public string ApplicationType
        {
            get 
            {
                return msApplicationType;
            }

        }

        public string NodePath
        {
            get {
                return msNodePath;
            }
        }

        // FIX 0525191355 ++
        // BatchGenerator May Use Diff Section Name in Node.ini 
        // from SerialNumber Class
        public string BlockingCharactersSectionName {
            get { return msBlockCharsSectionName; }
            set { msBlockCharsSectionName = value; }
        }
        // FIX 0525191355 --

        public Delegate UpdateTimeStamp {
            // Invoked with no arguments through DynamicInvoke, so the delegate must take no
            // parameters.
            get { return mdUpdateTimeStamp; }
            set { mdUpdateTimeStamp = value; }
        }
        #endregion
    }
}
