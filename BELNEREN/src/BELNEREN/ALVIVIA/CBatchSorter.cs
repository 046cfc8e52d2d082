/*
 * Sorts batch files that hold one record per line, either wholly in memory or, for large inputs,
 * with an external merge sort on disk. Sort keys come from parallel arrays of data paths and
 * orders, added directly or read from the BatchSort section of node.ini, and are pulled out of
 * each record through an IDataProcessor. When a DSortCompare delegate is set, whole records are
 * compared instead of keys. Records are unescaped for comparison and escaped again when written,
 * so each stays on a single line. DiskSort splits the input into sorted .mrg runs beside the file,
 * then merges them in pairs round by round until one sorted .SEQ file remains. An optional
 * timestamp delegate is polled inside the long loops, and a true return aborts the work with
 * TimerCanceled.
 */
using System;
using System.IO;
using System.Collections;


namespace BELNEREN.ALVIVIA {
    public class CBatchSorter {
        #region private
        /// <summary>
        /// Largest input that MemorySort(string) accepts, in megabytes of 1,000,000 bytes. The
        /// NodePath setter may replace it with a value from node.ini.
        /// </summary>
        private double mnMaxFileSizeMBForMemorySort = 10.0;
        // MaxRecordCountPerMergeFile
        // 5000 records is good for ~1MB files
        private int mnMaxRecordPerMergeFile = 5000;
        private string msNodePath;
        /// <summary>
        /// Parallel arrays: entry i of maSortByPath pairs with entry i of maSortByOrder.
        /// AddSortSequence grows both together and Clear nulls both, so they are either both null
        /// or the same length.
        /// </summary>
        private string[] maSortByPath;
        private eSortOrder[] maSortByOrder;
        /// <summary>
        /// Each record is parsed and then read by data path to build its sort keys. The sort loops
        /// read a record's keys right after its Parse and before the next record is parsed.
        /// </summary>
        private IDataProcessor mIDataProcessor;
        /// <summary>
        /// When set, entries carry the whole record instead of key values, and neither the data
        /// processor nor the sort paths are used to build them.
        /// </summary>
        private DSortCompare mdSortCompareDelegate;

        // UpdateTimestampDelegate
        private Delegate mdUpdateTimestampDelegate;
        /// <summary>
        /// Poll interval for the timestamp delegate. Most loops call it on every 100th item.
        /// </summary>
        private int miTimerUpdateCycle = 100;

        // FIX 0701191355 ++
        // NodePath should be a required parameter
        public CBatchSorter() {
            // Miss Required Parameter
        }

        /// <summary>
        /// Leaves NodePath unset, so the node.ini limits keep their defaults and
        /// AddSortSequenceFromINIFile throws NodePathEmpty until NodePath is assigned.
        /// </summary>
        public CBatchSorter(IDataProcessor tIDataProcessor) {
            mIDataProcessor = tIDataProcessor;
            // Missing NodePath
        }

        public CBatchSorter(IDataProcessor tIDataProcessor, string tsNodePath)
            : this(tIDataProcessor) {
            // Assigning through the property rather than the field validates the path and loads
            // the BatchSort limits from node.ini.
            NodePath = tsNodePath;
        }

        public CBatchSorter(string tsEncodingCharacters,
                eDataProcessorType teDataProcessorName) {
            // The processor comes from the factory using the given type and encoding characters;
            // the factory's second argument is passed as null.
            mIDataProcessor = CDataProcessorFactory.Make(teDataProcessorName,null,tsEncodingCharacters);
        }

        public CBatchSorter (string tsEncodingCharacters,
                eDataProcessorType teDataProcessorName,
                string tsNodePath) : this(tsEncodingCharacters,teDataProcessorName) {
            NodePath = tsNodePath;
        }

        public CBatchSorter (string tsEncodingCharacters,
                eDataProcessorType teDataProcessorName,
                string tsNodePath,
                Delegate tdUpdateTimestampDelegate) : this(tsEncodingCharacters,teDataProcessorName,tsNodePath) {
            // Same as the node-path overload, and also installs the delegate that the long sort
            // loops poll.
            mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
        }
        // FIX 0701191355 --

