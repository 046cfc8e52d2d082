/*
 * Implements a query channel that exchanges text records with another party through two shared
 * files: requests are appended to a send file and results are read line by line from a receive
 * file. The constructor reads paths, credentials and an access method per direction from one INI
 * section; the "C" method maps the share with net.exe up front, while the "I" method wraps each
 * public call in a LorreNix.ImpersonateUser scope. The calls form a cycle:
 * WaitForOutstandingQueryRequests clears leftover results and waits for the send file to be
 * consumed, TransmitQueryRequest appends the request, and RetrieveQueryResultRecord polls until a
 * line with the matching RequestId appears. The open reader and the renamed receive file are
 * shared state between these calls until Cleanup or Dispose closes and deletes them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using System.Threading;

namespace BELNEREN.ALVIVIA.Query
{
    class OCQueryTokenFileCommunicator : IOCQueryCommunicator, IDisposable
    {
        /// <summary>
        /// Delay between polls in every wait loop; each pass also invokes the watchdog delegate.
        /// </summary>
        private const int mnFilePollTimeInMs = 200;

        private readonly System.Text.Encoding moRcvQEncoding = System.Text.Encoding.GetEncoding("Windows-1252");      // needed since this is an ASCII info

        private readonly System.Text.Encoding moSndQEncoding = System.Text.Encoding.GetEncoding("Windows-1252");      // needed since this is an ASCII info

        /// <summary>
        /// Used both as the retry limit for closing or deleting the receive file (about 11
        /// one-second retries) and as the seconds net.exe may run before it is treated as hung.
        /// </summary>
        private const int mnRECEIVE_TIMEOUT_SECONDS = 10;

        private CINIAccessor moIniFile;
        private string msQuerySectionName;
        /// <summary>
        /// Invoked with an empty argument array, so the delegate must take no parameters; it is
        /// called once per poll so long waits keep it alive.
        /// </summary>
        private Delegate mdKickWatchDogtimerDelegate;

        /// <summary>
        /// Parsed from the "N", "I" and "C" values of the Rcv/SndNetAccessMethod keys; any other
        /// value makes the constructor throw.
        /// </summary>
        enum eFileAccessMethod
        {
            Normal = 0,
            NetUse,
            Impersonate

        }

        private eFileAccessMethod meRcvQAccessMethod;
        private string msRcvQFileName;
        private string msRcvQPath;
        private string msRcvQFilePath;
        private string msRcvQUserName;
        private string msRcvQPassword;
        private string msRcvQDomain;

        private eFileAccessMethod meSndQAccessMethod;
        private string msSndQFileName;
        private string msSndQPath;
        private string msSndQFilePath;
        private string msSndQUserName;
        private string msSndQPassword;
        private string msSndQDomain;

        // We will initialize this to null
        StreamReader moQueueFileStream;

        /// <summary>
        /// Receive file renamed in place, e.g. "in.txt" becomes "in.txt.$$$", so results are read
        /// from a file that new deliveries do not touch.
        /// </summary>
        private string msRcvQTempFilePath;
        private const string msTempFileExt = "$$$";

        private static readonly String NetUseCommand = "USE {0} {1} /USER:{2}\\{3}";

        private readonly static string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Receive settings are read and validated before send settings, so a bad receive access
        /// method throws before any send key is read; with "C" the net use mapping runs here and
        /// can throw ApplicationException.
        /// </summary>
        public OCQueryTokenFileCommunicator(CINIAccessor toIniFile, String tsQuerySectionName, Delegate tdKickWatchDogtimerDelegate)
        {
            moIniFile = toIniFile;
            msQuerySectionName = tsQuerySectionName;
            mdKickWatchDogtimerDelegate = tdKickWatchDogtimerDelegate;

            // Receiving Queue initializations
            msRcvQFileName = moIniFile.GetKeyValue(tsQuerySectionName, "RcvFileName");
            msRcvQPath = moIniFile.GetKeyValue(tsQuerySectionName, "RcvPath");
            // Path and file name are joined with a backslash, so RcvPath is expected without a
            // trailing one.
            msRcvQFilePath = msRcvQPath + @"\" + msRcvQFileName;
            msRcvQUserName = moIniFile.GetKeyValue(tsQuerySectionName, "RcvUserName");
            msRcvQPassword = moIniFile.GetKeyValue(tsQuerySectionName, "RcvPassword");
            msRcvQDomain = moIniFile.GetKeyValue(tsQuerySectionName, "RcvDomain");

            string lsAccessMethod;
            lsAccessMethod = moIniFile.GetKeyValue(tsQuerySectionName, "RcvNetAccessMethod");
            switch (lsAccessMethod)
            {
                case "N":
                    meRcvQAccessMethod = eFileAccessMethod.Normal;
                    break;
                case "I":
                    meRcvQAccessMethod = eFileAccessMethod.Impersonate;
                    break;
                case "C":
                    meRcvQAccessMethod = eFileAccessMethod.NetUse;
                    // The stored password is decrypted only for the net.exe call and never kept in
                    // clear text.
                    NetUse(msRcvQUserName, Decrypt(msRcvQPassword), msRcvQDomain, msRcvQPath);
                    break;
                default:
                    throw new Exception(String.Format("The file {0} has a bad value in section {1} for key {2}", toIniFile.FilePath, tsQuerySectionName, lsAccessMethod));
            }

            // Send (to be sent) Queue initializations
            msSndQFileName = moIniFile.GetKeyValue(tsQuerySectionName, "SndFileName");
            msSndQPath = moIniFile.GetKeyValue(tsQuerySectionName, "SndPath");
            msSndQFilePath = msSndQPath + @"\" + msSndQFileName;
            msSndQUserName = moIniFile.GetKeyValue(tsQuerySectionName, "SndUserName");
            msSndQPassword = moIniFile.GetKeyValue(tsQuerySectionName, "SndPassword");
            msSndQDomain = moIniFile.GetKeyValue(tsQuerySectionName, "SndDomain");

            lsAccessMethod = moIniFile.GetKeyValue(tsQuerySectionName, "SndNetAccessMethod");
            switch (lsAccessMethod)
            {
                case "N":
                    meSndQAccessMethod = eFileAccessMethod.Normal;
                    break;
                case "I":
                    meSndQAccessMethod = eFileAccessMethod.Impersonate;
                    break;
                case "C":
                    meSndQAccessMethod = eFileAccessMethod.NetUse;
                    NetUse(msSndQUserName, Decrypt(msSndQPassword), msSndQDomain, msSndQPath);
                    break;
                default:
                    throw new Exception(String.Format("The file {0} has a bad value in section {1} for key {2}", toIniFile.FilePath, tsQuerySectionName, lsAccessMethod));
            }

            // Initial initializations
            msRcvQTempFilePath = msRcvQFilePath + @"." + msTempFileExt;
        }

        #region IDispose Members

        public void Dispose()
        {
            Cleanup();
        }

        #endregion

        #region IOCQueryCommunicator Members

        /// <summary>
        /// Impersonation, when configured, covers both the deletion of leftover results and the
        /// polling of the send files.
        /// </summary>
        public void WaitForOutstandingQueryRequests()
        {
            if (meRcvQAccessMethod == eFileAccessMethod.Impersonate)
            {
                using (new LorreNix.ImpersonateUser(msRcvQUserName, Decrypt(msRcvQPassword), msRcvQDomain))
                {
                    baseWaitForOutstandingQueryRequests();
                }
            }
            else
            {
                baseWaitForOutstandingQueryRequests();
            }
        }

        private void baseWaitForOutstandingQueryRequests()
        {
            // Closes any open reader and deletes the renamed receive file, so results left from an
            // earlier query are discarded before a new one starts.
            closeQueueStreamDeleteQueueFile();

            // If there are prior requests in the send queue, we wait until thay are done or the query times out
            DateTime loWaitStartTime = DateTime.Now;
            String lsSndQTempFilePath = "";

            // The send-side temp name replaces the extension rather than appending to it:
            // "out.txt" gives "out.$$$" and "out" gives "out.$$$".
            if (msSndQFilePath.LastIndexOf(".") == -1)
            {
                lsSndQTempFilePath = msSndQFilePath + @"." + msTempFileExt;
            }
            else
            {
                lsSndQTempFilePath = msSndQFilePath.Substring(0, msSndQFilePath.LastIndexOf(".") + 1) + msTempFileExt;
            }

            do
            {
                mdKickWatchDogtimerDelegate.DynamicInvoke(new Object[] { });
                // Either file still existing means a prior request has not been consumed yet; only
                // when both are gone does the loop end.
                if (File.Exists(msSndQFilePath) || File.Exists(lsSndQTempFilePath))
                {
                    // The limit is read from the INI on every poll and parsed with Int32.Parse, so
                    // a missing or non-numeric value throws here.
                    if (DateTime.Now > loWaitStartTime + new TimeSpan(0, 0, Int32.Parse(moIniFile.GetKeyValue(msQuerySectionName, "TimeToWaitForPriorQueriesToCompleteInSeconds"))))
                    {
                        throw new Exception(String.Format("The query for the ini section {0} timed out.", msQuerySectionName));
                    }
                    Thread.Sleep(mnFilePollTimeInMs);
                }
                else
                {
                    break;
                }
            } while (true);
        }

        public void TransmitQueryRequest(CRecord toRequestData)
        {
            // Transmit our request for update
            if (meSndQAccessMethod == eFileAccessMethod.Impersonate)
            {
                using (new LorreNix.ImpersonateUser(msSndQUserName, Decrypt(msSndQPassword), msSndQDomain))
                {
                    baseTransmitQueryRequest(toRequestData);
                }
            }
            else
            {
                baseTransmitQueryRequest(toRequestData);
            }
        }

        /// <summary>
        /// Appends rather than overwrites, so several requests written before the other side
        /// consumes the file accumulate in it.
        /// </summary>
        private void baseTransmitQueryRequest(CRecord toRequestData)
        {
            mdKickWatchDogtimerDelegate.DynamicInvoke(new Object[] { });

            // we want to append, but we want the data in Windows-1252, not UFT8 or whatever else StreamWriter defaults to
            using (StreamWriter sw = new StreamWriter(msSndQFilePath, true, moSndQEncoding))
            {
                // Write, not WriteLine: any record separator must come from the record's own
                // ToString output.
                sw.Write(toRequestData.ToString());
                sw.Flush();
            }

            // For compatibility reasons with a polling solution and to give the other side time to discover the data, we wait
            DateTime loSendTime = DateTime.Now;
            do
            {
                mdKickWatchDogtimerDelegate.DynamicInvoke(new Object[] { });
                // Always waits the full configured delay after writing, even if results are
                // already available; with a value of 3 this blocks about 3 seconds in 200 ms
                // steps.
                if (DateTime.Now > loSendTime + new TimeSpan(0, 0, Int32.Parse(moIniFile.GetKeyValue(msQuerySectionName, "TimeToWaitBeforeReadOfFirstResultInSeconds"))))
                {
                    break;
                }
                Thread.Sleep(mnFilePollTimeInMs);
            } while (true);
        }

        /// <summary>
        /// The caller passes the query's start time so the timeout covers the whole query, not just
        /// this call.
        /// </summary>
        public CRecord RetrieveQueryResultRecord(DateTime toQueryStartTime, string tsRequestId)
        {
            CRecord loResultRecord;
            if (meRcvQAccessMethod == eFileAccessMethod.Impersonate)
            {
                using (new LorreNix.ImpersonateUser(msRcvQUserName, Decrypt(msRcvQPassword), msRcvQDomain))
                {
                    loResultRecord = baseRetrieveQueryResultRecord(toQueryStartTime, tsRequestId);
                }
            }
            else
            {
                loResultRecord = baseRetrieveQueryResultRecord(toQueryStartTime, tsRequestId);
            }
            return loResultRecord;
        }

        private CRecord baseRetrieveQueryResultRecord(DateTime toQueryStartTime, string tsRequestId)
        {
            String lsLine;
            CRecord loResultRecord;

            // We will loop until we retireve a match or the call times out
            do
            {
                mdKickWatchDogtimerDelegate.DynamicInvoke(new Object[] { });
                lsLine = String.Empty;

                // Only renames when no reader is open, so a file being read is never replaced
                // mid-read; a failed rename (for example while the file is still being written) is
                // ignored and retried on the next poll.
                if (moQueueFileStream == null && File.Exists(msRcvQFilePath))
                {
                    try { fileMove(); }
                    catch (Exception) { }
                }

                // The reader stays in the field across polls and across calls, so a partly read
                // file resumes where it stopped.
                if (File.Exists(msRcvQTempFilePath) && moQueueFileStream == null)
                {
                    // we want the data in Windows-1252, not UFT8 or whatever else StreamReader defaults to
                    moQueueFileStream = new StreamReader(msRcvQTempFilePath, moRcvQEncoding);
                }

                if (moQueueFileStream != null)
                {
                    // Peek returning -1 means the renamed file is exhausted; closing and deleting
                    // it lets the next poll rename a newly delivered receive file.
                    if (moQueueFileStream.Peek() == -1)
                    {
                        closeQueueStreamDeleteQueueFile();
                        lsLine = String.Empty;
                    }
                    else
                    {
                        lsLine = moQueueFileStream.ReadLine();
                        try
                        {
                            // Lines that CRecord cannot parse are dropped and the next line is
                            // read.
                            loResultRecord = new CRecord("0", "0", eDataProcessorType.CTokenProcessor, String.Empty, lsLine);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        // A parsed line whose RequestId differs is consumed and lost, not put back
                        // for another caller.
                        if (loResultRecord.DataProcessor.Get("RequestId").Trim() == tsRequestId)
                        {
                            break;
                        }
                        // continue jumps to the always-true loop condition, so while unread lines
                        // remain the timeout check and sleep are skipped.
                        continue;
                    }
                }

                // This TimeSpan overload takes days, hours, minutes and seconds, so the INI value
                // is in seconds; e.g. 30 means the query fails 30 seconds after toQueryStartTime.
                if (DateTime.Now > toQueryStartTime + new TimeSpan(0, 0, 0, Int32.Parse(moIniFile.GetKeyValue(msQuerySectionName, "QueryTimeoutInSeconds"))))
                {
                    throw new Exception(String.Format("The query for the ini section {0} timed out.", msQuerySectionName));
                }
                Thread.Sleep(mnFilePollTimeInMs);
            } while (true);

            return loResultRecord;
        }

        /// <summary>
        /// Runs under the receive credentials when impersonating, since it touches the receive-side
        /// files.
        /// </summary>
        public void Cleanup()
        {
            // Address the impersonations issues here
            if (meRcvQAccessMethod == eFileAccessMethod.Impersonate)
            {
                using (new LorreNix.ImpersonateUser(msRcvQUserName, Decrypt(msRcvQPassword), msRcvQDomain))
                {
                    closeQueueStreamDeleteQueueFile();
                }
            }
            else
            {
                closeQueueStreamDeleteQueueFile();
            }
        }

        private void fileMove()
        {
            // Clears the read-only attribute before renaming; if the file is missing this throws
            // and the caller's catch swallows it.
            new FileInfo(msRcvQFilePath).IsReadOnly = false;

            File.Move(msRcvQFilePath, msRcvQTempFilePath);
        }

        /// <summary>
        /// Closing precedes deleting because the open reader holds the renamed file.
        /// </summary>
        private void closeQueueStreamDeleteQueueFile()
        {
            try
            {
                if (moQueueFileStream != null)
                {
                    moQueueFileStream.Close();
                    moQueueFileStream = null;
                }
            }
            catch (Exception)
            {
                // we wait ten seconds to be able to delete and if not system error exception
                int lnCounter = 0;

                do
                {
                    try
                    {
                        moQueueFileStream.Close();
                        moQueueFileStream = null;
                        break;
                    }
                    catch (Exception exc)
                    {
                        // Counter runs 0 to 11 with one-second sleeps, so the exception is raised
                        // after roughly 11 seconds of retries.
                        if (lnCounter > mnRECEIVE_TIMEOUT_SECONDS)
                        {
                            throw new Exception(String.Format("Failed to close the file stream for {0} use by query section {1}", msRcvQFilePath, msQuerySectionName), exc);
                        }
                    }

                    // Unfortunetly some systems are not implemented as isHanging
                    lnCounter++;
                    Thread.Sleep(1000);
                } while (true);
            }

            try
            {
                // File.Delete does not throw when the file is absent, so this is also reached when
                // no results were ever received.
                File.Delete(msRcvQTempFilePath);
            }
            catch (Exception)
            {
                int lnCounter = 0;
                do
                {
                    try
                    {
                        File.Delete(msRcvQTempFilePath);
                        break;
                    }
                    catch (Exception exc)
                    {
                        // Same retry limit as the close above: roughly 11 seconds before the
                        // failure is reported with the inner exception.
                        if (lnCounter > mnRECEIVE_TIMEOUT_SECONDS)
                        {
                            throw new Exception(String.Format("Failed to delete the file stream for {0} use by query section {1}", msRcvQFilePath, msQuerySectionName), exc);
                        }
                    }

                    // Unfortunetly some systems are not implemented as isHanging
                    lnCounter++;
                    Thread.Sleep(1000);
                } while (true);
            }
        }
        #endregion


        #region Impersonation Statics
        /// <summary>
        /// This method will map the given DirectoryPath to the given User via net Use network drive feature.  If this method
        /// fails it will throw an ApplicationException.
        /// </summary>
        private static void NetUse(string UserName, string Password, string Domain, string DirectoryPath)
        {
            // Since we are trying to map to a directory, trailing '\'s must be removed
            if (DirectoryPath.EndsWith(@"\"))
            {
                // All trailing backslashes are trimmed, e.g. "X\Y\\" becomes "X\Y".
                DirectoryPath = DirectoryPath.TrimEnd(new char[] { '\\' });
            }

            // This just seems to make CMD happy when being given a value
            if (Domain == null || Domain == String.Empty)
            {
                Domain = ".";
            }

            String lsCommand = String.Format(NetUseCommand, "\""+DirectoryPath+"\"", Password, Domain, UserName);

            //Create a process info object so we can run net use directly, without a command shell
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.FileName = "net.exe";
            info.Arguments = lsCommand;
            info.CreateNoWindow = true;
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;

            proc.StartInfo = info;
            proc.Start();

            // Make sure process doesn't hang due to user input
            int liCounter = 0;
            int liAllowableresponseTimeInSeconds = mnRECEIVE_TIMEOUT_SECONDS;
            int liMultiplier = 1;

            // Polls once per second; with the limit of 10 the process may run about 10 seconds
            // before being reported as timed out.
            while (!proc.HasExited && liCounter < liAllowableresponseTimeInSeconds)
            {
                liCounter++;
                System.Threading.Thread.Sleep(liMultiplier * 1000);
            }

            // A timed-out process is left running; only an exception is raised.
            if (!proc.HasExited)
            {
                throw new System.ApplicationException(String.Format("Net use timed out in {0} seconds.", liAllowableresponseTimeInSeconds * liMultiplier));
            }
            else
            {
                // Exit code is read only after HasExited is true, since reading it earlier throws.
                if (proc.ExitCode != 0)
                {
                    throw new System.ApplicationException(String.Format("Net Use failed with exit code of '{0}'.", proc.ExitCode));
                }
            }
        }

        /// <summary>
        /// Returns the empty string if DecryptData leaves the output unchanged.
        /// </summary>
        private static string Decrypt(string cypherText)
        {
            VelriVia.Security.CEncryption decryption = new VelriVia.Security.CEncryption(EncryptionKey);
            string lsClearText = string.Empty;
            decryption.DecryptData(cypherText, ref lsClearText);
            return lsClearText;
        }
        #endregion
    }
}
