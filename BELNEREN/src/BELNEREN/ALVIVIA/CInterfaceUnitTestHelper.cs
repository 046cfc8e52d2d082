/*
 * Drives ITranslation.ProcessRec from MSTest test methods and checks the out records and log
 * messages it returns against expected files in the calling test's deployment folder. Each public
 * ProcessRec* helper finds that folder from the test method's DeploymentItem attribute. It then
 * feeds ProcessRec either a reference to the input file or records split from that file, and
 * writes what comes back to fixed result files. Finally it re-splits the result and expected files
 * with the same start and end markers and asserts equal counts and a position-by-position match,
 * where '#' in expected text accepts any character. Markers are given as comma-separated decimal
 * byte lists and turned into text by convert before splitting. Splitting goes through
 * parseInputData, which keeps an unfinished block in a static field between calls, so a series of
 * chunk calls must end with an end-of-input call, and concurrent callers would share that field.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Diagnostics;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Every member is static; the class holds no instance state, and its static fields are shared
	/// by all tests running in the same process.
	/// </summary>
	public class CInterfaceUnitTestHelper
	{
		#region UnitTest Common Function
        // Dummy method for delegate
        private static bool Dummy()
        {
            // Returns false on every call; each ProcessRec* helper wraps it in myDelegate and
            // passes it as the last ProcessRec argument.
            return false;
        }

        /// <summary>
        /// Compares actual text (first argument) with expected text (second argument) position by
        /// position. A mcWildChar in the expected text accepts any character at that position;
        /// every other position must match exactly. Lengths are checked first, so the wildcard
        /// stands for exactly one character, never for none or several. Example: expected "AB#D"
        /// matches "ABXD" and "AB#D" but not "ABXE" or "ABXDE". A null argument throws
        /// NullReferenceException when its Length is read.
        /// </summary>
        private static bool CompareStringWithWildCard(string tsCompareString, string tsValidationString)
        {
            if (tsCompareString.Length != tsValidationString.Length)
            {
                return false;
            }

            for (int i = 0; i < tsValidationString.Length; i++)
            {
                // The wildcard is looked for only in the expected string; a '#' in the actual
                // string must be matched by '#' or the wildcard in the expected one.
                if (tsValidationString[i]!=mcWildChar)
                {
                    if (tsCompareString[i] != tsValidationString[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Turns a comma-separated list of decimal byte values, as given for the SOB and EOB
        /// parameters, into a string. Null, empty or whitespace-only input gives an empty string,
        /// which parseInputData reads as an absent marker. Each non-blank part goes through
        /// Convert.ToByte, so a non-numeric part throws FormatException and a value below 0 or
        /// above 255 throws OverflowException.
        /// </summary>
        private static string convert(string value, Encoding encod)
        {
            string ls_return = "";

            if (value != null && value.Trim() != string.Empty)
            {
                // j counts the bytes actually filled. The array is sized for every part, so "7,
                // ,9" gives three slots with j ending at 2, and only the first j bytes are used
                // below.
                int j = 0;
                // Blank parts are skipped and take no place in the result.
                byte[] bValue = new Byte[Convert.ToString(value).Split(',').Length];

                foreach (string lsPart in Convert.ToString(value).Split(','))
                {
                    if (lsPart.Trim() != "")
                    {
                        bValue[j] = Convert.ToByte(lsPart);
                        j++;
                    }
                }

                // The bytes are read as ASCII, re-encoded into encod and decoded with encod, so
                // the result is the ASCII reading of the bytes. A byte above 127 is not valid
                // ASCII and is replaced during that reading rather than passed through.
                ls_return = encod.GetString(Encoding.Convert(Encoding.ASCII, encod, bValue, 0, j));
            }
            else
            {
                ls_return = string.Empty;
            }

            return ls_return;
        }

        /// <summary>
        /// Reads a whole file as ASCII in chunks of 4096 characters and splits it into blocks with
        /// parseInputData, using tsSOB and tsEOB as markers. Each chunk is parsed with the
        /// end-of-input flag off, so a block cut by a chunk boundary waits in msTemp and is
        /// completed by the next chunk. When tbEOFasEOB is true, a last call with empty data
        /// flushes the remainder as a final block; every caller in this class passes true. Returns
        /// the blocks in file order, and an empty file gives an empty list.
        /// </summary>
        private static ArrayList ProcessDataFile(string tsFilePath, string tsSOB, string tsEOB, bool tbEOFasEOB)
        {
            ArrayList laRtn = new ArrayList();
            ArrayList lacReturn = new ArrayList();
            using (StreamReader loReader = new StreamReader(tsFilePath, Encoding.ASCII)) 
            {
                char[] cs = null;
                // Read chunks from the file until the end of 
                // the file is reached.
                while (loReader.Peek() >= 0)
                {
                    // A fresh buffer is made each pass. Read may fill only part of it, and the
                    // slots it leaves untouched stay '\0'.
                    cs = new char[4 * 1024];
                    loReader.Read(cs, 0, cs.Length);
                    string data = new string(cs);
                    // The string is cut at the first '\0' so the unfilled tail of a short read is
                    // not parsed as data.
                    if (data.IndexOf("\0") >= 0)
                    {
                        data = data.Remove(data.IndexOf("\0"));
                    }
                    // lacReturn is replaced by each call; its blocks are copied into laRtn so the
                    // results of all chunks accumulate in order.
                    lacReturn = parseInputData(data, tsSOB, tsEOB, false);
                    foreach (string packet in lacReturn)
                    {
                        laRtn.Add(packet);
                    }
                }

                // Without this flush, text after the last end marker would stay in msTemp and be
                // put in front of the next parse anywhere in the class.
                if (tbEOFasEOB)
                {
                    lacReturn = parseInputData(string.Empty, tsSOB, tsEOB, tbEOFasEOB);
                    foreach (string packet in lacReturn)
                    {
                        laRtn.Add(packet);
                    }
                }
            }

            return laRtn;
        }

        /// <summary>
        /// Splits msTemp plus data into blocks according to which markers are non-empty. It returns
        /// the complete blocks and, when eof_eom is false, saves the unfinished remainder in msTemp
        /// for the next call. When eof_eom is true the remainder becomes a final block instead and
        /// msTemp is left empty. Markers are removed from blocks when msTrimBlockChar is "Y" in any
        /// case and are put back otherwise. Empty blocks are never returned.
        /// </summary>
        private static ArrayList parseInputData(string data, string sob, string eob , bool eof_eom)
        {
            // The case depends only on marker lengths: both non-empty, only the end marker, only
            // the start marker, or neither. A null marker throws NullReferenceException here.
            BlockingCase curCase = BlockingCase.no_sob_eob;
            if (sob.Length > 0 && eob.Length > 0)
            {
                curCase = BlockingCase.both_sob_eob;
            }
            else if (eob.Length > 0)
            {
                curCase = BlockingCase.only_eob;
            }
            else if (sob.Length > 0)
            {
                curCase = BlockingCase.only_sob;
            }

            string lsBlock = string.Empty;
            ArrayList laRtn = new ArrayList();
            // Carried text goes in front of the new data, and the field is cleared at once, so
            // only the branches below that set it again carry anything forward.
            string temp = CInterfaceUnitTestHelper.msTemp + data;
            CInterfaceUnitTestHelper.msTemp = string.Empty;

            bool lbTrimChar = true;
            // Any value other than y or Y keeps the markers in the returned blocks.
            if (CInterfaceUnitTestHelper.msTrimBlockChar.ToUpper() != "Y")
            {
                lbTrimChar = false;
            }

            switch (curCase)
            {
                case BlockingCase.both_sob_eob:
                    int len_sob = sob.Length;
                    int len_eob = eob.Length;
                    // Text before the first start marker is skipped, and when no start marker is
                    // left, the rest of temp is neither returned nor carried. Example with sob "<"
                    // and eob ">": data "x<ab>y<cd" with eof_eom false returns "ab", drops "x" and
                    // "y", and leaves "<cd" in msTemp. A following call with "e>" then returns
                    // "cde".
                    int idx_sob = temp.IndexOf(sob);

                    while (idx_sob > -1)
                    {
                        temp = temp.Substring(idx_sob + len_sob);
                        int idx_eob = temp.IndexOf(eob);
                        if (idx_eob > -1)
                        {
                            lsBlock = temp.Substring(0,idx_eob);

                            if (lsBlock.Length > 0)
                            {
                                // A start marker inside the block means an earlier start had no
                                // end; only the text after the last start is kept, so "<a<b>"
                                // yields "b".
                                if (lsBlock.LastIndexOf(sob) > -1)
                                {
                                    lsBlock = lsBlock.Substring(lsBlock.LastIndexOf(sob) + len_sob);
                                }
                                if (lbTrimChar == false)
                                {
                                    // With trimming off, the markers are put back around the kept
                                    // text, giving "<b>" for the example above.
                                    lsBlock = sob + lsBlock + eob;
                                }
                                laRtn.Add(lsBlock);
                            }

                            // Moves past the end marker; the next start is searched from there, so
                            // text between blocks is skipped.
                            temp = temp.Substring(idx_eob + len_eob);
                            idx_sob = temp.IndexOf(sob);
                        }
                        else
                        {
                            // No end marker follows the last start. At end of input the rest
                            // becomes a final block, reduced to the text after its last start
                            // marker, with only the start marker restored when untrimmed.
                            if (eof_eom)
                            {
                                lsBlock = temp;
                                temp = string.Empty;
                                if (lsBlock.Length > 0)
                                {
                                    if (lsBlock.LastIndexOf(sob) > -1)
                                    {
                                        lsBlock = lsBlock.Substring(lsBlock.LastIndexOf(sob) + len_sob);
                                    }
                                    if (lbTrimChar == false)
                                    {
                                        lsBlock = sob + lsBlock;
                                    }
                                    laRtn.Add(lsBlock);
                                }
                                break;
                            }
                            else
                            {
                                // The start marker was cut off above, so it is put back in front
                                // of the carried text; without it the next call would not find
                                // this block's start and would skip the block.
                                CInterfaceUnitTestHelper.msTemp = sob + temp;
                                temp = string.Empty;
                                break;
                            }
                        }
                    }
                    break;
                case BlockingCase.only_eob:
                    // Without a start marker, every piece of text up to an end marker is a block.
                    // idx_sob is set to 0 only so the loop runs; it exits only through the breaks
                    // below. Example with eob "|": "ab|cd" with eof_eom false returns "ab" and
                    // carries "cd", while with eof_eom true it returns "ab" and "cd". "a||b" gives
                    // "a" and "b", because the empty block between the markers is dropped.
                    len_sob = 0;
                    len_eob = eob.Length;
                    idx_sob = 0;
                    while (idx_sob > -1)
                    {
                        int idx_eob = temp.IndexOf(eob);
                        if (idx_eob > -1)
                        {
                            lsBlock = temp.Substring(0,idx_eob);

                            if (lsBlock.Length > 0)
                            {
                                if (lbTrimChar == false)
                                {
                                    lsBlock = lsBlock + eob;
                                }
                                laRtn.Add(lsBlock);
                            }
                            
                            temp = temp.Substring(idx_eob + len_eob);
                        }
                        else
                        {
                            // At end of input the remaining text is returned as is, with no end
                            // marker added even when trimming is off.
                            if (eof_eom)
                            {
                                lsBlock = temp;
                                temp = string.Empty;
                                if (lsBlock.Length > 0)
                                {
                                    laRtn.Add(lsBlock);
                                }
                                break;
                            }
                            else
                            {
                                // The whole remainder is carried unchanged, because with no start
                                // marker nothing was cut from it.
                                CInterfaceUnitTestHelper.msTemp = temp;
                                temp = string.Empty;
                                break;
                            }
                        }
                    }
                    break;
                case BlockingCase.only_sob:
                    // Only the first start marker is searched for. At end of input, everything
                    // after it, reduced to the text after the last start marker, becomes one
                    // block. Without the end-of-input flag an ApplicationException is thrown. Text
                    // with no start marker is neither returned nor carried.
                    len_sob = sob.Length;
                    idx_sob = temp.IndexOf(sob);

                    if (idx_sob > -1)
                    {
                        temp = temp.Substring(idx_sob + len_sob);
                        if (eof_eom)
                        {
                            lsBlock = temp;
                            if (lsBlock.Length > 0)
                            {
                                if (lsBlock.LastIndexOf(sob) > -1)
                                {
                                    lsBlock = lsBlock.Substring(lsBlock.LastIndexOf(sob) + len_sob);
                                }
                                if (lbTrimChar == false)
                                {
                                    lsBlock = sob + lsBlock;
                                }
                                laRtn.Add(lsBlock);
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Parsing of input data failed. Missing EOB characters or EOF and EOM flags.");
                        }
                    }
                    break;
                // With neither marker, all text is one block at end of input. Before that it all
                // accumulates in msTemp, so ProcessDataFile returns the whole file as a single
                // block.
                default://Default means previous three cases all failed
                    if (eof_eom)
                    {
                        lsBlock = temp;
                        temp = string.Empty;
                        if (lsBlock.Length > 0)
                        {
                            laRtn.Add(lsBlock);
                        }
                    }
                    else
                    {
                        CInterfaceUnitTestHelper.msTemp = temp;
                    }
                    break;
            }

			lsBlock = string.Empty;

            return laRtn;
        }
        #endregion

		#region TestMethod support function
		/// <summary>
        /// Get current UnitTest's node path
        /// </summary>
        /// <param name="testContext">Current test method's context</param>
        /// <param name="skipFrames">How may frames should be skip</param>
        /// <returns>Current UnitTest's node path</returns>
        public static string GetNodePath(TestContext testContext, int skipFrames)
        {
            // Frame 0 is this method. With the value 2 passed by each ProcessRec* helper, frame 1
            // is the helper and frame 2 is the test method that called it. That test method, not
            // the helper, must carry DeploymentItem, and the helper has to be called straight from
            // it.
            StackFrame frame = new StackFrame(skipFrames);
            Type attribType = typeof(DeploymentItemAttribute);
            // With inherit false the attribute must be declared on the method itself; when several
            // are declared, only the first one returned is used.
            object[] attribs = frame.GetMethod().GetCustomAttributes(attribType, false);
            if (attribs.Length == 0)
            {
                throw new Exception(string.Format("The calling method '{0}' needs to define the attribute 'DeploymentItem', see the Microsoft.VisualStudio.TestTools.UnitTesting namespace", frame.GetMethod().Name));
            }
            string ls_OutputFolder = ((DeploymentItemAttribute)attribs[0]).OutputDirectory;
            // Input, expected and result files are all resolved against this folder:
            // TestDeploymentDir combined with the attribute's OutputDirectory.
            string ls_return = Path.Combine(testContext.TestDeploymentDir, ls_OutputFolder);

            return ls_return;
        }

		/// <summary>
        /// Delete BC_*** folder, copy files and those kind of temp files 
        /// previous test generated under TestResults folder when new test starts.
        /// </summary>
        public static void DeletePreviousTestResult(TestContext testContext)
        {
            // Any failure, such as a file in use, ends the cleanup silently so it never fails the
            // test; deletions made before the failure remain.
            try
            {
                string FullPath = testContext.TestDir;
                int Index = FullPath.IndexOf("TestResults");
                if (Index > 0)
                {
                    // 11 is the length of "TestResults", so WorkFolder ends with that word, for
                    // example C:\work\TestResults for a TestDir of C:\work\TestResults\Run1. Index
                    // must be above 0, so a TestDir that lacks the word or starts with it leaves
                    // everything in place.
                    string WorkFolder = FullPath.Substring(0, Index + 11);

                    if (Directory.Exists(WorkFolder))
                    {
                        DirectoryInfo TestResultFolder = new DirectoryInfo(WorkFolder);
                        DirectoryInfo[] TestDirectories = TestResultFolder.GetDirectories();
                        foreach (DirectoryInfo subDirectory in TestDirectories)
                        {
                            // A subfolder survives only if its full path occurs in the current
                            // TestDir, which keeps the current run's folder; every other run
                            // folder is deleted with its contents.
                            if (!FullPath.Contains(subDirectory.FullName))
                            {
                                subDirectory.Delete(true);
                            }
                        }

                        FileInfo[] TestResults = TestResultFolder.GetFiles("*.trx", SearchOption.TopDirectoryOnly);
                        foreach (FileInfo subfile in TestResults)
                        {
                            // Top-level .trx files are deleted unless their name occurs in the
                            // current TestDir path.
                            if (!FullPath.Contains(subfile.Name))
                            {
                                subfile.Delete();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Call ProcessRec function of ITranslation interface with a file pointer
        /// </summary>
        public static void ProcessRecFilePointer(TestContext testContext, ITranslation testInterface, string tsInputFile, string tsExpectOutputFile,
                                                string tsOutputSOB, string tsOutputEOB, string tsExpectLogMsgFile)
        {
            testContext.WriteLine("{0}", "*******************ProcessRecFilePointer is testing*******************");

            #region Input Parameter
            // 2 skips GetNodePath and this method and reaches the test method that called this
            // helper.
            string ls_NodePath = GetNodePath(testContext, 2);
            // These fixed values are passed unchanged to every ProcessRec call in this class.
            string ls_DestNode = "0000000100";
            string ls_SendTime = "00000000000020000";

            string ls_InputFile = Path.Combine(ls_NodePath, tsInputFile);

            // The input is passed as "F|" plus its full path, the same prefix that this method
            // reads back in out records as a file reference.
            string fileString = "F|" + ls_InputFile;

            Delegate abortChecker = new myDelegate(CInterfaceUnitTestHelper.Dummy);
            #endregion

            #region Output Parameter
            // Fixed names in the node folder, so each run overwrites the results of the previous
            // one.
            string ls_OutputFile = Path.Combine(ls_NodePath, msResultRecordFileName);
            string ls_OutputMsgFile = Path.Combine(ls_NodePath, msResultMsgFileName);
            string[] lsRecord_arr = { }, lsErrMsg_arr = { };
            #endregion

            #region Process Out Records and log messages
            // Both arrays come back through out parameters; the checks below accept each of them
            // being null or empty.
            testInterface.ProcessRec(ls_NodePath, fileString, ls_DestNode, ls_SendTime, out lsRecord_arr, out lsErrMsg_arr, abortChecker);
            
            using (StreamWriter sw = new StreamWriter(ls_OutputFile, false))
            {
                if (lsRecord_arr != null && lsRecord_arr.Length > 0)
                {
                    foreach (string rec in lsRecord_arr)
                    {
                        // An out record starting with "F|" names a file relative to the node
                        // folder. Its contents are copied as they are, so that file must already
                        // hold the output markers for the split below to find its records. Other
                        // records are wrapped in the output start and end markers so they can be
                        // split back out.
                        if (rec.StartsWith("F|"))
                        {
                            using (StreamReader newSR1 = new StreamReader(Path.Combine(ls_NodePath, rec.Substring(2))))
                            {
                                sw.Write(newSR1.ReadToEnd());
                            }
                        }
                        else
                        {
                            sw.Write(convert(tsOutputSOB, Encoding.UTF8) + rec + convert(tsOutputEOB, Encoding.UTF8));
                        }
                    }
                }
            }

            // This message file is only written for inspection; the check below compares the
            // returned array itself.
            using (StreamWriter sw = new StreamWriter(ls_OutputMsgFile, false))
            {
                if (lsErrMsg_arr != null && lsErrMsg_arr.Length > 0)
                {
                    foreach (string msg in lsErrMsg_arr)
                    {
                        sw.WriteLine(msg);
                    }
                }
            }
            #endregion

            #region result Validation
            string ls_ExpectOutputFile = "";
            ArrayList laExpectOutRecord = new ArrayList();
            // No expected file name means zero out records are expected; a named file that does
            // not exist fails the test.
            if (tsExpectOutputFile != null && tsExpectOutputFile.Trim() != "")
            {
                ls_ExpectOutputFile = Path.Combine(ls_NodePath, tsExpectOutputFile);
                Assert.IsTrue(File.Exists(ls_ExpectOutputFile), string.Format("The ExpectOutputFile:{0} doesn't exist",ls_ExpectOutputFile));
                // Expected and actual outputs go through the same split with the same markers, so
                // only the block text is compared.
                laExpectOutRecord = ProcessDataFile(ls_ExpectOutputFile, convert(tsOutputSOB, Encoding.UTF8), convert(tsOutputEOB, Encoding.UTF8), true);
            }
            // The writer above creates the output file even when nothing came back; an empty file
            // splits into zero records and is checked against the expected count.
            if (File.Exists(ls_OutputFile))
            {
                ArrayList laOutRecord = ProcessDataFile(ls_OutputFile, convert(tsOutputSOB, Encoding.UTF8), convert(tsOutputEOB, Encoding.UTF8), true);
                // The counts are asserted first, which also keeps every index in the pairwise loop
                // valid for both lists.
                Assert.IsTrue(laOutRecord.Count == laExpectOutRecord.Count, string.Format("We expect {0} out records, but we got {1} out records",laExpectOutRecord.Count,laOutRecord.Count));
                for (int i = 0; i < laOutRecord.Count; i++)
                {
                    Assert.IsTrue(CompareStringWithWildCard((string)laOutRecord[i], (string)laExpectOutRecord[i]), string.Format("\r\nFor record {0}, actual record:\r\n{1} \r\nis not equal to expected:\r\n{2}", i + 1, laOutRecord[i], laExpectOutRecord[i]));
                }
            }
            else
            {
                Assert.IsTrue(laExpectOutRecord.Count == 0, string.Format("We expect {0} out records, but we got 0 out records", laExpectOutRecord.Count));
            }
            testContext.WriteLine("The actual output record result in {0} is equal to expected {1}",ls_OutputFile,tsExpectOutputFile);

            string ls_ExpectLogMsgFile = "";
            ArrayList laExpectLogMsg = new ArrayList();
            if (tsExpectLogMsgFile != null && tsExpectLogMsgFile.Trim() != "")
            {
                ls_ExpectLogMsgFile = Path.Combine(ls_NodePath, tsExpectLogMsgFile);
                Assert.IsTrue(File.Exists(ls_ExpectLogMsgFile), string.Format("The ExpectLogMsgFile:{0} doesn't exist", ls_ExpectLogMsgFile));
                // The expected log file has no start marker, so the only-end-marker split applies.
                // Each piece ending with the "13,10" marker is one message, blank pieces are
                // dropped, and a last line without the marker is still kept.
                laExpectLogMsg = ProcessDataFile(ls_ExpectLogMsgFile, convert("", Encoding.UTF8), convert("13,10", Encoding.UTF8), true);
            }
            if (lsErrMsg_arr != null && lsErrMsg_arr.Length > 0)
            {
                // Messages are compared straight from the returned array, matched by index against
                // the lines of the expected file.
                Assert.IsTrue(lsErrMsg_arr.Length == laExpectLogMsg.Count, string.Format("We expect {0} log messages, but we got {1} log messages", laExpectLogMsg.Count, lsErrMsg_arr.Length));
                for (int i = 0; i < lsErrMsg_arr.Length; i++)
                {
                    Assert.IsTrue(CompareStringWithWildCard(lsErrMsg_arr[i], (string)laExpectLogMsg[i]), string.Format("\r\nFor log message {0}, actual log:\r\n{1} \r\nis not equal to expected:\r\n{2}", i + 1, lsErrMsg_arr[i], laExpectLogMsg[i]));
                }
            }
            else
            {
                Assert.IsTrue(laExpectLogMsg.Count == 0, string.Format("We expect {0} log message, but we didn't get any log message", laExpectLogMsg.Count));
            }
            testContext.WriteLine("The actual log messages in {0} is equal to expected {1}", ls_OutputMsgFile, tsExpectLogMsgFile);
            #endregion

            testContext.WriteLine("{0}", "*******************ProcessRecRawRecord tested successfully*******************");

        }

        /// <summary>
        /// Call ProcessRec function of ITranslation interface
        /// </summary>
        public static void ProcessRecRawRecord(TestContext testContext, ITranslation testInterface, string tsInputFile, string tsInputSOB, 
                                                string tsInputEOB, string tsExpectOutputFile)
        {
            testContext.WriteLine("{0}", "*******************ProcessRecRawRecord is testing*******************");

            #region Input Parameter
            // 2 reaches the test method that called this helper, as in ProcessRecFilePointer.
            string ls_NodePath = GetNodePath(testContext, 2);
            string ls_DestNode = "0000000100";
            string ls_SendTime = "00000000000020000";

            string ls_InputFile = Path.Combine(ls_NodePath, tsInputFile);

            Delegate abortChecker = new myDelegate(CInterfaceUnitTestHelper.Dummy);
            #endregion

            #region Output Parameter
            string ls_OutputFile = Path.Combine(ls_NodePath, msResultRecordFileName);
            // These markers define the layout written below and parsed in validation. For each
            // input record, every out record is followed by ls_DataEnd (ls_DataStart is empty), or
            // a single space is written when there are none. Then come ls_LogStart, every log
            // message followed by ls_DataEnd, and ls_LogEnd. The expected file must use the same
            // layout.
            string ls_DataStart = "";
            string ls_DataEnd = "13,10,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,45,13,10";
            string ls_LogStart = "13,10,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,43,13,10";
            string ls_LogEnd = "13,10,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,42,13,10";
            ArrayList laOutRecord = new ArrayList();
            ArrayList laOutLog = new ArrayList();
            #endregion
            
            #region Process Out Records log messages for a single inRecord
            // Input records are split with the caller's input markers; each one becomes one
            // ProcessRec call with "D|" and the record text.
            ArrayList laInputRecord = ProcessDataFile(ls_InputFile, convert(tsInputSOB, Encoding.UTF8), convert(tsInputEOB, Encoding.UTF8), true);
            if (laInputRecord.Count > 0)
            {
                using (StreamWriter sw = new StreamWriter(ls_OutputFile, false))
                {
                    foreach (string inRec in laInputRecord)
                    {
                        string fileString = "D|" + inRec;
                        string[] lsRecord_arr = { }, lsErrMsg_arr = { };
                        testInterface.ProcessRec(ls_NodePath, fileString, ls_DestNode, ls_SendTime, out lsRecord_arr, out lsErrMsg_arr, abortChecker);

                        if (lsRecord_arr != null && lsRecord_arr.Length != 0)
                        {
                            // An empty list is stored for a null or empty result, so laOutRecord
                            // and laOutLog keep one entry per input record and line up by index
                            // with the expected file's blocks.
                            laOutRecord.Add(new ArrayList(lsRecord_arr));
                        }
                        else
                        {
                            laOutRecord.Add(new ArrayList());
                        }

                        if (lsErrMsg_arr != null && lsErrMsg_arr.Length != 0)
                        {
                            laOutLog.Add(new ArrayList(lsErrMsg_arr));
                        }
                        else
                        {
                            laOutLog.Add(new ArrayList());
                        }

                        //Append out records or error messages to ls_OutputFile, they are not real expected file, they are just a container to put all out records or log messages together.
                        if (lsRecord_arr != null && lsRecord_arr.Length > 0)
                        {
                            foreach (string rec in lsRecord_arr)
                            {
                                sw.Write(convert(ls_DataStart, Encoding.UTF8) + rec + convert(ls_DataEnd, Encoding.UTF8));
                            }
                        }
                        else
                        {
                            // The space marks an input record with no out records; validation
                            // treats a records part equal to " " as empty.
                            sw.Write(" ");
                        }
                        sw.Write(convert(ls_LogStart, Encoding.UTF8));
                        if (lsErrMsg_arr != null && lsErrMsg_arr.Length > 0)
                        {
                            foreach (string msg in lsErrMsg_arr)
                            {
                                sw.Write(convert(ls_DataStart, Encoding.UTF8) + msg + convert(ls_DataEnd, Encoding.UTF8));
                            }
                        }
                        sw.Write(convert(ls_LogEnd, Encoding.UTF8));
                    }
                }
            }
            #endregion

            #region result Validation
            string ls_ExpectOutputFile = "";
            ArrayList laExpectOutFile = new ArrayList();
            if (tsExpectOutputFile != null && tsExpectOutputFile.Trim()!= "")
            {
                ls_ExpectOutputFile = Path.Combine(ls_NodePath, tsExpectOutputFile);
                Assert.IsTrue(File.Exists(ls_ExpectOutputFile), string.Format("The ExpectOutputFile:{0} doesn't exist", ls_ExpectOutputFile));

                // The expected file is first cut into one block per input record at each
                // ls_LogEnd; the empty start marker selects the only-end-marker split.
                laExpectOutFile = ProcessDataFile(ls_ExpectOutputFile, convert("", Encoding.UTF8), convert(ls_LogEnd, Encoding.UTF8), true);
                // One expected block is required per input record, so this count check pairs the
                // blocks with laOutRecord and laOutLog by index.
                Assert.IsTrue(laExpectOutFile.Count == laOutRecord.Count, string.Format("We expect {0} out records, but we got {1} out records",laExpectOutFile.Count, laOutRecord.Count));
                for (int i = 0; i < laExpectOutFile.Count; i++)
                {
                    // Each block is split at ls_LogStart. Part 0 is the records section and part
                    // 1, flushed at end of input, is the logs section. An empty logs section is
                    // dropped, leaving one part. An empty records section is dropped too, and the
                    // logs section then becomes part 0, so record-less inputs need the space in
                    // the expected file.
                    ArrayList laExpectParts = parseInputData((string)laExpectOutFile[i], convert(ls_DataStart, Encoding.UTF8), convert(ls_LogStart, Encoding.UTF8), true);
                    ArrayList laExpectRecords = new ArrayList();
                    ArrayList laExpectLogs = new ArrayList();

                    if (laExpectParts != null)
                    {
                        if (laExpectParts.Count > 0 && (string)laExpectParts[0] != " ")
                        {
                            // Records are recovered by splitting the section at each ls_DataEnd;
                            // with trimming on, the marker is removed, leaving the bare text that
                            // is compared with what ProcessRec returned.
                            laExpectRecords = parseInputData((string)laExpectParts[0], convert(ls_DataStart, Encoding.UTF8), convert(ls_DataEnd, Encoding.UTF8), true);
                        }
                        if (laExpectParts.Count > 1)
                        {
                            laExpectLogs = parseInputData((string)laExpectParts[1], convert(ls_DataStart, Encoding.UTF8), convert(ls_DataEnd, Encoding.UTF8), true);
                        }
                    }
                    // Counts per input record are asserted before each element loop, so every
                    // index in the loops is valid in both lists.
                    Assert.IsTrue(laExpectRecords.Count == ((ArrayList)laOutRecord[i]).Count, string.Format("For record {0} We expect {1} out records, but we got {2} out records", i + 1, laExpectRecords.Count, ((ArrayList)laOutRecord[i]).Count));
                    for (int j = 0; j < laExpectRecords.Count; j++)
                    {
                        Assert.IsTrue(CompareStringWithWildCard((string)((ArrayList)laOutRecord[i])[j], (string)laExpectRecords[j]), string.Format("\r\nFor record {0}-{1}, actual record:\r\n{2} \r\nis not equal to expected:\r\n{3}", i + 1, j + 1, ((ArrayList)laOutRecord[i])[j], (string)laExpectRecords[j]));
                    }
                    Assert.IsTrue(laExpectLogs.Count == ((ArrayList)laOutLog[i]).Count, string.Format("For record {0} We expect {1} out logs, but we got {2} out logs", i + 1, laExpectLogs.Count, ((ArrayList)laOutLog[i]).Count));
                    for (int j = 0; j < laExpectLogs.Count; j++)
                    {
                        Assert.IsTrue(CompareStringWithWildCard((string)((ArrayList)laOutLog[i])[j], (string)laExpectLogs[j]), string.Format("\r\nFor log {0}-{1}, actual log:\r\n{2} \r\nis not equal to expected:\r\n{3}", i + 1, j + 1, ((ArrayList)laOutLog[i])[j], (string)laExpectLogs[j]));
                    }
                }
            }
            testContext.WriteLine("The actual result in {0} is equal to expected {1}", ls_OutputFile, tsExpectOutputFile);
            #endregion

            testContext.WriteLine("{0}", "*******************ProcessRecRawRecord tested successfully*******************");
        }

        /// <summary>
        /// Call ProcessRec function of ITranslation interface
        /// </summary>
        public static void ProcessRecBatch(TestContext testContext, ITranslation testInterface, string tsInputFile, string tsInputSOB, string tsInputEOB, 
                                                string tsExpectOutputFile, string tsOutputSOB, string tsOutputEOB, string tsExpectLogMsgFile, bool tbSendBPipe)
        {
            testContext.WriteLine("{0}", "*******************ProcessRecBatch is testing*******************");
            
            #region Input Parameter
            string ls_NodePath = GetNodePath(testContext, 2);
            string ls_DestNode = "0000000100";
            string ls_SendTime = "00000000000020000";

            string ls_InputFile = Path.Combine(ls_NodePath, tsInputFile);

            // Each ProcessRec call overwrites both arrays through its out parameters.
            string[] lsRecord_arr = null, lsErrMsg_arr = null;

            Delegate abortChecker = new myDelegate(CInterfaceUnitTestHelper.Dummy);
            #endregion

            #region Output Parameter
            string ls_OutputFile = Path.Combine(ls_NodePath, msResultRecordFileName);
            string ls_OutputMsgFile = Path.Combine(ls_NodePath, msResultMsgFileName);
            #endregion

            #region Process Out Records log messages for a single inRecord
            // Input records are split with the caller's input markers; each one becomes a separate
            // ProcessRec call with "D|" and the record text.
            ArrayList laInputRecord = ProcessDataFile(ls_InputFile, convert(tsInputSOB, Encoding.UTF8), convert(tsInputEOB, Encoding.UTF8), true);
            if (laInputRecord.Count > 0)
            {
                // Both writers stay open across all calls, so out records and messages accumulate
                // in call order, one file each.
                using (StreamWriter swOutputFile = new StreamWriter(ls_OutputFile, false))
                {
                    using (StreamWriter swMsgFile = new StreamWriter(ls_OutputMsgFile, false))
                    {
                        // Lines end with carriage return plus line feed on every platform, as split below.
                        swMsgFile.NewLine = "\r\n";
                        foreach (string inRec in laInputRecord)
                        {
                            string fileString = "D|" + inRec;
                            testInterface.ProcessRec(ls_NodePath, fileString, ls_DestNode, ls_SendTime, out lsRecord_arr, out lsErrMsg_arr, abortChecker);
                            if (lsRecord_arr != null && lsRecord_arr.Length > 0)
                            {
                                foreach (string rec in lsRecord_arr)
                                {
                                    // As in ProcessRecFilePointer, an "F|" record names a file in
                                    // the node folder whose contents are copied as they are; other
                                    // records are wrapped in the output markers.
                                    if (rec.StartsWith("F|"))
                                    {
                                        using (StreamReader newSR1 = new StreamReader(Path.Combine(ls_NodePath, rec.Substring(2))))
                                        {
                                            swOutputFile.Write(newSR1.ReadToEnd());
                                        }
                                    }
                                    else
                                    {
                                        swOutputFile.Write(convert(tsOutputSOB, Encoding.UTF8) + rec + convert(tsOutputEOB, Encoding.UTF8));
                                    }
                                }
                            }

                            if (lsErrMsg_arr != null && lsErrMsg_arr.Length > 0)
                            {
                                foreach (string msg in lsErrMsg_arr)
                                {
                                    swMsgFile.WriteLine(msg);
                                }
                            }
                        }
                        // After all records, when tbSendBPipe is true, one more call passes "B|"
                        // followed by the send-time value; its results are appended to the same
                        // files as those of the record calls.
                        if (tbSendBPipe)
                        {
                            testInterface.ProcessRec(ls_NodePath, "B|" + ls_SendTime, ls_DestNode, ls_SendTime, out lsRecord_arr, out lsErrMsg_arr, abortChecker);
                            if (lsRecord_arr != null && lsRecord_arr.Length > 0)
                            {
                                foreach (string rec in lsRecord_arr)
                                {
                                    if (rec.StartsWith("F|"))
                                    {
                                        using (StreamReader newSR1 = new StreamReader(Path.Combine(ls_NodePath, rec.Substring(2))))
                                        {
                                            swOutputFile.Write(newSR1.ReadToEnd());
                                        }
                                    }
                                    else
                                    {
                                        swOutputFile.Write(convert(tsOutputSOB, Encoding.UTF8) + rec + convert(tsOutputEOB, Encoding.UTF8));
                                    }
                                }
                            }

                            if (lsErrMsg_arr != null && lsErrMsg_arr.Length > 0)
                            {
                                foreach (string msg in lsErrMsg_arr)
                                {
                                    swMsgFile.WriteLine(msg);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region result Validation
            string ls_ExpectOutputFile = "";
            ArrayList laExpectOutRecord = new ArrayList();
            if (tsExpectOutputFile != null && tsExpectOutputFile.Trim() != "")
            {
                ls_ExpectOutputFile = Path.Combine(ls_NodePath, tsExpectOutputFile);
                Assert.IsTrue(File.Exists(ls_ExpectOutputFile), string.Format("The ExpectOutputFile:{0} doesn't exist", ls_ExpectOutputFile));
                // Expected and actual outputs are split with the same output markers, so only
                // block text is compared, in call order.
                laExpectOutRecord = ProcessDataFile(ls_ExpectOutputFile, convert(tsOutputSOB, Encoding.UTF8), convert(tsOutputEOB, Encoding.UTF8), true);
            }
            // The output file is created only when the input split gave at least one record;
            // without it, zero out records are expected.
            if (File.Exists(ls_OutputFile))
            {
                ArrayList laOutRecord = ProcessDataFile(ls_OutputFile, convert(tsOutputSOB, Encoding.UTF8), convert(tsOutputEOB, Encoding.UTF8), true);
                Assert.IsTrue(laOutRecord.Count == laExpectOutRecord.Count, string.Format("We expect {0} out records, but we got {1} out records", laExpectOutRecord.Count, laOutRecord.Count));
                for(int i=0; i< laOutRecord.Count; i++)
                {
                    Assert.IsTrue(CompareStringWithWildCard((string)laOutRecord[i], (string)laExpectOutRecord[i]), string.Format("\r\nFor record {0}, actual record:\r\n{1} \r\nis not equal to expected:\r\n{2}", i + 1, laOutRecord[i], laExpectOutRecord[i]));
                }
            }
            else
            {
                Assert.IsTrue(laExpectOutRecord.Count == 0, string.Format("We expect {0} out records, but we got 0 out records", laExpectOutRecord.Count));
            }
            testContext.WriteLine("The actual output record result in {0} is equal to expected {1}", ls_OutputFile, tsExpectOutputFile);

            string ls_ExpectLogMsgFile = "";
            ArrayList laExpectLogMsg = new ArrayList();
            if (tsExpectLogMsgFile != null && tsExpectLogMsgFile.Trim() != "")
            {
                ls_ExpectLogMsgFile = Path.Combine(ls_NodePath, tsExpectLogMsgFile);
                Assert.IsTrue(File.Exists(ls_ExpectLogMsgFile), string.Format("The ExpectLogMsgFile:{0} doesn't exist", ls_ExpectLogMsgFile));

                // The expected messages are split like the actual message file below: no start
                // marker and the "13,10" end marker, one message per line.
                laExpectLogMsg = ProcessDataFile(ls_ExpectLogMsgFile, convert("", Encoding.UTF8), convert("13,10", Encoding.UTF8), true);
            }
            if (File.Exists(ls_OutputMsgFile))
            {
                // Unlike ProcessRecFilePointer, the actual messages are read back from the message
                // file and split the same way as the expected file, so a message that itself
                // contains the end marker counts as several.
                ArrayList laLogMsg = ProcessDataFile(ls_OutputMsgFile, convert("", Encoding.UTF8), convert("13,10", Encoding.UTF8), true);
                Assert.IsTrue(laLogMsg.Count == laExpectLogMsg.Count, string.Format("We expect {0} log messages, but we got {1} log messages", laExpectLogMsg.Count, laLogMsg.Count));
                for (int i = 0; i < laLogMsg.Count; i++)
                {
                    Assert.IsTrue(CompareStringWithWildCard((string)laLogMsg[i], (string)laExpectLogMsg[i]), string.Format("\r\nFor log message {0}, actual log:\r\n{1} \r\nis not equal to expected:\r\n{2}", i + 1, laLogMsg[i], laExpectLogMsg[i]));
                }
            }
            else
            {
                Assert.IsTrue(laExpectLogMsg.Count == 0, string.Format("We expect {0} log message, but we didn't get any log message", laExpectLogMsg.Count));
            }
            testContext.WriteLine("The actual log messages in {0} is equal to expected {1}", ls_OutputMsgFile, tsExpectLogMsgFile);
            #endregion

            testContext.WriteLine("{0}", "*******************ProcessRecBatch tested successfully*******************");
        }
		#endregion
		#region member variables
        /// <summary>
        /// Holds the unfinished last block between parseInputData calls. Only calls with eof_eom
        /// false set it, so after a call with eof_eom true it is empty. Being static, it is shared
        /// by every caller in the process.
        /// </summary>
        private static string msTemp = "";
        /// <summary>
        /// Set to "Y" and not changed anywhere in this class, so parsed blocks come back without
        /// their markers.
        /// </summary>
        private static string msTrimBlockChar = "Y";
        /// <summary>
        /// In expected text this character accepts any single actual character during comparison.
        /// </summary>
        private static char mcWildChar = '#';
        /// <summary>
        /// Written in the node folder by the ProcessRec* helpers; ProcessRecRawRecord uses only the
        /// record file, for its combined layout.
        /// </summary>
        private static string msResultRecordFileName = "OutRecords.txt";
        private static string msResultMsgFileName = "LogMsg.txt";

        /// <summary>
        /// Chosen in parseInputData from which of the start and end markers are non-empty.
        /// </summary>
        private enum BlockingCase { no_sob_eob = 0, both_sob_eob, only_eob, only_sob };

		/// <summary>
		/// Parameterless bool signature used to wrap Dummy for the last ProcessRec argument.
		/// </summary>
		private delegate bool myDelegate();
		#endregion
	}
}