        #endregion private


        #region Public
        // SortByPath
        public string[] SortByPath {
            // Returns the field itself, so a caller that changes an element changes the sort keys
            // used later.
            get { return maSortByPath; }
        }

        // SortByOrder
        public eSortOrder[] SortByOrder {
            get { return maSortByOrder; }
        }

        // NodePath
        public string NodePath {
            get { return msNodePath; }
            // Rejects null or whitespace-only paths before storing anything, then reads the
            // optional BatchSort limits from node.ini in that directory.
            set { 
                // FIX 0701191355 ++
                if (value==null || value.Trim()=="") {
                        throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
                }

                // IFS call the function other than EVB
                // EVB also call setNodePath
                msNodePath = value;
                // FIX 0701191355 --

                string sINISectionName = "BatchSort";
                // The ini path is built by joining with a backslash rather than with Path.Combine.
                CINIAccessor ciniAccessor = new CINIAccessor(msNodePath+"\\node.ini");

                // New Feature -  MaxFileSizeForMemorySort
                // control if the sorted record file can be loaded to memory
                string tempString = ciniAccessor.GetKeyValue(sINISectionName,"MaxFileSizeForMemorySort");
                if (tempString != null && tempString.Trim() != "") {
                    try {
                        mnMaxFileSizeMBForMemorySort = Convert.ToDouble(tempString);
                    } catch (Exception e ) {
                        e.ToString();
                    }
                }

                // New Feature - MaxRecordCountPerMergeFile
                // control when a mrg file should be sorted and saved to disk
                tempString = ciniAccessor.GetKeyValue(sINISectionName,"MaxRecordCountPerMergeFile");
                // Same rule for the run length used by DiskSort. For example,
                // MaxRecordCountPerMergeFile=2000 makes each first-phase .mrg file hold at most
                // 2000 records.
                if (tempString != null && tempString.Trim() != "") {
                    try {
                        mnMaxRecordPerMergeFile = Convert.ToInt32(tempString);
                    } catch (Exception e ) {
                        e.ToString();
                    }
                }
            }
        }

        // UpdateTimestampDelegate
        public Delegate UpdateTimestampDelegate {
            get { return mdUpdateTimestampDelegate; }
            set { mdUpdateTimestampDelegate = value; }
        }

        // AddSortSequence - public 
        // if this method is used, do not use AddSortSequenceFromINIFile()
        public void AddSortSequence(string tsDataPath,eSortOrder teSortOrder) {

            // FIX 0111191623 ++ 
            // if the user pass in an empty data path, Parser.Get(dataPath) will retrieve a garbage
            if (tsDataPath==null || tsDataPath.Trim()=="") {
                    // Validation happens before either array is touched, so a rejected path leaves
                    // the existing keys unchanged.
                    throw new CIFLException(eALVIVIAMessageCode.InvalidDataPath);
            }
            // FIX 0111191623 --

            if (maSortByPath != null && maSortByOrder != null) {
                // resize the sorting array
                Array.Resize(ref maSortByPath, maSortByPath.Length + 1);
                // Array order follows call order: adding A and then B gives paths [A, B], with
                // their orders kept in step at the same indexes.
                maSortByPath[maSortByPath.Length-1] = tsDataPath;
                Array.Resize(ref maSortByOrder, maSortByOrder.Length + 1);
                maSortByOrder[maSortByOrder.Length-1] = teSortOrder;
            }
            else {
                // The first key creates both arrays together, which keeps their lengths equal.
                this.maSortByPath = new string[]{tsDataPath};
                this.maSortByOrder = new eSortOrder[]{teSortOrder};
            }
        }

        // Clear
        public void Clear() {
            // With both arrays null and no compare delegate, the sort methods fall back to their
            // pass-through paths.
            this.maSortByPath = null;
            this.maSortByOrder = null;
        }
        
        // SortCompareDelegate
        public DSortCompare SortCompareDelegate {
            set { mdSortCompareDelegate = value; }
        }

