using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// This is a File Blocker utility. It has teh capability to block a file into records using characters to delimit the 
    /// beginning ofthe block (SOB) and end of the block (EOB).
    /// </summary>
    public class CDataBlocker
    {
        /// <summary>
        /// When neither marker is set, no branch in the constructor assigns mBlockingCase, so it
        /// keeps its default value, which is no_sob_eob as the first member. Moving that member
        /// changes which case an instance without markers gets.
        /// </summary>
        private enum BlockingCase {no_sob_eob, both_sob_eob, only_eob, only_sob}

        private string msSOB;
        private string msEOB;
        private string msInputFile;
        private bool mbTrimBlockingCharacters;
        private Encoding moEncodingType;
        private BlockingCase mBlockingCase;
        /// <summary>
        /// Byte offset in the input file where the next ReadNextRecord starts reading. It only
        /// grows until ResetFilePointer sets it back to 0.
        /// </summary>
        private int mnNextRecordPointer;

        private Delegate mdUpdateTimestampDelegate;

        /// <summary>
        /// Constructor that accepts the SOB, EOB, comma separated byte blocking characters and the Encoding type. If the
        /// SOB and EOB blocking characters are not the same and with their proper SOB and EOB positions, then the
        /// blocking algorithm will not perform as expected. The file blocker algorithm checks for the same blocking
        /// character for the SOB and EOB and rejects it. The encoded file may be of any
        /// encoding type and it is the responsibility of the user of this class to know what encoding the input file has.
        /// It is further assumed that the reader knows that reading a file encoded in a different encoding will make
        /// the existencd of the blocking characters difficult since they will be not be in the same byte character form.
        /// This algorithm supports the interpretation of binary files as string files with or without encoding. 
        /// TrimBlockingCharacters should be false if there is no SOB or EOB
        /// </summary>
        public CDataBlocker(string tsSOB, string tsEOB, Encoding toEncodingType)
            : this(tsSOB, tsEOB, toEncodingType, "1", string.Empty,null)
        {
        }

        /// <summary>
        /// Constructor that accepts the SOB, EOB, comma separated byte blocking characters, the Encoding type and a flag to designate
        /// whether to leave the blocking characters or to trim away/remove the blocking characters. 
        /// TrimBlockingCharacters should be false if there is no SOB or EOB
        /// </summary>
        /// <exception cref="CIFLException">If the EOB and SOB blocking characters are the same</exception>
        /// <exception cref="CIFLException">If there is no TrimBlockingCharacters flag</exception>
        /// <exception cref="CIFLException">If the Encoding object is null</exception>
        public CDataBlocker(string tsSOB, string tsEOB, Encoding toEncodingType, string tsTrimBlockingCharacters)
            : this(tsSOB, tsEOB, toEncodingType, tsTrimBlockingCharacters, string.Empty, null)
        {
        }

        /// <summary>
        /// Constructor that accepts the SOB, EOB, comma separated byte blocking characters, the Encoding type and a flag to designate
        /// whether to leave the blocking characters or to trim away/remove the blocking characters. It also takes a filename 
        /// for the purpose of reading records from file.
        /// </summary>
        /// <exception cref="CIFLException">If the EOB and SOB blocking characters are the same</exception>
        /// <exception cref="CIFLException">If there is no TrimBlockingCharacters flag</exception>
        /// <exception cref="CIFLException">If the Encoding object is null</exception>
        public CDataBlocker(string tsSOB, string tsEOB, Encoding toEncodingType, string tsTrimBlockingCharacters,
            string tsInputFile, Delegate tdUpdateTimestampDelegate)
        {
            // An empty file name is accepted here. ReadNextRecord then throws CODE0, so instances
            // built with the shorter constructors only block strings and write files.
            msInputFile = tsInputFile;
            msSOB = tsSOB;
            msEOB = tsEOB;

            // The check compares the raw comma lists before conversion. Lists that differ in text
            // but give the same bytes, such as with extra spaces, are not rejected. Both empty is
            // allowed.
            if (msSOB != string.Empty && msSOB == msEOB)
            {
                // Two null lists also land here, since null is not string.Empty and null equals
                // null.
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE58, new string[] {msSOB, msEOB});
            }

            // Only the exact string "1" turns trimming on. Any other non-empty value turns it off.
            if (tsTrimBlockingCharacters == null || tsTrimBlockingCharacters.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "tsTrimBlockingCharacters" });
            }
            else if (tsTrimBlockingCharacters == "1")
            {
                mbTrimBlockingCharacters = true;
            }
            else
            {
                mbTrimBlockingCharacters = false;
            }

            if (toEncodingType == null)
            {
                // Checks run in the order markers, trim flag, encoding, so only the first failing
                // one is reported.
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "toEncodingType" });
            }

            moEncodingType = toEncodingType;
            // This must run after the encoding is stored, because convert decodes with it.
            convertBlockingCharacters();

            //Determine the blocking case
            if (msSOB.Length > 0 && msEOB.Length > 0)
            {
                mBlockingCase = BlockingCase.both_sob_eob;
            }
            else if (msEOB.Length > 0)
            {
                mBlockingCase = BlockingCase.only_eob;
            }
            else if (msSOB.Length > 0)
            {
                mBlockingCase = BlockingCase.only_sob;
            }

            // Each instance starts reading at the beginning of the file.
            mnNextRecordPointer = 0;
            mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
        }

        public string StartOfBlockingCharacters
        {
            // This is the decoded marker text made by convert, not the comma list passed to the
            // constructor.
            get {return msSOB;}
        }

        public string EndOfBlockingCharacters
        {
            get { return msEOB; }
        }

        /// <summary>
        /// A new delegate is used from the next check on, including one set between ReadNextRecord
        /// calls.
        /// </summary>
        public Delegate UpdateTimestampDelegate
        {
            get { return mdUpdateTimestampDelegate; }
            set { mdUpdateTimestampDelegate = value; }
        }

        /// <summary>
        /// This structure takes the supplied message structure and adds the blocking characters to the beginning (if the
        /// blocking character exists in the supplied blocking characters and it adds the blocking characters to the end
        /// of the message (again, if the blocking character exists in the supplied blocking characters). The resulting
        /// string is returned.
        /// </summary>
        /// <exception cref="CIFLException">MsgCode.ALVIVIA_ERROR_MSG_CODE9[tsRecord null or empty]</exception>
        public string AddBlockingCharacters(string tsRecord)
        {
            // An empty record is rejected, so AppendRecordsToFile never writes a record made only
            // of markers.
            if (tsRecord == null || tsRecord.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "tsRecord" });
            }            
            // An empty SOB or EOB adds nothing. The record is not checked for markers already
            // inside it.
            return string.Format("{0}{1}{2}",msSOB,tsRecord, msEOB);
        }

        /// <summary>
        /// Method to return specified records. If the trim flag is true then the blocking characters will be
        /// removed from the beginning and/or the end of each wrapped string. If the trim flag is false, then the
        /// blocking characters will remain on the beginning and/or the end of each wrapped string. It is guaranteed
        /// that all wrapped records returned will start with the start of blocking character and will end with the
        /// end of blocking character. The remaining data left over from the blocking process is returned to the
        /// tsRemaining parameter. If the starting string is a mixture of records and unwrapped strings, then the
        /// method searches for any wrapped records and ignores any data that is not within the blocking characters.
        /// This data will be discarded. If the remaining data is just unwrapped and needs further blocking, the
        /// tsRemaining field will contain records. 
        /// </summary>
        public string[] GetRecords(string tsRecords, out string tsRemaining)
        {
            string outs = string.Empty;
            ArrayList oRecords = new ArrayList();
            // tsRecords must not be null, since every case calls a member on it.
            string inputRecords = tsRecords;
            tsRemaining = string.Empty;
            
            switch (mBlockingCase)
            {
                case BlockingCase.both_sob_eob:
                    int lnSobLength = msSOB.Length;
                    int lnEobLength = msEOB.Length;
                    // The parse alternates between finding an SOB and the first EOB after it. Data
                    // outside a pair is discarded.
                    int lnSobIndex = inputRecords.IndexOf(msSOB);
                    int lnEobIndex;

                    // Example with SOB "<" and EOB ">": "x<a>y<b" gives the record "a" and leaves
                    // "y<b" in tsRemaining, the text after the last complete record.
                    while (lnSobIndex > -1)
                    {
                        //Cut-off the leftover string
                        inputRecords = inputRecords.Substring(lnSobIndex + lnSobLength);

                        //Parse single record
                        lnEobIndex = inputRecords.IndexOf(msEOB);
                        if (lnEobIndex > -1)
                        {
                            //Cut-off at the index of the EOB
                            //NOTE: This must find the last occurrence of SOB for nested records
                            outs = inputRecords.Substring(0, lnEobIndex);
                            // With nested or repeated SOBs such as "<a<b>", only the text after
                            // the last SOB before the EOB is kept, giving "b". The text between
                            // the SOBs is dropped.
                            if (outs.Length > 0 && outs.LastIndexOf(msSOB) > -1)
                            {
                                outs = outs.Substring(outs.LastIndexOf(msSOB) + lnSobLength);
                            }

                            //Check the Trim ReferenceData for BlockingCharacters
                            if (!mbTrimBlockingCharacters)
                            {
                                // With trim off the record gets exactly one SOB and one EOB back,
                                // so "<a<b>" gives "<b>".
                                outs = msSOB + outs + msEOB;
                            }

                            //Add the record that has been removed of wrapping characters
                            oRecords.Add(outs);

                            //Cut-off up to and including the first occurrence of EOB
                            //NOTE: This must cut-off at record-by-record until the loop ends
                            inputRecords = inputRecords.Substring(lnEobIndex + lnEobLength);

                            //Find next index
                            lnSobIndex = inputRecords.IndexOf(msSOB);

                            //Set remaining
                            tsRemaining = inputRecords;
                        }
                        else
                        {
                            //If there is nothing left, set remaining as string that was left over
                            //before the loop
                            if (tsRemaining == string.Empty)
                            {
                                // This runs only when no record was found in this call. Otherwise
                                // tsRemaining already holds the text after the last EOB, which
                                // includes this unfinished SOB, and is kept as it is.
                                if (lnSobIndex > -1)
                                {
                                    // The SOB that the loop cut off is restored, so an incomplete
                                    // record can be completed by a later call with more data.
                                    tsRemaining = msSOB + inputRecords;
                                }
                                else
                                {
                                    tsRemaining = inputRecords;
                                }
                            }

                            //If the EOB was not found, add any records that were found
                            inputRecords = string.Empty;
                            break;
                        }
                    }

                    //Set remaining, if the last record was not complete
                    lnEobIndex = inputRecords.IndexOf(msEOB);
                    // This runs only when the loop produced no complete record. It keeps just what
                    // follows the first EOB in the leftover text.
                    if (tsRemaining == string.Empty && lnEobIndex > -1)
                    {
                        tsRemaining = inputRecords.Substring(lnEobIndex + lnEobLength);
                    }

                    break;
                case BlockingCase.only_eob:
                    // The last split piece is always the unterminated tail, which may be empty,
                    // and goes to tsRemaining. Split always returns at least one element, so the
                    // else branch is not reached.
                    oRecords = new ArrayList(inputRecords.Split(new string[]{msEOB},StringSplitOptions.None));
                    if (oRecords.Count > 0)
                    {
                        tsRemaining = oRecords[oRecords.Count - 1].ToString();
                        // Example with EOB ">": "a>b>c" gives the records "a" and "b" and leaves
                        // "c". Input that ends in the EOB leaves an empty tsRemaining.
                        oRecords.RemoveAt(oRecords.Count - 1);
                        if (!mbTrimBlockingCharacters)
                        {
                            for (int i = 0; i < oRecords.Count; i++)
                            {
                                oRecords[i] = oRecords[i] + msEOB;
                            }
                        }
                    }
                    else
                    {
                        tsRemaining = inputRecords;
                        inputRecords = string.Empty;
                    }

                    break;
                case BlockingCase.only_sob:
                    // The first split piece holds the text before the first SOB and is discarded.
                    // Every later piece, including the last, becomes a record, because only the
                    // next SOB ends a record and the last one has no end mark here.
                    oRecords = new ArrayList(inputRecords.Split(new string[] { msSOB }, StringSplitOptions.None));
                    if (oRecords.Count > 1)
                    {
                        // Example with SOB "<": "x<a<b" gives the records "a" and "b" with
                        // tsRemaining empty, and "x" is lost.
                        oRecords.RemoveAt(0);
                        if (!mbTrimBlockingCharacters)
                        {
                            for (int i = 0; i < oRecords.Count; i++)
                            {
                                oRecords[i] = msSOB + oRecords[i];
                            }
                        }
                    }
                    else
                    {
                        tsRemaining = inputRecords;
                        inputRecords = string.Empty;
                        // When there is no SOB, all input goes to tsRemaining and no records are
                        // returned.
                        if (oRecords.Count > 0)
                        {
                            oRecords.RemoveAt(0);
                        }
                    }

                    break;
                case BlockingCase.no_sob_eob:
                    outs = inputRecords;
                    inputRecords = string.Empty;
                    tsRemaining = string.Empty;
                    // Empty input gives no record rather than one empty record.
                    if (outs.Length > 0)
                    {
                        oRecords.Add(outs);
                    }
                    break;
            }

            outs = string.Empty;
            // The returned array is never null. It is empty when no record was found.
            return oRecords.ToArray(typeof(String)) as string[];
        }

        /// <summary>
        /// Reads the input file record by record
        /// </summary>
        /// <returns></returns>
        public string ReadNextRecord()
        {
            string outs = null;
            string remainder = string.Empty;
            string tempRemainder = string.Empty;

            // The file is reopened on every call. FileShare.ReadWrite lets a writer keep appending
            // to it meanwhile.
            if (msInputFile == null || msInputFile == string.Empty || !File.Exists(msInputFile))
            {
                // A missing file raises CODE0 with the file name, before any FileStream is opened.
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE0, new string[] { msInputFile });
            }

            using (FileStream fs = new FileStream(msInputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs, moEncodingType))
                {
                    char[] characters = null;
                    // The pointer counts bytes of the encoding. At the start of the file it is
                    // moved past a byte-order mark, so the mark does not become data. The seek
                    // happens before the reader's first buffered read.
                    byte[] laPreamble = moEncodingType.GetPreamble();
                    byte[] laStart = new byte[laPreamble.Length];
                    if (mnNextRecordPointer == 0 && laPreamble.Length > 0 && fs.Read(laStart, 0, laStart.Length) == laStart.Length && BitConverter.ToString(laStart) == BitConverter.ToString(laPreamble))
                    {
                        mnNextRecordPointer = laPreamble.Length;
                    }
                    // The preamble check read bytes and moved the stream, so this seek sets the
                    // position back to the pointer whether or not a mark was found. A file shorter
                    // than the mark leaves the pointer at 0.
                    sr.BaseStream.Seek(mnNextRecordPointer, SeekOrigin.Begin);

                    // ctr is local, so it restarts on every call. The delegate runs on the 10th,
                    // 20th, 30th chunk and so on, each of up to 4096 characters. A call that ends
                    // within nine chunks never runs it, and a record found ends the loop before
                    // this check.
                    int ctr = 1;
                    while (sr.Peek() >= 0)
                    {
                        characters = new char[4096];
                        // Read may fill fewer than 4096 chars; only the chars it filled are taken,
                        // so a null character in the data stays in the chunk like any other.
                        int readcount = sr.Read(characters, 0, characters.Length);
                        string readstring = new string(characters, 0, readcount);

                        if (mBlockingCase == BlockingCase.no_sob_eob)
                        {
                            // With no markers, the whole rest of the file becomes one record. The
                            // pointer then moves to its end, so a later call returns null until
                            // ResetFilePointer is called.
                            outs += readstring;
                            mnNextRecordPointer += moEncodingType.GetByteCount(readstring);
                        }
                        else
                        {
                            //If an EOB has been reached or SOB has been reached (if EOB does not exist)
                            //then tries to find a complete record
                            if ((mBlockingCase == BlockingCase.only_eob && readstring.Contains(msEOB))
                            ||(mBlockingCase == BlockingCase.only_sob && (readstring.Contains(msSOB) || sr.Peek() < 0))
                            ||(mBlockingCase == BlockingCase.both_sob_eob && readstring.Contains(msEOB)))
                            {
                                // The text read since the pointer is kept until a record is found
                                // in it, so a record that spans chunks is completed by later ones.
                                readstring = remainder + readstring;
                                remainder = readstring;
                                string[] records = this.GetRecords(readstring,out tempRemainder);
                                // Only the first record is returned. Later records in the same
                                // chunk are read again on the next call, from the advanced
                                // pointer. With only an SOB, the last record found is complete
                                // only when the next SOB or the end of the file follows it.
                                if (records.Length > 0 && (mBlockingCase != BlockingCase.only_sob || records.Length > 1 || sr.Peek() < 0))
                                {
                                    outs = records[0];
                                    // The pointer moves by the bytes of the record plus its offset
                                    // in the combined chunk. Example: chunk "xx<ab>", trim off,
                                    // record "<ab>" at index 2 gives 4+2=6. With trim on, the
                                    // record "ab" is searched for after the first SOB, so an empty
                                    // record is not found before it, and is found at 3, giving
                                    // 2+3, and the EOB length is added below. The search is
                                    // ordinal, so a null character is not skipped.
                                    int recordindex = readstring.IndexOf(outs, mbTrimBlockingCharacters ? readstring.IndexOf(msSOB, StringComparison.Ordinal) + msSOB.Length : 0, StringComparison.Ordinal);
                                    mnNextRecordPointer += moEncodingType.GetByteCount(outs) + moEncodingType.GetByteCount(readstring.Substring(0, recordindex));
                                    if (mbTrimBlockingCharacters)
                                    {
                                        mnNextRecordPointer += moEncodingType.GetByteCount(msEOB);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                remainder += readstring;
                            }
                        }

                        //Check if it is time to check for db update
                        if (mdUpdateTimestampDelegate != null && ctr == 10)
                        {
                            // DynamicInvoke(null) passes no arguments, so the delegate must take
                            // none. A null result converts to false and reading goes on. A true
                            // result stops the read with CODE74.
                            if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null)))
                            {
                                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE74, new string[] { "DataBlocker" });
                            }

                            ctr = 1;
                        }
                        else
                        {
                            ctr++;
                        }
                    }
                }

                // Returns null when no complete record remains from the pointer onward.
                return outs;
            }
        }

        /// <summary>
        /// Appends records to the supplied output file. The supplied will be wrapped in the blocking characters prior to writing.
        /// <exception cref="CIFLException">ALVIVIA_ERROR_MSG_CODE9[If the tsOutputFile or tsRecord parameter is null or empty]</exception>
        /// </summary>
        /// <param name="tsOutputFile">The file where to write output</param>
        /// <param name="tsRecord">The record to append to the file</param>
        public void AppendRecordsToFile(string tsOutputFile, string tsRecord)
        {
            if (tsOutputFile == null || tsOutputFile.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "tsOutputFile" });
            }
            if (tsRecord == null || tsRecord.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "tsRecord" });
            }

            // The second argument true appends to the file, creating it when absent. The writer
            // uses its default encoding, not moEncodingType.
            using (StreamWriter sw = new StreamWriter(tsOutputFile, true))
            {
                //Clears all buffers for the current writer and causes any buffered data to be written to the underlying stream.
                sw.Write(AddBlockingCharacters(tsRecord));
                sw.Flush();
            }
        }

        /// <summary>
        /// Appends records to the supplied output file. The supplied will be wrapped in the blocking characters prior to writing.
        /// <exception cref="CIFLException">ALVIVIA_ERROR_MSG_CODE9[If the tsOutputFile or ArrayList object parameter is null or empty]</exception>
        /// </summary>
        public void AppendRecordsToFile(string tsOutputFile, string[] taRecords)
        {
            if (tsOutputFile == null || tsOutputFile.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "tsOutputFile" });
            }
            if (taRecords == null || taRecords.Length == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.ALVIVIA_ERROR_MSG_CODE9, new string[] { "taRecords" });
            }

            // Each call opens the file for append and closes it again, so records from separate
            // calls follow each other in call order.
            using (StreamWriter sw = new StreamWriter(tsOutputFile, true))
            {
                // A null or empty element throws CODE9 from AddBlockingCharacters.
                for (int i = 0; i < taRecords.Length; i++)
                {
                    //Clears all buffers for the current writer and causes any buffered data to be written to the underlying stream.
                    sw.Write(AddBlockingCharacters(taRecords[i]));
                    // Each record is flushed as it is written, so an exception on a later record
                    // leaves the earlier ones in the file.
                    sw.Flush();
                }
            }
        }

        /// <summary>
        /// Resets the file pointer
        /// </summary>
        public void ResetFilePointer()
        {
            // The next ReadNextRecord starts again at the beginning of the file.
            mnNextRecordPointer = 0;
        }

        /// <summary>
        /// This private method converts the blocking characters to their ascii representation (based upon the supplied
        /// encoding type). This is a private constructor only method.
        /// </summary>
        private void convertBlockingCharacters()
        {
            msSOB = convert(msSOB,moEncodingType);
            msEOB = convert(msEOB,moEncodingType);
        }

        /// <summary>
        /// The value is a comma-separated list of decimal byte values, each 0 to 255. Otherwise
        /// Convert.ToByte throws. Example: "2" becomes the single byte 2.
        /// </summary>
        private string convert(string value, Encoding encod)
        {
            String SR = "";
            if (value != null && value.Trim() != string.Empty)
            {
                int i = 0;
                // Blank pieces take no place, so "2,,3" gives the bytes 2,3.
                byte[] array = new byte[value.Split(',').Length];
                
                foreach (String s in value.Split(','))
                {
                    if (s.Trim() != "")
                    {
                        // Convert.ToByte accepts leading and trailing spaces, so "2, 3" works. A
                        // value above 255 throws OverflowException and a non-numeric piece throws
                        // FormatException.
                        array[i] = Convert.ToByte(s);
                        i++;
                    }
                }
                // The bytes are taken as ASCII, re-encoded into the target encoding and decoded
                // back, so the marker is compared in the same decoded form as the file text.
                SR = encod.GetString(Encoding.Convert(Encoding.ASCII,encod,array,0,i));
            }
            else
            {
                // A null or blank list gives an empty marker, and an empty marker makes the
                // constructor choose a case without it.
                SR = string.Empty;
            }

            return SR;
        }
    }
}
