using System;

namespace BELNEREN.ALVIVIA.Query
{
    internal class OCQueryCommunicatorFactory
    {
        #region Public Methods
        public static IOCQueryCommunicator CreateCommunicator(CINIAccessor toIniFile,
            string tsQuerySectionName,
            Delegate tdKickWatchDogtimerDelegate)
        {
            IOCQueryCommunicator ioqcCommunicator = null;
            // The value must match one of the case names below exactly, including case.
            string tsCommunicatorName = toIniFile.GetKeyValue(tsQuerySectionName, "QueryCommunicatorType");

            // A null value matches no case and falls through to the default branch.
            switch (tsCommunicatorName)
            {
                case "OCQueryTokenMSMQCommunicator":
                    ioqcCommunicator = new OCQueryTokenMSMQCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                case "OCQueryTokenFileCommunicator":
                    ioqcCommunicator = new OCQueryTokenFileCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                case "OCQueryTestCommunicator":
                    ioqcCommunicator = new OCQueryTestCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                default:
                    // An unknown name throws instead of returning null, and the message includes
                    // the file and section.
                    throw new Exception(string.Format("The communicator name, {0}, in the ini file, {1}, in section {2} is not valid.", tsCommunicatorName, toIniFile.FilePath, tsQuerySectionName));
            }

            return ioqcCommunicator;
        }
        #endregion
    }
}