        // AddSortSequenceFromINIFile
        // auto call AddSortSequence based on blocks defined INI file
        public void AddSortSequenceFromINIFile() {
                        if (msNodePath==null || msNodePath.Trim()=="") {
                                // The Sort key is read from node.ini in NodePath, so the path has
                                // to be assigned first.
                                throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
                        }
                        
            string sINISectionName = "BatchSort";
            string sINIKeyName = "Sort";
            CINIAccessor ciniAccessor = new CINIAccessor(msNodePath+"\\node.ini");
            
            string sTempString = ciniAccessor.GetKeyValue(sINISectionName,sINIKeyName);
            
            if (sTempString != null && sTempString.Trim() != "") {
                // add sorting sequence                
                String[] saSortingSequence = null;
                // The Sort value is a comma-separated list of items of the form path followed by
                // an optional ASC or DSC, and empty items from doubled commas are dropped. For
                // example, 'A.1 ASC, B.2 DSC,C' adds A.1 ascending, B.2 descending and C
                // ascending, in that order. Keys are appended to any already present, so calling
                // this twice adds them again.
                saSortingSequence = sTempString.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
                for (int count=0;count<saSortingSequence.Length;count++) {
                    string tempString = saSortingSequence[count].Trim();
                    // seperate data path and sorting order
                    string[] saTemp = tempString.Split(new char[]{' '},StringSplitOptions.RemoveEmptyEntries);
                    // A bare path defaults to ascending. The order word is compared
                    // case-insensitively, so asc also works. Any other word, or an item with three
                    // or more words, throws ConfigEntryBad carrying the trimmed item.
                    if (saTemp.Length == 1) {
                        AddSortSequence(saTemp[0],eSortOrder.Ascending);
                    }
                    else if (saTemp.Length == 2) {
                        if (saTemp[1].ToUpper() == "ASC") {
                            AddSortSequence(saTemp[0],eSortOrder.Ascending);
                        }
                        else if (saTemp[1].ToUpper() == "DSC") {
                            AddSortSequence(saTemp[0],eSortOrder.Descending);
                        }
                        else {
                            // catch invalid sorting order
                            throw new CIFLException(eALVIVIAMessageCode.ConfigEntryBad,saSortingSequence[count].Trim());
                        }
                    }
                    else {
                        // catch invalid sorting string
                        throw new CIFLException(eALVIVIAMessageCode.ConfigEntryBad,saSortingSequence[count].Trim());
                    }
                }
            }
        }

        // MemorySort - 
        // bdata contents are simply a record stored in the file
        // the user does not specify the locations of the information as in msgblocks
        public string[] MemorySort(string tsFileName) { 

            FileInfo fileInfo = new FileInfo(tsFileName);
            if (!fileInfo.Exists) {
                throw new CIFLException(eALVIVIAMessageCode.FileNotFound,tsFileName);
            }
            // ------ new 07122019 -------
            double m_fileLengthMB = (double)fileInfo.Length/1000000.0;
            // Size is measured in units of 1,000,000 bytes. A 12,500,000-byte file counts as 12.5
            // MB and is rejected under the default limit of 10.
            if (m_fileLengthMB > mnMaxFileSizeMBForMemorySort) {
                throw new CIFLException(eALVIVIAMessageCode.BatchSortMemorySortExceedMaxFileSize,tsFileName,m_fileLengthMB.ToString(),mnMaxFileSizeMBForMemorySort.ToString());
            }
            // ----- new end 07122019 ------------

            // FIX 0630191139 ++
            // in some times, we can just return the tsFileName
            // no sorting is needed
            if (mdSortCompareDelegate==null) {
                // Pass-through happens when there is no compare delegate and either no sort keys
                // or no data processor. The lines are then returned in file order, exactly as
                // stored, without the unescaping that the sorting path applies.
                if (maSortByPath==null || maSortByOrder==null) {
                    return File.ReadAllLines(tsFileName);
                }
            }
            if (mdSortCompareDelegate==null && mIDataProcessor==null) return File.ReadAllLines(tsFileName);
            // FIX 0630191139 --
            
            ArrayList aRawList = new ArrayList();
            // Each sorted entry is an ArrayList whose element 0 is the record's original position.
            // aRawList is filled with the unescaped records only in key mode, so that position can
            // be mapped back to the record.
            ArrayList aSortedList = MemoryRecordCompareAndSort(tsFileName,ref aRawList);

            // In delegate mode an entry holds the record itself in element 1. Otherwise elements 1
            // onward hold key values, and the record is fetched from aRawList by the stored
            // position.
            string[] outString = new string[aSortedList.Count];
            // reconstructing output
            for (int count=0;count<aSortedList.Count;count++) {
                // FIX 0630191139 ++
                if (mdSortCompareDelegate != null) {
                    // replace the raw record [1] with new record
                    outString[count] = (string)((ArrayList)aSortedList[count])[1];
                }
                else {
                    // replace the [0] with the raw record
                    outString[count] = (string)aRawList[(int)((ArrayList)aSortedList[count])[0]];
                }
                // FIX 0630191139 --

                // UpdateTimeStamp
                if (mdUpdateTimestampDelegate != null && count!=0 && count%miTimerUpdateCycle==0) {
                    // Polled at output positions 100, 200 and so on, with position 0 skipped. A
                    // true return aborts with TimerCanceled.
                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                    }
                }
                
            }

