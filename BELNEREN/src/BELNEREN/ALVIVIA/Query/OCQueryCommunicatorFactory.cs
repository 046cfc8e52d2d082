/*
 * Builds the query communicator chosen by the QueryCommunicatorType key of the given ini section,
 * handing the same ini accessor, section name and watchdog delegate to whichever of the three
 * communicator types matches.
 */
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
            IOCQueryCommunicator loCommunicator = null;
            // The switch below compares this value exactly and case-sensitively, and a null value
            // falls to the default branch.
            string lsCommunicatorName = toIniFile.GetKeyValue(tsQuerySectionName, "QueryCommunicatorType");

            switch (lsCommunicatorName)
            {
                case "OCQueryTokenMSMQCommunicator":
                    loCommunicator = new OCQueryTokenMSMQCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                case "OCQueryTokenFileCommunicator":
                    loCommunicator = new OCQueryTokenFileCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                case "OCQueryTestCommunicator":
                    loCommunicator = new OCQueryTestCommunicator(toIniFile, tsQuerySectionName, tdKickWatchDogtimerDelegate);
                    break;

                default:
                    // Unknown names throw instead of returning null, so a caller never gets a null
                    // communicator from this method.
                    throw new Exception(string.Format("The communicator name, {0}, in the ini file, {1}, in section {2} is not valid.", lsCommunicatorName, toIniFile.FilePath, tsQuerySectionName));
            }

            return loCommunicator;
        }
        #endregion
    }
}
