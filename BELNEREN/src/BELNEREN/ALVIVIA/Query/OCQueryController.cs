using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Threading;

namespace BELNEREN.ALVIVIA.Query
{
    /// <summary>
    /// Process-wide cache of queries keyed by ini file path and then by query section name, rebuilt
    /// per thread and when the ini configuration goes stale.
    /// </summary>
    public class OCQueryController 
    {
        // Strings that can be used to query specific data from a SQL DBMS
        private static readonly string msQUERY_SECTION_NAME_PREFIX = "OCQuery";

        // A dictionary of queries for each ini file
        //      the fully qualified path name of the ini file
        //          contains a dictionary of queries defined in the ini under key: <query name section>
        private Dictionary<string, Dictionary<string, OCQuery>> moQueryList;

        // Singleton instance
        public static readonly OCQueryController GetInstance = new OCQueryController();

        #region constructors
        // As long as a private constructor is defined the compiler will not instantiate a default constructor
        private OCQueryController() {
            moQueryList = new Dictionary<string, Dictionary<string, OCQuery>>();
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Returns the cached query for this file and section, creating or replacing it as needed;
        /// the whole lookup runs under a lock on the singleton so threads never see a half-updated
        /// dictionary.
        /// </summary>
        private OCQuery CreateOCQuery(string tsNodePathAndFileName, string tsQuerySectionName) {
            OCQueryController loExec;
            OCQuery loOCQuery = null;

            // Make this a synchronized block
            System.Threading.Monitor.Enter(loExec = GetInstance);
            try
            {
                // Only sections named with the OCQuery prefix are accepted; any other name throws
                // before the cache is touched.
                if (!tsQuerySectionName.StartsWith(msQUERY_SECTION_NAME_PREFIX)) { throw new Exception(string.Format("The query section name {0} must start with {1}", tsQuerySectionName, msQUERY_SECTION_NAME_PREFIX)); }
                               
                // Check for a valid ini file that contains query specifications
                if (!moQueryList.ContainsKey(tsNodePathAndFileName))
                {
                    // The ini file name does not exist as a key
                    // This is possible however this ini may have been processed previously 
                    // and there are no query sections in the ini
                    // We can safely assume the current configuration in the ini we are looking
                    // at now is valid and not stale.  Therefore just update the dictionary
                    // with values and return.
                    var loQuerySection = new Dictionary<string, OCQuery>();
                    loQuerySection[tsQuerySectionName] = new OCQuery(tsNodePathAndFileName, tsQuerySectionName);
                    moQueryList[tsNodePathAndFileName] = loQuerySection;
                }
                else if (!moQueryList[tsNodePathAndFileName].ContainsKey(tsQuerySectionName))
                {
                    // The ini file is stored along with querys defined in it but not query in this section
                    moQueryList[tsNodePathAndFileName][tsQuerySectionName] = new OCQuery(tsNodePathAndFileName, tsQuerySectionName);
                }

                // Check if we are on another thread and we don't have a query created for the thread we are currently on
                // Remember each query uses a data reader to return the values in the query, so we can not share
                // The same query across threads
                if (Thread.CurrentThread.GetHashCode() != moQueryList[tsNodePathAndFileName][tsQuerySectionName].ThreadHashCode)
                {
                    // Query is stale, re-create a new query
                    moQueryList[tsNodePathAndFileName][tsQuerySectionName] = new OCQuery(tsNodePathAndFileName, tsQuerySectionName);
                }

                // Checked after the thread check, so a query just rebuilt for this thread is still
                // tested against the current ini contents.
                if (moQueryList[tsNodePathAndFileName][tsQuerySectionName].StaleConfiguration()) { 
                    // Query is stale, re-create a new query
                    moQueryList[tsNodePathAndFileName][tsQuerySectionName] = new OCQuery(tsNodePathAndFileName, tsQuerySectionName);
                }

                // Read while the lock is held so the returned query is the one this call left in
                // the cache.
                loOCQuery = moQueryList[tsNodePathAndFileName][tsQuerySectionName];
            }
            finally
            {
                System.Threading.Monitor.Exit(loExec);
            }

            return loOCQuery;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Only sections with the query prefix receive the delegate; every other section in the ini
        /// is skipped.
        /// </summary>
        public void SetAllUpdateTimestampDelegates(CINIAccessor toIniFile, Delegate tdUpdateTimeStamp) {
            foreach (string lsSection in toIniFile.Sections)
            {
                if (lsSection.StartsWith(msQUERY_SECTION_NAME_PREFIX))
                {
                    OCQuery loOCQuery = CreateOCQuery(toIniFile.FilePath, lsSection);
                    loOCQuery.UpdatetimestampDelegate = tdUpdateTimeStamp;
                }
            }
        }

        /// <summary>
        /// Refreshes every query section in the ini, creating any query not yet cached for this
        /// thread.
        /// </summary>
        public void RefreshAllQueryData(CINIAccessor toIniFile, bool tbRefreshNow) {
            
            foreach (string lsSection in toIniFile.Sections) {
                if (lsSection.StartsWith(msQUERY_SECTION_NAME_PREFIX))
                {
                    CreateOCQuery(toIniFile.FilePath, lsSection).RefreshData(tbRefreshNow);
                }
            }
        }

        public void RefreshQueryDataNow(CINIAccessor toIniFile, string tsQuerySectionName, bool tbRefreshNow) {
            CreateOCQuery(toIniFile.FilePath, tsQuerySectionName).RefreshData(tbRefreshNow);
        }//public void RefreshQueryDataNow

        public void RefreshQueryDataNow(CINIAccessor toIniFile, string tsQuerySectionName, CRecord toInputRecord, bool tbRefreshNow)
        {
            CreateOCQuery(toIniFile.FilePath, tsQuerySectionName).RefreshData(toInputRecord, tbRefreshNow);
        }//public void RefreshQueryDataNow
        /// <summary>
        /// Runs the statement on this thread's query for the section, returning at most
        /// tnMaxRowsToGet rows as that query applies the limit.
        /// </summary>
        public List<DataRow> GetData(CINIAccessor toIniFile, string tsQuerySectionName, string tsSQLSelectStatement, int tnMaxRowsToGet) {
            List<DataRow> loDataList = null;

            OCQuery loQuery = CreateOCQuery(toIniFile.FilePath, tsQuerySectionName);
            // CreateOCQuery never returns null here, since it either returns a cached query or
            // throws, so this check does not fire.
            if (loQuery == null) { throw new Exception(string.Format("The query section:  {0} can not be located all query sections must be prefix with the string:  {1}", tsQuerySectionName, msQUERY_SECTION_NAME_PREFIX)); }

            loDataList = loQuery.GetData(tsSQLSelectStatement, tnMaxRowsToGet);

            return loDataList;
        }//public List<DataRow> GetData(

        public List<DataRow> GetData(CINIAccessor toIniFile, string tsQuerySectionName, string tsSQLSelectStatement, int tnMaxRowsToGet, CRecord toInputRecord)
        {
            List<DataRow> loDataList = null;

            OCQuery loQuery = CreateOCQuery(toIniFile.FilePath, tsQuerySectionName);
            if (loQuery == null) { throw new Exception(string.Format("The query section:  {0} can not be located all query sections must be prefix with the string:  {1}", tsQuerySectionName, msQUERY_SECTION_NAME_PREFIX)); }

            loDataList = loQuery.GetData(tsSQLSelectStatement, tnMaxRowsToGet, toInputRecord);

            return loDataList;
        }//public List<DataRow> GetData(
        #endregion

    }//public class OCQueryController 

}//namespace BELNEREN.ALVIVIA.Query