            return outString;
        }

        // MemorySort - 
        // bdata contents are simply a record stored in the file
        // the user does not specify the locations of the information as in msgblocks
        public string[] MemorySort(string[] tsaRecords) { 

            // Same pass-through rules as the file overload. They are checked before the null test,
            // so in those cases a null array comes back as null.
            if (mdSortCompareDelegate==null) {
                if (maSortByPath==null || maSortByOrder==null) {
                    return tsaRecords;
                }
            }
            if (mdSortCompareDelegate==null && mIDataProcessor==null) return tsaRecords;
            
            // Zero or one record needs no sorting, so the same array instance is returned. Merge
            // relies on the two-element case going on to the real sort.
            if (tsaRecords==null || tsaRecords.Length <=1) return tsaRecords;
            
            ArrayList aSortedList = SortStringArray(tsaRecords);

            // Output is rebuilt as in the file overload, but the record is read from the input
            // array. This overload neither escapes nor unescapes.
            string[] outString = new string[aSortedList.Count];
            // reconstructing output
            for (int count=0;count<aSortedList.Count;count++) {
                // FIX 0630191139 ++
                if (mdSortCompareDelegate != null) {
                    // replace the raw record [1] with new record
                    outString[count] = (string)((ArrayList)aSortedList[count])[1];
                }
                else {
                    // replace the [0] with the raw record
                    outString[count] = tsaRecords[(int)((ArrayList)aSortedList[count])[0]];
                }
                // FIX 0630191139 --

                // UpdateTimeStamp
                if (mdUpdateTimestampDelegate != null && count!=0 && count%miTimerUpdateCycle==0) {
                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                    }
                }
                
            }

