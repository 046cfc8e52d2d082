namespace BELNEREN.ALVIVIA.Query
{

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Resources;
    using BELNEREN.ALVIVIA;

    /// <summary>
    /// Query module that runs a configured query and keeps its results.
    /// This way we could have different query modules for
    /// accessing diferent types of data stores.
    /// </summary>
    internal class OCQuery
    {

        /// <summary>
        /// Where the query results are kept
        /// </summary>
        public enum eDataResultLocation { DataTable, SQLTable, UnInitialized };

        /// <summary>
        /// Holds the query information from the CQueryNode class
        /// </summary>
        private CINIAccessor moNodeIniFile;


        /// <summary>
        /// Holds the name of the query section in the .ini of the node
        /// </summary>
        private string msQuerySectionName;

        /// <summary>
        /// Holds the name of the data table
        /// in the data object.
        /// </summary>
        private string msTableName;

        /// <summary>
        /// Holds the data collection
        /// </summary>
        private DataTable moDataTable;

        /// <summary>
        /// Holds the connection string of the data base file
        /// </summary>
        private string msSQLDBConnectionString;

        /// <summary>
        /// Holds the table filler object
        /// </summary>
        private OCPopulateQueryResponse moTableFiller;

        /// <summary>
        /// Flags where the data is located
        /// </summary>
        private eDataResultLocation meDataLocation;

        /// <summary>
        /// Holds the query communication object
        /// </summary>
        private IOCQueryCommunicator moQueryCommunicator;

        /// <summary>
        /// Last write time of the node ini captured at the end of the constructor;
        /// StaleConfiguration compares against it so a caller can tell the settings changed after
        /// this object was built.
        /// </summary>
        private DateTime mdIniLastWriteTime;

        /// <summary>
        /// A hash used to store que query objects of the data requests
        /// This hash will be used later to synchronize all the data requests 
        /// so that we guarantees that the request and the response are processed in the same order
        /// </summary>
        private Dictionary<string, CXMPTranslator> moXmpHash;

        /// <summary>
        /// Passed to the communicator and the table filler so long running work can report progress
        /// through kickWatchDogTimer.
        /// </summary>
        private delegate void KickWatchDogtimer();

        /// <summary>
        /// The caller sets this after construction. kickWatchDogTimer calls it with no arguments,
        /// and it is also handed to each translator when that translator is first built.
        /// </summary>
        public System.Delegate UpdatetimestampDelegate { get { return mdUpdateTimestampDelegate; } set { mdUpdateTimestampDelegate = value; } }

        /// <summary>
        /// Copy of the request translated on the previous RefreshData call, kept whether or not the
        /// query then ran. PeriodicQueryRequestChanged compares against it.
        /// </summary>
        private CRecord moLastQueryRequestSent;

        /// <summary>
        /// Kept in a field so the communicator and the table filler receive the same delegate
        /// instance.
        /// </summary>
        private KickWatchDogtimer mdKickWatchDogtimerDelegate;

        /// <summary>
        /// Folder part of the node ini path, cut at the last backslash or separator of this
        /// platform; the process.ini file and the table filler both live there.
        /// </summary>
        private string msNodePath { get { return moNodeIniFile.FilePath.Substring(0, moNodeIniFile.FilePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar })); } }

        /// <summary>
        /// Time of the last call to the timestamp delegate.
        /// </summary>
        private DateTime moLastWatchDogKick;

        private System.Delegate mdUpdateTimestampDelegate;

        /// <summary>
        /// Hash code of the thread that built this object. Calls from other threads do not change
        /// it.
        /// </summary>
        private int mnThreadHashCode;

        public int ThreadHashCode { get { return mnThreadHashCode; } }

        /// <summary>
        /// True when the node ini on disk has a different last write time than when this object was
        /// built, in either direction, so an older file restored over it also counts as stale.
        /// </summary>
        public bool StaleConfiguration()
        {
            bool lbLastWriteTimeChanged = false;
            if (mdIniLastWriteTime != File.GetLastWriteTime(moNodeIniFile.FilePath))
                lbLastWriteTimeChanged = true;
            return lbLastWriteTimeChanged;
        }
        /// <summary>
        /// Name of the file that keeps the last run time of the queries
        /// </summary>
        private string msProcessIniFilename = "process.ini";

        /// <summary>
        /// Contains the number of seconds that must elapse before a watch dog call is made
        /// for long running queries
        /// </summary>
        private int mnSecondsBetweenWatchDogKicks = 5;

        /// <summary>
        /// Creator of the Omnigate query object
        /// This will creat a querycommunicator and also
        /// a table filler
        /// </summary>
        /// <param name="tsNodePathAndFileName">
        /// The configuration file node.ini
        /// </param>
        /// <param name="tsQuerySectionName">
        /// The name of the query to be configured
        /// </param>
        public OCQuery(string tsNodePathAndFileName, string tsQuerySectionName)
        {
            // Must be set before the communicator and table filler are created, since both receive
            // this delegate.
            mdKickWatchDogtimerDelegate = kickWatchDogTimer;
            // Starting at DateTime.MinValue makes the first kick call the timestamp delegate at
            // once.
            moLastWatchDogKick = DateTime.MinValue;
            //For debugging
            mnThreadHashCode = System.Threading.Thread.CurrentThread.GetHashCode();

            //The node file
            moNodeIniFile = new CINIAccessor(eINIAccessMode.ReadOnly, tsNodePathAndFileName);

            //Query name
            msQuerySectionName = tsQuerySectionName;

            //Get the table name
            msTableName = getTableNameFromTableCreateStatement();

            // Must exist before RefreshData, which uses it through GenerateXlator to reuse one
            // translator per query command text.
            moXmpHash = new Dictionary<string, CXMPTranslator>();

            //Create the query communicator
            moQueryCommunicator = OCQueryCommunicatorFactory.CreateCommunicator(moNodeIniFile, msQuerySectionName, mdKickWatchDogtimerDelegate);

            //Create SQL DB connection string           
            msSQLDBConnectionString = string.Format("Data Source = \"{0} \"", moNodeIniFile.GetKeyValue(msQuerySectionName, "DBFileName"));

            //Check if the process.ini file already exists, if not create a new file        
            if (!File.Exists(msNodePath + "\\" + msProcessIniFilename))
                File.Create(msNodePath + "\\" + msProcessIniFilename).Close();

            //Check if to use DataTable or SQLTable to keep the results in memory            
            switch (moNodeIniFile.GetKeyValue(msQuerySectionName, "DataStorageType"))
            {
                // DataTable storage starts UnInitialized; the table filler is handed the location
                // by reference and decides when the results are in memory.
                case "DataTable":
                    // createDataTable parses DBCreateTableStatement, so a statement it cannot read
                    // fails construction here.
                    createDataTable();
                    meDataLocation = eDataResultLocation.UnInitialized;
                    break;
                // SQLTable results are read from the database file straight away, so rows kept
                // from an earlier run can be returned before any refresh.
                case "SQLTable":
                    // The database file must exist first. createSQLDBIfNotExist also creates
                    // BELNERENTableDefs, which the table check reads.
                    createSQLDBIfNotExist();
                    createSQLDBTableIfNotExistsOrChanged();
                    meDataLocation = eDataResultLocation.SQLTable;
                    break;
                // RowCountDriven prepares both stores and leaves the choice to the table filler,
                // which updates the location on each fill.
                case "RowCountDriven":
                    createDataTable();
                    createSQLDBIfNotExist();
                    createSQLDBTableIfNotExistsOrChanged();
                    meDataLocation = eDataResultLocation.UnInitialized;
                    break;
                default:
                    // An unknown storage type fails the constructor here, before the table filler
                    // is built.
                    throw new Exception("Undefined DataStorageType:  " + moNodeIniFile.GetKeyValue(msQuerySectionName, "DataStorageType"));
            }

            // Built after the switch because it needs moDataTable, which only the DataTable and
            // RowCountDriven branches create; for SQLTable it receives null.
            moTableFiller = new OCPopulateQueryResponse(moDataTable, msTableName, msSQLDBConnectionString, msNodePath, moNodeIniFile, msQuerySectionName, moQueryCommunicator, mdKickWatchDogtimerDelegate);

            //define last run time because will cash it
            if (
                moNodeIniFile.GetKeyValue(msQuerySectionName, "ScheduleType") == "Periodic" ||
                moNodeIniFile.GetKeyValue(msQuerySectionName, "ScheduleType") == "PeriodicQueryRequestChanged"
                )
                if (
                    moNodeIniFile.GetKeyValue(msQuerySectionName, "DataStorageType") == "DataTable" ||
                    moNodeIniFile.GetKeyValue(msQuerySectionName, "DataStorageType") == "RowCountDriven"
                    )
                {
                    // In-memory results do not survive a restart, so the last run time is reset to
                    // the earliest possible value; the next periodic check then always runs the
                    // query. SQLTable storage keeps the stored time because its rows persist in
                    // the file.
                    CINIAccessor loProcessIniFile = new CINIAccessor(msNodePath + "\\" + msProcessIniFilename);
                    // DateTime.MinValue.Ticks is 0, so "0" is stored, and RefreshData parses it
                    // back to DateTime.MinValue.
                    loProcessIniFile.SetKey(msQuerySectionName, "LastRunTime", DateTime.MinValue.Ticks.ToString());
                }

            // Taken last so StaleConfiguration reflects the ini the object was actually configured
            // from.
            mdIniLastWriteTime = System.IO.File.GetLastWriteTime(moNodeIniFile.FilePath);
        }

        /// <summary>
        /// Calls the timestamp delegate at most once every mnSecondsBetweenWatchDogKicks seconds,
        /// and only when a delegate has been set. A true result from the delegate ends the current
        /// query with a watchdog expired error.
        /// </summary>
        private void kickWatchDogTimer()
        {
            // The delegate is called at most once per window. With 5 seconds and a last call at 10
            // s, the next call happens only at a kick after 15 s, and kicks in between return at
            // once.
            if (mdUpdateTimestampDelegate != null && DateTime.Now > moLastWatchDogKick + new TimeSpan(0, 0, this.mnSecondsBetweenWatchDogKicks))
            {
                // The time is saved before the delegate runs, so a slow or throwing delegate still
                // starts a new window from this moment.
                moLastWatchDogKick = DateTime.Now;
                // Convert.ToBoolean turns a null result into false, so a delegate that returns
                // nothing never ends the query.
                if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke((object[])null)))
                {
                    //IF THE WATCH DOG WAS NOT KICKED THEN THROW AN EXCEPTION WE ARE RUNNING TO LONG
                    throw new CIFLException(eALVIVIAMessageCode.IFLMSG_WATCHDOG_TIMER_EXPIRED, new string[] { "OCQuery" });
                }
            }
        }
        /// <summary>
        /// Refresh the data from the original source
        /// </summary>
        /// <param name="tbRefreshNow">
        /// When this flag is true then the data refresh will be 
        /// forced, if falase, then the data refresh will depend 
        /// on the value of ScheduleType property in the query 
        /// section of the node.ini, there are two possible values: 
        /// "Immediate" or "Periodic". In the case of "Immediate" 
        /// the data is refreshed regardless of the value of this flag.
        /// In the case of "Periodic" the data will be refreshed if 
        /// time delay has expired. If this param is true then 
        /// the data will be refreshed regardless of "ScheduleType" 
        /// value.
        /// </param>
        public void RefreshData(bool tbRefreshNow)
        {
            // Placeholder record with ids of zero, used when no input record drives the query
            // request.
            CRecord loRecord = new CRecord("0", "0", eDataProcessorType.CFixedLengthProcessor, "", "");
            RefreshData(loRecord, tbRefreshNow);
        }

        /// <summary>
        /// Refresh the data from the original source
        /// </summary>
        /// <param name="toInputRecord">
        /// the CRecord parsed from the csi that we have processed
        /// </param>
        /// <param name="tbRefreshNow">
        /// When this flag is true then the data refresh will be 
        /// forced, if falase, then the data refresh will depend 
        /// on the value of ScheduleType property in the query 
        /// section of the node.ini, there are two possible values: 
        /// "Immediate" or "Periodic". In the case of "Immediate" 
        /// the data is refreshed regardless of the value of this flag.
        /// In the case of "Periodic" the data will be refreshed if 
        /// time delay has expired. If this param is true then 
        /// the data will be refreshed regardless of "ScheduleType" 
        /// value.
        /// </param>
        public void RefreshData(CRecord toInputRecord, bool tbRefreshNow)
        {
            //Check the ScheduleType property, if its value is "Periodic", check the time            
            //delay from the last time the method was called, es if it is necessary to run the query
            
            CINIAccessor loProcessIniFile = new CINIAccessor(msNodePath + "\\"+msProcessIniFilename);
            // Run decision: Immediate always runs; Periodic runs once the delay has passed since
            // LastRunTime; PeriodicQueryRequestChanged also runs at once when the translated
            // request differs from the last one sent.
            bool lbRun = false;
            DateTime loTimeNow = DateTime.Now;
            DateTime loLastTime = DateTime.MinValue;
            // ScheduleType is read once here for the run decision. The last run time update below
            // reads it from the ini again.
            string lsScheduleType = moNodeIniFile.GetKeyValue(msQuerySectionName, "ScheduleType");
            // The request is translated on every call, even when it turns out the query will not
            // run, so the change check below has something to compare.
            CRecord loQueryRequest = GenerateXlator(moNodeIniFile.GetKeyValue(msQuerySectionName, "QueryCommand"), msNodePath, toInputRecord, mdUpdateTimestampDelegate);
            bool lbIsDifferentFromLastQueryRequest = false;
            // The first call counts as a changed request. The comparison uses the string form of
            // both records.
            if (moLastQueryRequestSent == null)
                lbIsDifferentFromLastQueryRequest = true;
            else if (moLastQueryRequestSent.ToString() == loQueryRequest.ToString())
                lbIsDifferentFromLastQueryRequest = false;
            else
                lbIsDifferentFromLastQueryRequest = true;
            // A copy is kept so later changes to the returned request do not alter the saved one.
            moLastQueryRequestSent = loQueryRequest.DeepCopy();

            switch (lsScheduleType)
            {
                // Immediate runs the query on every RefreshData call, and so on every GetData
                // call.
                case "Immediate":
                    lbRun = true;
                    break;
                case "Periodic":
                case "PeriodicQueryRequestChanged":
                    // This break leaves the outer switch and skips the delay check; otherwise
                    // control falls through to the time test.
                    if (lsScheduleType == "PeriodicQueryRequestChanged")
                        if (lbIsDifferentFromLastQueryRequest)
                        {
                            lbRun = true;
                            break;
                        }

                    // Delay in seconds, for example Units HOURS with TimeDelay 2 gives 7200. A
                    // TimeDelay that is not a whole number makes int.Parse throw.
                    int lnTimeDelay = 0;
                    switch (moNodeIniFile.GetKeyValue(msQuerySectionName, "Units"))
                    {
                        case "HOURS":
                            // The product must fit in an int. A TimeDelay above 596523 hours or
                            // 35791394 minutes does not.
                            lnTimeDelay = 3600 * int.Parse(moNodeIniFile.GetKeyValue(msQuerySectionName, "TimeDelay"));
                            break;
                        case "MINUTES":
                            lnTimeDelay = 60 * int.Parse(moNodeIniFile.GetKeyValue(msQuerySectionName, "TimeDelay"));
                            break;
                        case "SECONDS":
                            lnTimeDelay = int.Parse(moNodeIniFile.GetKeyValue(msQuerySectionName, "TimeDelay"));
                            break;
                        default:
                            throw new Exception(string.Format("The TimeDelay in ini file: {0} in section {1} is invalid.", moNodeIniFile.FilePath, msQuerySectionName));
                    }

                    // With no LastRunTime the earliest possible time is used, so the query runs.
                    if (loProcessIniFile.GetKeyValue(msQuerySectionName, "LastRunTime")!=null)
                        loLastTime = new DateTime(long.Parse(loProcessIniFile.GetKeyValue(msQuerySectionName, "LastRunTime")));

                    // Strictly greater: a call exactly at the end of the delay does not run.
                    if (loTimeNow > loLastTime + new TimeSpan(0, 0, lnTimeDelay))
                        lbRun = true;
                    break;
                default:
                    throw new Exception(string.Format("The ScheduleType in ini file: {0} in section {1} is invalid.", moNodeIniFile.FilePath, msQuerySectionName));
            }

            // A forced refresh runs regardless of the schedule, and for periodic types it also
            // restarts the delay.
            if (lbRun || tbRefreshNow)
            {
                // The location is passed by reference, and the filler changes it only once the
                // rows are stored.
                moTableFiller.FillTable(ref meDataLocation, loQueryRequest);
                //Update the last run time for periodic tasks.
                if (moNodeIniFile.GetKeyValue(msQuerySectionName, "ScheduleType") == "Periodic" ||
                            moNodeIniFile.GetKeyValue(msQuerySectionName, "ScheduleType") == "PeriodicQueryRequestChanged")
                {
                    // Reopened so the write goes through an accessor created after the fill rather
                    // than the one read before it.
                    loProcessIniFile = new CINIAccessor(msNodePath + "\\" + msProcessIniFilename);
                    // The time saved is the moment the check started, not the end of the fill, so
                    // a long query does not push the next run later.
                    loProcessIniFile.SetKey(msQuerySectionName, "LastRunTime", loTimeNow.Ticks.ToString());
                }
            }
            
        }

        /// <summary>
        /// Gets the data from the memory.
        /// </summary>
        /// <param name="tsSQLSelectStatement">
        /// A formated select statement to query the query results.
        /// </param>
        /// <param name="tnMaxRowsToGet">
        /// Specifies the maximum number of rows to return, if 
        /// tnMaxRowsToGet = 0 then all the rows are being returned
        /// </param>
        /// <returns>
        /// A <see cref="List<DataRow>"/> that contains the query results.
        /// </returns>
        public List<DataRow> GetData(string tsSQLSelectStatement, int tnMaxRowsToGet)
        {
            CRecord loRecord = new CRecord("0", "0", eDataProcessorType.CFixedLengthProcessor, "", "");
            return GetData(tsSQLSelectStatement, tnMaxRowsToGet, loRecord);
        }

        public List<DataRow> GetData(string tsSQLSelectStatement, int tnMaxRowsToGet, CRecord toInputRecord)
        {
            //check the run requirements and then run quert if necessary
            string lsQueryCommand = moNodeIniFile.GetKeyValue(msQuerySectionName, "QueryCommand");
            // Every read first applies the schedule, so results may be refreshed as a side effect
            // of GetData.
            RefreshData(toInputRecord, false);
            List<DataRow> loDataRowsList = new List<DataRow>();
            // Upper case copy is used only to find keyword positions; the text is cut from the
            // original so values keep their case. Positions match only while upper casing keeps
            // the length of the string.
            string lsSQLquery = tsSQLSelectStatement.ToUpper();
            int lnCounter = 0;

            // The location is the one the last fill left. Under RowCountDriven the same select may
            // go to the DataTable on one call and to the SQL table on the next.
            switch (meDataLocation)
            {
                // The select text is split by hand for DataTable.Select: the part after WHERE is
                // the filter and after ORDER BY the sort, and the column list and FROM are
                // ignored. For "SELECT * FROM T WHERE A='x' ORDER BY B" the filter is " A='x' "
                // and the sort is " B".
                case eDataResultLocation.DataTable:
                    string lsFilterExpression = string.Empty;
                    string lsSort = string.Empty;
                    int lnSelectIndex = lsSQLquery.IndexOf("SELECT");
                    int lnFromIndex = lsSQLquery.IndexOf("FROM");
                    int lnWhereIndex = lsSQLquery.IndexOf("WHERE");
                    int lnOrderByIndex = lsSQLquery.IndexOf("ORDER BY");
                    if (lnWhereIndex != -1)
                    {
                        // 5 is the length of "WHERE" and 8 the length of "ORDER BY", so each
                        // keyword is left out of its part.
                        if (lnOrderByIndex == -1)
                            lsFilterExpression = tsSQLSelectStatement.Substring(lnWhereIndex + 5);
                        else
                            lsFilterExpression = tsSQLSelectStatement.Substring(lnWhereIndex + 5, lnOrderByIndex - (lnWhereIndex + 5));
                    }
                    if (lnOrderByIndex != -1)
                    {
                        lsSort = tsSQLSelectStatement.Substring((lnOrderByIndex + 8));
                    }
                    // DataTable.Select reads the filter and sort as DataColumn expressions, not as
                    // SQL, so only text valid in that syntax works. The rows returned belong to
                    // moDataTable itself.
                    DataRow[] loRows = moDataTable.Select(lsFilterExpression, lsSort);
                    foreach (DataRow loRow in loRows)
                    {
                        // A limit of zero or less returns every row.
                        if (tnMaxRowsToGet > 0 && tnMaxRowsToGet == lnCounter)
                            break;
                        //Now create a datarow with the results
                        loDataRowsList.Add(loRow);
                        lnCounter++;
                    }
                    break;

                // In the database case the select runs as given, so it must name the table in the
                // compact database file.
                case eDataResultLocation.SQLTable:
                    SqlCeConnection cn = null;
                    SqlCeCommand cmd = null;
                    SqlCeDataReader loReader = null;
                    try
                    {
                        cn = new SqlCeConnection(msSQLDBConnectionString);
                        cn.Open();
                        cmd = cn.CreateCommand();
                        cmd.CommandText = tsSQLSelectStatement;
                        loReader = cmd.ExecuteReader();
                        //Create a DataTable w/ the same structure as the query result
                        DataTable dt = null;
                        // Rows beyond tnMaxRowsToGet are never read from the reader.
                        while (loReader.Read())
                        {
                            if (tnMaxRowsToGet > 0 && tnMaxRowsToGet == lnCounter)
                                break;
                            // Columns are copied from the reader only once there is a first row;
                            // an empty result gives an empty list and no table.
                            if (dt == null)
                            {
                                dt = new DataTable();
                                for (int i = 0; i < loReader.FieldCount; i++)
                                {
                                    // Columns take the reader's names and the default string type
                                    // of DataColumn.
                                    dt.Columns.Add(new DataColumn(loReader.GetName(i)));
                                }
                            }
                            //Now create a datarow with the results
                            DataRow dr = dt.NewRow();
                            for (int i = 0; i < loReader.FieldCount; i++)
                            {
                                // Every value is turned into text, so callers see strings whatever
                                // the column types are; a database null becomes an empty string.
                                dr[i] = loReader[i].ToString();
                            }
                            // The row comes from dt.NewRow and is never added to dt.Rows. dt only
                            // supplies the columns.
                            loDataRowsList.Add(dr);
                            lnCounter++;
                        }
                    }
                    finally
                    {
                        // Reader, command and connection are released even when the select fails,
                        // and the error still reaches the caller.
                        if (loReader != null)
                            loReader.Close();
                        if (cmd != null)
                            cmd.Dispose();
                        if (cn != null)
                            cn.Close();
                    }
                    break;
            }

            // When the location is still UnInitialized the list is empty.
            return loDataRowsList;
        }

        /// <summary>
        /// Each pass turns two spaces into one; it repeats until no double space is left, so "a
        /// b" becomes "a b" after two passes.
        /// </summary>
        private void cleanWhiteSpace(ref StringBuilder toBuffer)
        {
            toBuffer.Replace("  ", " ");
            if (toBuffer.ToString().Contains("  "))
                cleanWhiteSpace(ref toBuffer);
        }

        /// <summary>
        /// Takes the third word of the create statement, so "CREATE TABLE Orders (Id ...)" gives
        /// "Orders", and a parenthesis stuck to the name is removed. Fewer than three words throws.
        /// </summary>
        private string getTableNameFromTableCreateStatement()
        {
            // The statement is trimmed before the words are counted, so leading spaces do not
            // shift the third word.
            string lsTableCreate = moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement").Trim();
            StringBuilder loBuffer = new StringBuilder(lsTableCreate);
            cleanWhiteSpace(ref loBuffer);
            string lsTableCreateSingleSpace = loBuffer.ToString();
            return lsTableCreateSingleSpace.Split(' ')[2].Trim('(');
        }

        /// <summary>
        /// Create a dataTable object based on the query
        /// table create SQL statement
        /// </summary>
        private void createDataTable()
        {
            string lsTableCreate = moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement").Trim();
            try
            {
                List<string> loPrimaryKeyList = new List<string>();
                List<DataColumn> loPrimaryKey = new List<DataColumn>();
                List<string> loColumns = new List<string>();

                StringBuilder loBuffer = new StringBuilder(lsTableCreate);
                cleanWhiteSpace(ref loBuffer);
                string lsTableCreateSingleSpace = loBuffer.ToString();
                // Text between the first opening and the last closing parenthesis, which holds the
                // column list and any primary key clause.
                string lsInnerText = lsTableCreateSingleSpace.Substring(lsTableCreateSingleSpace.IndexOf('(') + 1, lsTableCreateSingleSpace.LastIndexOf(')') - lsTableCreateSingleSpace.IndexOf('(') - 1);

                // The search runs on the upper case text, so "primary key" in any case is found.
                if (lsInnerText.ToUpper().Contains("PRIMARY KEY"))
                {
                    // Everything after PRIMARY KEY is read as key names separated by commas,
                    // stripped of parentheses and spaces and stored in upper case so the match
                    // below ignores case.
                    string lsPrimaryKeys = lsInnerText.ToUpper().Substring(lsInnerText.ToUpper().IndexOf("PRIMARY KEY") + 11);
                    // The text after the 11 characters of "PRIMARY KEY" is split on commas. For
                    // "Id nvarchar(10), Code int, PRIMARY KEY (Id, Code)" the keys become ID and
                    // CODE, and the column part left is "Id nvarchar(10), Code int, ".
                    foreach (string lsKey in lsPrimaryKeys.Split(','))
                        loPrimaryKeyList.Add(lsKey.Trim("() ".ToCharArray()).ToUpper());
                    // The key clause is removed so it is not read as a column.
                    lsInnerText = lsInnerText.Substring(0, lsInnerText.ToUpper().IndexOf("PRIMARY KEY"));
                }

                //Add the columns
                foreach (string lsColumn in lsInnerText.Split(','))
                {
                    // The first word of each comma separated part is the column name; the type and
                    // any size after it are dropped.
                    string lsFirst = lsColumn.Trim("() ".ToCharArray()).Split(' ')[0];
                    //In case the string has the last comma and empty strings example of th situation testqueryheader (ControlChars, DbState, Version, Filename)                                            
                    if (lsFirst != "")
                        loColumns.Add(lsColumn.Trim("() ".ToCharArray()).Split(' ')[0]);
                }

                // Every column is a string whatever type the statement declares; the values
                // returned by GetData are text in both storage modes.
                this.moDataTable = new DataTable(this.msTableName);
                //Add the collumns
                foreach (string lsAColumn in loColumns)
                {
                    //Create a column and define its data type
                    DataColumn thisColumn = new DataColumn(lsAColumn, System.Type.GetType("System.String"));
                    if (loPrimaryKeyList.Contains(lsAColumn.ToUpper()))
                        loPrimaryKey.Add(thisColumn);
                    this.moDataTable.Columns.Add(thisColumn);
                }
                // Columns whose names appear in the key clause become the primary key, in the
                // order they are declared in the table.
                this.moDataTable.PrimaryKey = loPrimaryKey.ToArray();
            }
            catch (Exception toEx)
            {
                // Any parsing error is wrapped with the statement text so the faulty ini entry can
                // be found.
                throw new Exception(string.Format("The following table create statement can not be converted to a DataTable statement:  {0}", lsTableCreate), toEx);
            }
        }

        /// <summary>
        /// Create a SQLServerCE datafile if it does not exist
        /// </summary>
        private void createSQLDBIfNotExist()
        {
            //If this file exists, then createSQLDBTableIfNotExistsOrChanged will handle updating the table schema
            if (!File.Exists(moNodeIniFile.GetKeyValue(msQuerySectionName, "DBFileName")))
            {
                //Create a new empty database
                SqlCeEngine en = new SqlCeEngine(this.msSQLDBConnectionString);
                // The table of definitions is created with the database;
                // createSQLDBTableIfNotExistsOrChanged depends on it to detect schema changes.
                en.CreateDatabase();
                // This second connection opens the file just created, to add the definitions
                // table.
                using (SqlCeConnection cn = new SqlCeConnection(this.msSQLDBConnectionString))
                {
                    cn.Open();
                    SqlCeCommand cmd = cn.CreateCommand();
                    // Both columns hold up to 4000 characters, which bounds the create statement
                    // that can be saved.
                    cmd.CommandText = "CREATE TABLE BELNERENTableDefs (TableCreateStatement nvarchar(4000), TableName nvarchar(4000))";
                    cmd.ExecuteNonQuery();
                }
                en.Dispose();
            }
        }

        /// <summary>
        /// Makes the results table match the current create statement, dropping and rebuilding it
        /// when the statement saved in BELNERENTableDefs differs. Rebuilding loses all stored rows.
        /// </summary>
        private void createSQLDBTableIfNotExistsOrChanged()
        {
            //Lets see if we have already created the the database before, if not we 
            //should detect that the table does not exists, and we shall create the table
            using (SqlCeConnection cn = new SqlCeConnection(this.msSQLDBConnectionString))
            {
                cn.Open();
                SqlCeCommand cmd = cn.CreateCommand();
                string lsSQLTableDefCheckExist = "SELECT Count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName";
                DataSet ds = new DataSet();
                SqlCeDataAdapter da = new SqlCeDataAdapter(lsSQLTableDefCheckExist, cn);
                // The table is looked up by the name parsed from the create statement, so that
                // statement must create a table of exactly that name.
                da.SelectCommand.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                da.Fill(ds, "RESULT");
                // The count comes back as a single value; only "0" means the table is missing.
                if (ds.Tables["RESULT"].Rows[0][0].ToString() == "0")
                {
                    //Create table
                    cmd.CommandText = moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement");
                    // The create statement runs exactly as written in the ini.
                    cmd.ExecuteNonQuery();

                    //Cans the BELNERENTableDefs
                    cmd.CommandText = "Delete BELNERENTableDefs where tableName = @TableName";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                    // Any saved definition for this name is removed before the new one is
                    // inserted, so at most one definition row per table is kept.
                    cmd.ExecuteNonQuery();

                    //Save the schema
                    cmd.CommandText = "Insert into BELNERENTableDefs (TableCreateStatement,tableName) values(@TableCreateStatement,@TableName)";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlCeParameter("@TableCreateStatement", moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement")));
                    cmd.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                    cmd.ExecuteNonQuery();

                }
                else
                {
                    //In this case, we need to check table definitions.  If the tables have been modified, we need to drop the existing and create a new h table.
                    lsSQLTableDefCheckExist = "SELECT TableCreateStatement FROM BELNERENTableDefs WHERE tableName = @TableName";
                    ds = new DataSet();
                    da = new SqlCeDataAdapter(lsSQLTableDefCheckExist, cn);
                    da.SelectCommand.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                    // When the table exists but BELNERENTableDefs has no row for it, Rows[0] below
                    // throws. The comparison is exact, so a change only in spacing or case also
                    // rebuilds the table.
                    da.Fill(ds, "RESULT");
                    //If the table structure stored in the database is different from the ini file, then the table structure needs to be updated.
                    if (ds.Tables["RESULT"].Rows[0][0].ToString() != moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement"))
                    {
                        //Drop table
                        cmd.CommandText = string.Format("Drop table {0}", this.msTableName);
                        cmd.ExecuteNonQuery();

                        //Create table
                        cmd.CommandText = moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement");
                        cmd.ExecuteNonQuery();

                        //Cans the BELNERENTableDefs
                        cmd.CommandText = "Delete from BELNERENTableDefs where tableName = @TableName";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                        cmd.ExecuteNonQuery();

                        //Save the schema
                        cmd.CommandText = "Insert into BELNERENTableDefs (TableCreateStatement,tableName) values(@TableCreateStatement,@TableName)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlCeParameter("@TableCreateStatement", moNodeIniFile.GetKeyValue(msQuerySectionName, "DBCreateTableStatement")));
                        cmd.Parameters.Add(new SqlCeParameter("@TableName", this.msTableName));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Translators are cached by query command text, so each distinct command is built once and
        /// reused by later calls. The delegate and node path given at creation stay with the cached
        /// translator.
        /// </summary>
        private CRecord GenerateXlator(string tsXmp, string tsNodePath, CRecord toRecord, System.Delegate tdUpdateTimeStampDelegate)
        {
            CXMPTranslator loXlator;
            if (moXmpHash.ContainsKey(tsXmp))
                loXlator = moXmpHash[tsXmp];
            else
            {
                loXlator = new CXMPTranslator(tsXmp, tsNodePath, tdUpdateTimeStampDelegate);
                moXmpHash[tsXmp] = loXlator;
            }
            return loXlator.Translate(toRecord);
        }
    }
}
