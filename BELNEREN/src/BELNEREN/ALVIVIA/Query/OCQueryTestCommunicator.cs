using System;
using System.Linq;
using System.Text;
using System.IO;

namespace BELNEREN.ALVIVIA.Query
{
    /// <summary>
    /// A test stand-in for the OCQuery communication that reads the query results
    /// line by line from a receive file located beside the initiation file.
    /// </summary>
    class OCQueryTestCommunicator: IOCQueryCommunicator, IDisposable
    {
        #region Initiation File And Section

        CINIAccessor moIniFile;
        string msQuerySectionName;
        /// <summary>
        /// Directory of the ini file, meaning everything before the last backslash or separator of
        /// this platform: "C:\node\app.ini" gives "C:\node". A path with neither makes Substring throw.
        /// </summary>
        string msNodePath { get { return moIniFile.FilePath.Substring(0, moIniFile.FilePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar })); } }

        #endregion

        /// <summary>
        /// Only a file name. Each request joins it to the ini file's directory with a backslash.
        /// </summary>
        string msRcvQFileName;
        /// <summary>
        /// The receive file is always decoded as code page 1252.
        /// </summary>
        private readonly Encoding moRcvQEncoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// Invoked with no arguments on every wait, transmit and retrieve, so one result line read
        /// means one watchdog kick.
        /// </summary>
        Delegate mdKickWatchDogtimerDelegate;

        /// <summary>
        /// Replaced on each TransmitQueryRequest and closed only by Cleanup.
        /// </summary>
        StreamReader moQueueFileStream;


        #region Constructors

        /// <summary>
        ///  
        ///  Initializes communication between the given interface and OCQuery
        /// 
        ///  Inputs:
        /// 
        ///  Outputs: 
        /// 
        ///  Return: none
        /// 
        ///  Algorithm: Uses the passed section name and ini file to initialize its basic members from the ini file.
        /// </summary>
        public OCQueryTestCommunicator(CINIAccessor toIniFile, string tsQuerySectionName, Delegate tdKickWatchDogtimerDelegate)
        {
            this.moIniFile = toIniFile;
            this.msQuerySectionName = tsQuerySectionName;
            mdKickWatchDogtimerDelegate = tdKickWatchDogtimerDelegate;
            // The receive file name is read once here. The directory comes from the ini file path
            // each time a request opens the file.
            msRcvQFileName = moIniFile.GetKeyValue(tsQuerySectionName, "RcvFileName");
        }// end OCQueryTestCommunicator()

        /// <summary>
        /// Releases nothing. The reader is closed only by Cleanup.
        /// </summary>
        public void Dispose()
        {
                        
        }

        #endregion

        #region IOCQueryCommunicator Members

        /// <summary>
        ///  
        ///  Kicks the watchdog timer; there are no outstanding requests to wait for.
        /// 
        ///  Inputs:
        /// 
        ///  Outputs: 
        /// 
        ///  Return: none
        /// </summary>
        public void WaitForOutstandingQueryRequests()
        {
            // DynamicInvoke passes no arguments, so the watchdog delegate must take no parameters.
            mdKickWatchDogtimerDelegate.DynamicInvoke();
        }// end WaitForOutstandingQueryRequests()

        /// <summary>
        /// 
        /// Kicks the watchdog timer and opens the receive file that supplies the query results.
        /// 
        /// Inputs:
        ///  CRecord toRequestData - the query request
        /// 
        /// Outputs: 
        /// 
        /// Return: none
        /// </summary>
        public void TransmitQueryRequest(CRecord toRequestData)
        {
            mdKickWatchDogtimerDelegate.DynamicInvoke();
            // Each request opens a new reader on the receive file, so its lines are read again
            // from the first line.
            moQueueFileStream = new StreamReader(msNodePath + "\\" + this.msRcvQFileName, this.moRcvQEncoding);
        }// end TransmitQueryRequest()

        /// <summary>
        ///  
        ///  Retrieves the next query result from the receive file. 
        /// 
        ///  Inputs:
        /// 
        ///  Outputs: 
        /// 
        ///  Return: a record holding the next line of the receive file
        /// </summary> 
        public CRecord RetrieveQueryResultRecord(DateTime toQueryStartTime, string tsRequestId)
        {
            // The arguments are ignored. Results come back in file order, whatever start time or
            // request id is passed.
            mdKickWatchDogtimerDelegate.DynamicInvoke();

            // The record's data is the next raw line of the file. At end of file ReadLine returns
            // null, and that null becomes the data.
            return new CRecord("0", "0", eDataProcessorType.CTokenProcessor, string.Empty, moQueueFileStream.ReadLine());


        }// end RetrieveQueryResultRecord()

        /// <summary>
        /// Closes only the reader opened by the latest TransmitQueryRequest.
        /// </summary>
        public void Cleanup()
        {
            // Requires an earlier TransmitQueryRequest; until then the reader is null.
            this.moQueueFileStream.Close();
        }

        #endregion

    }
}