            return outString;
        }

        // DiskSort
        public string DiskSort(string tsFileName) {
            FileInfo fileInfo = new FileInfo(tsFileName);
            // The result is the input name with .SEQ appended, in the same directory. An existing
            // file of that name is overwritten on every path.
            string sortedFile = tsFileName+".SEQ";
            
            if (!fileInfo.Exists) {
                throw new CIFLException(eALVIVIAMessageCode.FileNotFound,tsFileName);
            }
            
            // FIX 0630191139 ++
            if (mdSortCompareDelegate==null) {
                if (maSortByPath==null || maSortByOrder==null) {
                    // Pass-through copies the input unchanged to the .SEQ file, so callers get a
                    // .SEQ path even when nothing was sorted.
                    System.IO.File.Copy(tsFileName,sortedFile,true);
                    return sortedFile;
                }
            }
            if (mdSortCompareDelegate==null && mIDataProcessor==null) {
                System.IO.File.Copy(tsFileName,sortedFile,true);
                return sortedFile;
            }
            // FIX 0630191139 --


            // clean up previous sort result
            DeleteMRGFiles(fileInfo.DirectoryName);

            // read the input file to process
            // FIX 0630191425 ++
            // try --> catch --> throw
            // afert an exeption, need to delete all .mrg files previously created
            try {
                // The cleanup just before this deletes every *.mrg file in the input's directory,
                // including unrelated ones, so earlier leftovers cannot join the merge. Run files
                // are then numbered from 1 in that directory.
                using (StreamReader filestream = new StreamReader(tsFileName)) {
                        ArrayList recordsInMemory = new ArrayList();
                        // process in pieces
                        int mrgFileNumber = 0;
                        int recordCount = 0;
                        string tempString;

                        // Phase one splits the input into runs. When the buffer already holds
                        // mnMaxRecordPerMergeFile records, it is sorted and written as the next
                        // numbered .mrg file before the current record is added. With the default
                        // of 5000 and 12,000 records, 1.mrg and 2.mrg get 5000 each and the last
                        // 2000 go to 3.mrg after the loop.
                        while ( (tempString = filestream.ReadLine()) != null) {
                            recordCount++;
                            
                            // since we store each record as a line using \n and \r\n
                            // we need to escape record to  "\n" as [N]
                            // so no \r or \n exist in the record, make sure each record is in a single line
                            tempString = CFunctions.UnEscape(tempString);
                            
                            // sort the memory
                            if (recordsInMemory.Count >= mnMaxRecordPerMergeFile) {
                                    mrgFileNumber++;
                                    // save to disk as a mrg file
                                    string saveToFile = fileInfo.DirectoryName+@"\"+mrgFileNumber+".mrg";
    
                                    // read in file and sort to disk again
                                    MemorySortAndSaveToFile((string[])recordsInMemory.ToArray(typeof(string)),saveToFile);
                                    recordsInMemory.Clear();
                            }
                            recordsInMemory.Add(tempString);

                            // UpdateTimeStamp
                            if (mdUpdateTimestampDelegate != null && recordCount%miTimerUpdateCycle==0) {
                                // Polled on every 100th record read, counting from 1.
                                if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                    throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                                }
                            }

                        }
                        
                        filestream.Close();

                        // the last sorted input file needs to be written down to disk
                        if (recordsInMemory.Count!=0) {
                                // last mrg file
                                mrgFileNumber++;
                                // A non-empty final buffer becomes the last run. If no records
                                // were read at all, BatchSortDiskSortInputFileEmpty is thrown and
                                // reaches the catch below.
                                string sLastMRGFileName = fileInfo.DirectoryName+@"\"+mrgFileNumber+".mrg";
                                MemorySortAndSaveToFile((string[])recordsInMemory.ToArray(typeof(string)),sLastMRGFileName);
                        }
                                
                        else {
                                // empty file, throw out a exception
                                throw new CIFLException(eALVIVIAMessageCode.BatchSortDiskSortInputFileEmpty,tsFileName);
                        }
                }
                // Phase two runs merge rounds until DiskMergeSort reports that the result is in
                // the .SEQ file. The round number keeps each round's output names distinct from
                // earlier rounds.
                bool mergeSortFinished = false;
                int round =1;
                while (!mergeSortFinished) {
                    mergeSortFinished = DiskMergeSort(fileInfo.DirectoryName,sortedFile,round);
                    round++;

                        // UpdateTimeStamp
                        if (mdUpdateTimestampDelegate != null && round%miTimerUpdateCycle==0) {
                            if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                            }
                        }

                }

                return sortedFile;
            }
            catch (Exception e) {
                // Any failure, including a timer cancel, removes all .mrg files in the directory.
                // The bare throw then rethrows the original exception with its stack trace.
                DeleteMRGFiles(fileInfo.DirectoryName);
                // FIX 0630191606 ++
                e.ToString();
                // FIX 0630191606 --
                throw;
            }
            // FIX 0630191425 --
        }

        // DeleteMRGFiles
        #endregion Public

        #region Private
        private void DeleteMRGFiles(string tsDirectoryName) {

            // Deletes every *.mrg file in the directory and polls the delegate every 100
            // deletions. A cancel stops partway and leaves the remaining files in place.
            DirectoryInfo dirInfo = new DirectoryInfo(tsDirectoryName);
            FileInfo[] fileInfoList = dirInfo.GetFiles("*.mrg");
            if (fileInfoList.Length > 0) {
                    // UpdateTimeStamp
                    int count = 0;
                    foreach (FileInfo fInfo in fileInfoList) {
                        ++count;

                        fInfo.Delete();

                        // UpdateTimeStamp
                        if (mdUpdateTimestampDelegate != null && count%miTimerUpdateCycle==0) {
                            if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                            }
                        }
                    }
            }
        }

        // SortStringArray
        private ArrayList SortStringArray(string[] tsaRecords) {
            // Builds one entry per record. Element 0 is the input index, followed either by the
            // whole record in delegate mode or by the value at each sort path in key order. For
            // records R0 and R1 with paths [A, B], the entries are [0, R0.A, R0.B] and [1, R1.A,
            // R1.B].
            ArrayList aSortedList = new ArrayList();

            // for resorting
            for (int count=0;count<tsaRecords.Length;count++) {
                ArrayList tempArray = new ArrayList();
                // index of the record
                tempArray.Add(count);

                if (mdSortCompareDelegate != null) {
                    tempArray.Add(tsaRecords[count]);
                }
                else {
                    // The single processor instance is reused for every record, so each record is
                    // parsed immediately before its keys are read.
                    mIDataProcessor.Parse(tsaRecords[count]);

                    for (int i=0;i<maSortByPath.Length;i++) {
                        // make an array list of [index] + [22] + [33] + [44]
                        string tempString = mIDataProcessor.Get(maSortByPath[i]);
                        tempArray.Add(tempString);

                    }
                }
                aSortedList.Add(tempArray);

                // UpdateTimeStamp
                if (mdUpdateTimestampDelegate != null && count!=0&& count%miTimerUpdateCycle==0) {
                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                    }
                }

            }

            // sorting memory
            IComparer iSort = new RecordComparer(maSortByOrder,mdSortCompareDelegate);
            // The comparer receives the sort orders and the delegate. Callers then map the sorted
            // entries back to records through element 0.
            aSortedList.Sort(iSort);

            return aSortedList;
        }

        // MemorySortAndSaveToFile
        private void MemorySortAndSaveToFile(string[] tsaRecords,string tsFilePath) {
            // Records are escaped as they are written, which matches the UnEscape applied when
            // Merge reads the runs back line by line.
            ArrayList aSortedList = SortStringArray(tsaRecords);

            // write the memory sorting result to the file
            using (StreamWriter filestreamOut = new StreamWriter(tsFilePath,false)) {
                for (int count=0;count<aSortedList.Count;count++) {
                    // FIX 0630191139 ++
                    if (mdSortCompareDelegate != null) {
                        // replace the raw record [1] with new record
                        filestreamOut.WriteLine(CFunctions.Escape((string)((ArrayList)aSortedList[count])[1]));
                    }
                    else {
                        // replace the [0] with the raw record
                        filestreamOut.WriteLine(CFunctions.Escape(tsaRecords[(int)((ArrayList)aSortedList[count])[0]]));
                    }
                    // FIX 0630191139 --

                    // UpdateTimeStamp
                    if (mdUpdateTimestampDelegate != null && count!=0&& count%miTimerUpdateCycle==0) {
                        if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                            throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                        }
                    }
                }
            
                filestreamOut.Close();
            }
        }

        // DiskMergeSort
        private bool DiskMergeSort(string tsDirectoryName,string tsNewFilePath,int tiRound) {

            DirectoryInfo dirInfo = new DirectoryInfo(tsDirectoryName);
            FileInfo[] fileInfoList = dirInfo.GetFiles("*.mrg");
            // With one run left, that run becomes the output. An existing output is deleted first
            // because the two-argument File.Move does not overwrite.
            if (fileInfoList.Length == 1) {
                // rename the file to output file name
                if (File.Exists(tsNewFilePath)) System.IO.File.Delete(tsNewFilePath);
                System.IO.File.Move(fileInfoList[0].FullName,tsNewFilePath);
                // finish merge sort, no more
                return true;
            }

            bool bLastMerge = false;
            // With exactly two runs, they are merged straight into the output file and the round
            // returns true.
            if (fileInfoList.Length == 2) {
                // 2 ways merge
                // last merge
                bLastMerge = true;
            }
            // Runs are paired by position in the directory listing, 2k with 2k+1, and an odd last
            // file waits for the next round. For example, five runs give 1_0.mrg and 1_1.mrg plus
            // the unpaired run in round 1. Round 2 merges two of those three into 2_0.mrg, and
            // round 3 merges the last two into the output.
            for (int count=0;count< fileInfoList.Length/2;count++) {

                string newFileName = tsNewFilePath;
                if (!bLastMerge) {
                    // dirPath \ round_num.mrg
                    newFileName = tsDirectoryName+@"\"+tiRound+"_"+count+".mrg";
                }

                // Merge deletes both of its inputs, so the next round's listing sees only new
                // outputs and leftovers.
                Merge(fileInfoList[2*count].FullName,fileInfoList[2*count+1].FullName,newFileName);

                // UpdateTimeStamp
                if (mdUpdateTimestampDelegate != null && count!=0&& count%miTimerUpdateCycle==0) {
                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                    }
                }
            }

            // False tells DiskSort to run another round.
            return bLastMerge;
        }

        // Merge
        private void Merge(string tsFile1,string tsFile2,string tsOutFile) {

            // Two-way merge of sorted runs. The current head records are unescaped and ordered by
            // calling MemorySort on a two-element array, so the same delegate or keys that sorted
            // the runs decide each step.
            using (StreamWriter streamOut = new StreamWriter(tsOutFile,false)) {
                bool endOfFirstFile = false;
                bool endOfSecondFile = false;
                using (StreamReader streamIn0 = new StreamReader(tsFile1)) {
                    using (StreamReader streamIn1 = new StreamReader(tsFile2)) {
                        string tempString0 =  CFunctions.UnEscape(streamIn0.ReadLine());
                        string tempString1 =  CFunctions.UnEscape(streamIn1.ReadLine());

                        int count=0;
                        while ( (!endOfFirstFile) && (!endOfSecondFile)) {
                            ++count;
                            string[] compareString = new string[2];
                            compareString[0] = tempString0;
                            compareString[1] = tempString1;

                            string[] outString = MemorySort(compareString);
                            streamOut.WriteLine(CFunctions.Escape(outString[0]));
                            // The stream whose head was written advances. The test is string
                            // equality, so when both heads are equal the first file advances
                            // first.
                            if (outString[0]==tempString0) {
                                tempString0 =  CFunctions.UnEscape(streamIn0.ReadLine());
                                if (tempString0 == null) {
                                    streamIn0.Close();
                                    endOfFirstFile = true;
                                }
                            }
                            else {
                                tempString1 =  CFunctions.UnEscape(streamIn1.ReadLine());
                                if (tempString1 == null) {
                                    streamIn1.Close();
                                    endOfSecondFile = true;
                                }
                            }
                            // UpdateTimeStamp
                            if (mdUpdateTimestampDelegate != null && count%miTimerUpdateCycle==0) {
                                if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                    throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                                }
                            }
                        }

                        // Once one input ends, the other's pending head is written escaped. Its
                        // remaining lines are then copied as they are, since they are still in
                        // escaped form on disk.
                        count = 0;
                        // copy the remaining record to file
                        if (endOfFirstFile) {
                            streamOut.WriteLine(CFunctions.Escape(tempString1));
                            while ( (tempString1 = streamIn1.ReadLine()) != null) {
                                ++count;
                                // already escape in MemorySort, no need to escape
                                streamOut.WriteLine(tempString1);
                                // UpdateTimeStamp
                                if (mdUpdateTimestampDelegate != null && count%miTimerUpdateCycle==0) {
                                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                                    }
                                }

                            }
                        }
                        else { // endOfSeconFile
                            streamOut.WriteLine(CFunctions.Escape(tempString0));
                            while ( (tempString0 = streamIn0.ReadLine()) != null) {
                                ++count;
                                streamOut.WriteLine(tempString0);
                                // UpdateTimeStamp
                                if (mdUpdateTimestampDelegate != null && count%miTimerUpdateCycle==0) {
                                    if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                                        throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                                    }
                                }
                            }
                        }
                    }
                }
                // Both readers have been disposed by their using blocks by now. Each deletion goes
                // through the retry loop.
                TryDeleteFile(tsFile1);
                TryDeleteFile(tsFile2);
                streamOut.Close();
            }
        }

        // MemoryRecordCompareAndSort
        private ArrayList MemoryRecordCompareAndSort(string tsFileName,ref ArrayList taRawList) {

            // Sorting records

            // new to create a new array list,since the parameter ref
            ArrayList aSortedList = new ArrayList();
            // Reads the whole file into entries shaped like those of SortStringArray, unescaping
            // each line first. In key mode, taRawList gets each record at the same position as the
            // index stored in its element 0.
            int count = 0;

            using (StreamReader filestream = new StreamReader(tsFileName)) {
                string tempString = null;
                while ( (tempString = filestream.ReadLine()) != null) {
                    tempString = CFunctions.UnEscape(tempString);
                    ArrayList tempArray = new ArrayList();
                    tempArray.Add(count);

                    // FIX 0630191139 ++
                    if (mdSortCompareDelegate != null) {
                        tempArray.Add(tempString);
                    }
                    else {
                        taRawList.Add(tempString);

                        mIDataProcessor.Parse(tempString);

                        // prepare comparing array
                        for (int i=0;i<maSortByPath.Length;i++) {
                                string tempString1 = mIDataProcessor.Get(maSortByPath[i]);
                                tempArray.Add(tempString1);
                        }
                    }
                    aSortedList.Add(tempArray);
                    ++count;
                    // FIX 0630191139 --

                    // UpdateTimeStamp
                    if (mdUpdateTimestampDelegate != null && count%miTimerUpdateCycle==0) {
                        // Polled after every 100th record, counted from 1.
                        if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null))) {
                            throw new CIFLException(eALVIVIAMessageCode.TimerCanceled, "BatchSort");
                        }
                    }
                }
                filestream.Close();
            }

            if (aSortedList.Count==0) {
                // An empty file throws BatchSortDiskSortInputFileEmpty even though this path
                // serves MemorySort.
                throw new CIFLException(eALVIVIAMessageCode.BatchSortDiskSortInputFileEmpty,tsFileName);
            }
            
            // sorting memory
            IComparer iSort = new RecordComparer(maSortByOrder,mdSortCompareDelegate);
            aSortedList.Sort(iSort);

            return aSortedList;
        }

        // TryDeleteFile
        private void TryDeleteFile(string filePath) {
            // Tries the delete up to 100 times with 10 ms pauses, about a second in all. The
            // hundredth failure is rethrown.
            for (int i=0;i<100;i++) {
                try	{
                    System.IO.File.Delete(filePath);
                }
                catch (Exception) {
                    if (i==99) throw;
                    System.Threading.Thread.Sleep(10);
                    continue;
                }
                return;
            }
        }

        // SetMaxFileSizeForMemorySort
        private void SetMaxFileSizeForMemorySort() {

            string sINISectionName = "BatchSort";
            string sINIKeyName = "MaxFileSizeForMemorySort";
            // Reads the same MaxFileSizeForMemorySort key that the NodePath setter reads, with the
            // same rule: a missing, blank or unparseable value keeps the current limit.
            CINIAccessor ciniAccessor = new CINIAccessor(msNodePath+"\\node.ini");
            
            string sTempString = ciniAccessor.GetKeyValue(sINISectionName,sINIKeyName);
            
            if (sTempString != null && sTempString.Trim() != "") {
                try {
                    mnMaxFileSizeMBForMemorySort = Convert.ToDouble(sTempString);
                } catch (Exception e ) {
                    e.ToString();
                }
            }
        }
        #endregion Private
    }
}
