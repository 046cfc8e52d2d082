using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace BELNEREN.ALVIVIA {
/// <summary>
/// Summary description for CReport.
/// </summary>
public class CReport {
	// Time stamp for when the first/last transaction in the most current batch took place
	private DateTime mtFirstTransactionTime = DateTime.MinValue;
	private DateTime mtLastTransactionTime = DateTime.MinValue;

	/// <summary>
	/// Called with no arguments through DynamicInvoke during GenerateBody. A result that converts
	/// to true stops generation with ProcessingStatusLevelUpdateFailed.
	/// </summary>
	private Delegate mdUpdateTimestampDelegate;

	#region Lists to hold report records

	// Data structures to hold the report records
	private CReportConfiguration moReportSettings;

	// Collections used to hold all of the good, ignored, rejected messages
	private ArrayList maIgnoreMessages;
	private ArrayList maRejectMessages;
	private ArrayList maWarningMessages;
	/// <summary>
	/// The four lists are created together on the first AddEntry, so they are either all null or
	/// all the same length.
	/// </summary>
	private ArrayList maEntries;

	#endregion

	#region counters for different types of records
	// Counters that keep tabs on how many of each type of message we have
	private CRecordCounter moReportRecordCounter = new CRecordCounter();
	#endregion

	#region Paging settings
	// settings governing the grouping and paging of records
	private DateTime mdLastReportConfigurationLoadTime = DateTime.MinValue;
	private string msBatchId;
	private bool mbLastTransactionTimeSet;
	#endregion

	#region List to hold grouping and sub-header/footer data
	// settings governing the grouping of records
	private CReportConfigurationReportColumn[] maGroupKeyColumns;
	/// <summary>
	/// Holds the key value last printed at each level. It is cleared at the start of each report
	/// body and in ClearEntries, so the next row opens a new group.
	/// </summary>
	private string[] maGroupKeyValues;
	/// <summary>
	/// An entry is null when a level has no columns other than its key.
	/// </summary>
	private ArrayList[] maGroupColumns;

	// integer variable to hold the maximum size of the report
	private int mnMaximumReportWidth;

	// Array to hold the counters for each sub footers
	private CRecordCounter[] maSubFooterCounters;
	#endregion

	/// <summary>
	/// variable that is set to the file path for the report configuration used for the report generation
	/// </summary>
	private string msReportConfigFile;
	// flag that decides if we will perform any group breaks on a report
	private bool mbPerformGrouping;
	#region Constructors
	public CReport(string tsReportConfigFile) : this (tsReportConfigFile, null, false){
	}
	public CReport(string tsReportConfigFile, Delegate tdUpdateTimestampDelegate): this(tsReportConfigFile, tdUpdateTimestampDelegate, false){
	}
	public CReport(string tsReportConfigFile, bool tbPerformGrouping) : this (tsReportConfigFile, null, tbPerformGrouping){
	}
	public CReport(string tsReportConfigFile, Delegate tdUpdateTimestampDelegate, bool tbPerformGrouping) {
		msReportConfigFile = tsReportConfigFile;
		mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
		mbPerformGrouping = tbPerformGrouping;
		// The configuration is read here, so a missing or invalid file raises its exception from
		// the constructor.
		LoadReportSettings();
	}
	#endregion
	#region Public properties
	/// <summary>
	/// readonly property that gets the absolute file path for the report configuaration file
	/// </summary>
	public string ReportConfigurationFile {
		get {
			return msReportConfigFile;
		}
	}

	/// <summary>
	/// Callback delegate that can be specified as a way of timestamping the thread that is used when generating huge report
	/// </summary>
	public Delegate UpdateTimestampDelegate {
		get {
			return mdUpdateTimestampDelegate;
		}
		set {
			mdUpdateTimestampDelegate = value;
		}
	}
	#endregion

	/// <summary>
	/// Reads in the report configuration file and XML Deserializes it into a configuraion object. Ever successive call to 
	/// this method will cause this object to detect changes in the file and reload it
	/// </summary>
	private void LoadReportSettings () {
		// With no configuration path, no settings are ever loaded. The properties then fall back
		// to defaults: IncludeSubFooter true, ColumnPadding 2, and title and description null.
		if ( msReportConfigFile == null ) {
			return;
		}

		// The settings are reloaded when the file's write time is later than the last load.
		// Reloading rebuilds the column objects, which drops any widths that were widened from
		// data.
		if ( moReportSettings == null || File.GetLastWriteTime(msReportConfigFile) > mdLastReportConfigurationLoadTime ) {
			XmlSerializer oSerializer = new XmlSerializer(typeof(CReportConfiguration));
			// FileShare.ReadWrite allows the file to be opened while another process still has it
			// open for writing.
			using ( FileStream fsReportConfigFile = new FileStream(msReportConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) )
				moReportSettings = (CReportConfiguration) oSerializer.Deserialize(fsReportConfigFile);

			// The time of loading is recorded, not the file's write time, so an edit made during
			// the load itself may not be picked up.
			mdLastReportConfigurationLoadTime = DateTime.Now;

			// validate the report configuration file
			if ( moReportSettings.ReportColumn == null || moReportSettings.ReportColumn.Length == 0 ) {
				throw new CIFLException(eALVIVIAMessageCode.ReportConfigurationFileIsInvalid, msReportConfigFile, "no report columns");
			}

			/* figures out a max level bound on the grouping needed to generate the report
			*/
			int lnMaxGroupLevel = 0;
			for ( int i = 0; i < moReportSettings.ReportColumn.Length; i ++ ) {
				CReportConfigurationReportColumn oReportColumn = moReportSettings.ReportColumn[i];
				// validate the group indexes
				if ( oReportColumn.GroupingIndex < 0 )
					throw new CIFLException(eALVIVIAMessageCode.ReportConfigurationFileIsInvalid, msReportConfigFile, 
						String.Format("column {0} has group index of {1}, group index cannot be less than 0", oReportColumn.Name, oReportColumn.GroupingIndex));
				
				// The highest grouping index sets how many group levels there are. For example,
				// indexes 0, 1 and 2 give 2 levels.
				if ( oReportColumn.GroupingIndex > lnMaxGroupLevel )
					lnMaxGroupLevel = oReportColumn.GroupingIndex;

				// fill in the default column max widths
				if ( oReportColumn.MaxWidthSpecified == false && oReportColumn.IsReported && oReportColumn.GroupingIndex == 0 ) {
					// For example, a caption of "Patient ID" gives a starting width of 10. Only
					// reported level-0 columns get this default.
					if ( oReportColumn.Caption != null && oReportColumn.Caption != String.Empty )
						oReportColumn.MaxWidth = oReportColumn.Caption.Length;
					else 
						oReportColumn.MaxWidth = oReportColumn.Name.Length;
				}
			}

			// load the grouping keys and columns
			if ( lnMaxGroupLevel > 0 ) {
				// Arrays are sized by the highest grouping index, and level n is stored at n-1.
				// For example, indexes 1 and 2 give arrays of length 2.
				maGroupKeyColumns = new CReportConfigurationReportColumn [lnMaxGroupLevel];
				maGroupColumns = new ArrayList[lnMaxGroupLevel];
				maGroupKeyValues = new String [lnMaxGroupLevel];
				// Entries stay null until GenerateBody prints a row and creates them.
				maSubFooterCounters = new CRecordCounter[lnMaxGroupLevel];
				for ( int i = 0; i < moReportSettings.ReportColumn.Length; i ++ ) {
					CReportConfigurationReportColumn oReportColumn = moReportSettings.ReportColumn[i];
					int lnReportColumnGroupLevel = oReportColumn.GroupingIndex;
					// Each group level allows only one key column. The other columns at that level
					// are shown only in the sub-header and footer.
					if ( lnReportColumnGroupLevel > 0 && oReportColumn.IsGroupKey ) {
						// need to set the major group key at this group level
						if ( maGroupKeyColumns[lnReportColumnGroupLevel-1] == null )
							maGroupKeyColumns[lnReportColumnGroupLevel-1] = oReportColumn;
						else
							throw new CIFLException(eALVIVIAMessageCode.ReportConfigurationFileIsInvalid, msReportConfigFile,
								String.Format("multiple group keys at one group index level, both '{0}' and '{1}' are group keys at index level of {2}", 
									maGroupKeyColumns[lnReportColumnGroupLevel-1].Name, oReportColumn.Name, lnReportColumnGroupLevel));
					} 
					if ( lnReportColumnGroupLevel > 0 && ! oReportColumn.IsGroupKey ) {
						// need to set a non major group key column for display purposes at the sub header
						if ( maGroupColumns[lnReportColumnGroupLevel-1] == null )
							maGroupColumns[lnReportColumnGroupLevel-1] = new ArrayList();

						// add the column to the grouping collection
						maGroupColumns[lnReportColumnGroupLevel-1].Add(oReportColumn);
					} 
				}
				// Every level up to the highest must have a key. For example, group indexes 1 and
				// 3 with nothing at 2 fail here for level 2.
				for ( int i = 0; i < lnMaxGroupLevel; i ++ ) {
					if ( maGroupKeyColumns[i] == null )
						throw new CIFLException(eALVIVIAMessageCode.ReportConfigurationFileIsInvalid, msReportConfigFile,
							String.Format("no group key at group index level of {0}", i+1));
				}
			} // end - group setup
		} // end - if current report configuration is out of date
		
	}

	/// <summary>
	/// Adds a row to the report with the entries dictionary being used as the value pairs
	/// </summary>
	/// <param name="toEntry"></param>
	public void AddEntry (Hashtable toEntry, string tsRejectMessage, string tsIgnoreMessage, string [] taWarningMessages) {
		// A record may be rejected or ignored, not both. Reject wins during generation, but here
		// the combination is refused outright.
		if ( tsIgnoreMessage != null && tsRejectMessage != null ) {
			throw new CIFLException(eALVIVIAMessageCode.RejectAndIgnoreMessagesNotBothSpecified);
		}

		// A null or empty record is refused before anything is stored, so the parallel lists are
		// not touched.
		if ( toEntry == null || toEntry.Count == 0 ) {
			throw new CIFLException(eALVIVIAMessageCode.ReportRecordIsEmpty);
		}

		// Keys must be strings because columns look up their values by name. The first non-string
		// key throws, and its text is included in the message.
		foreach ( Object o in toEntry.Keys ) {
			if ( ! (o is String) ) {
				throw new CIFLException(eALVIVIAMessageCode.ReportRecordHasMalformedKey, o.ToString());
			}
		}

		// The settings are reloaded before the record is stored, so the width update below works
		// on the column objects that are current.
		LoadReportSettings();

		/// Capture timestamp when the transaction took place
		if ( mtFirstTransactionTime == DateTime.MinValue )
			mtFirstTransactionTime = DateTime.Now;
		// The last transaction time follows every added record until a caller sets
		// LastTransactionTime explicitly. After that it stays fixed until ClearEntries.
		if ( ! mbLastTransactionTimeSet )
			mtLastTransactionTime = DateTime.Now;
		if ( maEntries == null )
			maEntries = new ArrayList();
		if ( maIgnoreMessages == null )
			maIgnoreMessages = new ArrayList();
		if ( maWarningMessages == null )
			maWarningMessages = new ArrayList();
		if ( maRejectMessages == null )
			maRejectMessages =  new ArrayList();
		
		int lnInsertionIndex = 0;
		if ( mbPerformGrouping ) {
			// With grouping, records are inserted so that rows with equal group keys stay next to
			// each other. Without it, records are simply appended.
			lnInsertionIndex = GetInsertionIndex(toEntry, 0, 0, maEntries.Count);
		} else {
			lnInsertionIndex = maEntries.Count;
		}

		// The four lists are indexed in parallel. Every insert and clear must affect all of them,
		// or messages end up against the wrong rows.
		maEntries.Insert(lnInsertionIndex, toEntry);
		maIgnoreMessages.Insert(lnInsertionIndex, tsIgnoreMessage);
		maWarningMessages.Insert(lnInsertionIndex, taWarningMessages);
		maRejectMessages.Insert(lnInsertionIndex, tsRejectMessage);

		// Update the max widths of each column if we have a value in the record that is greater than the previous length
		for ( int i = 0; i < moReportSettings.ReportColumn.Length; i++ ) {
			CReportConfigurationReportColumn oReportColumn = moReportSettings.ReportColumn[i];
			// Only columns without a configured width grow to fit their widest string value.
			// Non-string values never widen a column.
			if ( ! oReportColumn.MaxWidthSpecified && toEntry[oReportColumn.Name] != null ) {
				String oValue = toEntry[oReportColumn.Name] as String;
				if ( oValue != null && oValue.Length > oReportColumn.MaxWidth ) {
					oReportColumn.MaxWidth = oValue.Length;
				}
			} // end - column width calculation
		} // end - column width calculation
	} // fnc - AddEntry

	/// <summary>
	/// navigates the entries colleciton to a suitable place to insert a new record, so that records of the same group stay together
	/// </summary>
	/// <param name="toEntry"></param>
	/// <param name="tnEntryStart"></param>
	/// <param name="tnEntryEnd"></param>
	/// <returns></returns>
	int GetInsertionIndex(Hashtable toEntry, int tnGroupKeyColumnIndexStart, int tnEntryStart, int tnEntryEnd) {
		// Finds where a new record goes so that rows with equal keys stay together, one level at a
		// time. The first loop looks for the first row whose key at this level matches. The second
		// loop runs to the end of that run. The search then continues one level down within that
		// run. When no row matches, both loops run to the end of the range, so the record goes
		// last in its range. Groups therefore keep the order in which their keys first appeared
		// and are not sorted. For example, with level-0 keys A, A, B, a new A stops at i=0 and
		// j=2, the next level searches rows 0 to 2, and with no further levels the record is
		// inserted at 2.
		int lnEntryEnd = tnEntryEnd;
		// base case, if you run out of group levels to look at
		if ( maGroupKeyColumns != null && tnGroupKeyColumnIndexStart < maGroupKeyColumns.Length ) {
			// find the relevant group that has changed and return the grouper index to break at
			CReportConfigurationReportColumn oGrouper = maGroupKeyColumns[tnGroupKeyColumnIndexStart];
			if ( oGrouper != null ) {
				int i;
				// find the relevant index
				for ( i= tnEntryStart; i < tnEntryEnd; i++ ) {
					// lnEntryEnd ends up one past the last row examined. It is returned only when
					// there are no more levels, so the record is inserted after its matching run.
					lnEntryEnd = i+1;
					// check if the value at that key has changed
					String lsPrevRowValue = (String) ((Hashtable) maEntries[i])[oGrouper.Name];
					String lsNewRowValue = (String) toEntry[oGrouper.Name];
					if ( lsNewRowValue == lsPrevRowValue ) {
						// no more seeking required because we have found the spot to insert the record
						break;
					}
				} // end- for loop
				// find an end bound
				int j;
				// The second loop extends from that match to the end of the run of equal keys, and
				// the next level's search is limited to that run.
				for ( j=i; j < tnEntryEnd; j++) {
					lnEntryEnd = j+1;
					String lsPrevRowValue = (String) ((Hashtable) maEntries[j])[oGrouper.Name];
					String lsNewRowValue = (String) toEntry[oGrouper.Name];
					if ( lsNewRowValue != lsPrevRowValue) {
						// keep seeking until there is a change
						break;
					}
				}
				// seek the setted group levels
				return GetInsertionIndex(toEntry, tnGroupKeyColumnIndexStart + 1, i, j);
			}
		}
		// This is reached when grouping is not configured or every level has been searched. For
		// the top-level call with no group keys it returns tnEntryEnd, which is maEntries.Count,
		// so the record is appended.
		return lnEntryEnd;
	}

	/// <summary>
	/// Add an entry to the report from a <see cref="ALVIVIA, IDataProcessor"/> object
	/// </summary>
	/// <param name="toInputDataProcessor"></param>
	/// <param name="toOutputDataProcessor"></param>
	/// <param name="tsRejectMessage"></param>
	/// <param name="tsIgnoreMessage"></param>
	public void AddEntry (IDataProcessor toInputDataProcessor, IDataProcessor toOutputDataProcessor, string tsRejectMessage, string tsIgnoreMessage, string [] taWarningMessages) {
		LoadReportSettings();
		Hashtable oEntry = new Hashtable(20);
		for ( int i=0; i<moReportSettings.ReportColumn.Length; i++ ) {
			// we only care if the datapath has actually been specified
			CReportConfigurationReportColumn oReportColumn = moReportSettings.ReportColumn[i];
			// Columns with no data path are left out of the record, so they print blank. A column
			// whose direction is neither Input nor Output is also skipped.
			if ( oReportColumn.DataPath != null && oReportColumn.DataPath != String.Empty ) {
				// Index 0 is incoming by decree
				if ( oReportColumn.RecordDirection == eRecordDirection.Input ) {
					// Hashtable.Add throws on a duplicate key, so two columns with the same name
					// and a data path fail here.
					oEntry.Add(oReportColumn.Name, GetDataPathValue(toInputDataProcessor, oReportColumn.DataPath));
				} 
				// Index 1 is outgoing by decree
				if ( oReportColumn.RecordDirection == eRecordDirection.Output ) {
					oEntry.Add(oReportColumn.Name, GetDataPathValue(toOutputDataProcessor, oReportColumn.DataPath));
				} 
			} // end - we're nice people and we allow columns with no datapaths
		} // end - column configuration loop

		AddEntry(oEntry, tsRejectMessage, tsIgnoreMessage, taWarningMessages);

	} // fnc - AddEntry

	/// <summary>
	/// private method that allows us to retrieve values from <see cref="ALVIVIA.IDataProcessor"/> objects
	/// </summary>
	/// <param name="toDataProcessor"></param>
	/// <param name="tsDataPath"></param>
	/// <returns></returns>
	private string GetDataPathValue (IDataProcessor toDataProcessor, string tsDataPath) {
		// A missing processor gives a null value. That value never widens a column and prints as
		// blank.
		if ( toDataProcessor == null ) {
			return null;
		}
		// For fixed-length and delimited processors the first two characters of the path are
		// dropped before the lookup.
		if ( toDataProcessor is CFixedLengthProcessor || toDataProcessor is CDelimitedProcessor ) {
			// The data path must be at least two characters long here, or Substring throws.
			tsDataPath = tsDataPath.Substring(2);
		}
		// HL7 values are unescaped with the processor's own encoding characters. Fixed-length
		// values are trimmed. Other processors' values are returned as they are.
		string sValue = toDataProcessor.Get(tsDataPath);
		if ( toDataProcessor is CHL7Processor )
			return CHL7Processor.UnEscape(toDataProcessor.EncodingCharacters, sValue);
		// Fixed-length values are trimmed of padding so that column widths and group keys are not
		// inflated by it.
		if ( toDataProcessor is CFixedLengthProcessor && sValue != null )
			return sValue.Trim();
		return sValue;
	}

	/// <summary>
	/// Another overloaded version of the add entry method that makes the rejection and ignore fields null
	/// </summary>
	/// <param name="toInputDataProcessor"></param>
	/// <param name="toOutputDataProcessor"></param>
	public void AddEntry (IDataProcessor toInputDataProcessor, IDataProcessor toOutputDataProcessor) {
		AddEntry(toInputDataProcessor, toOutputDataProcessor, null, null, null);
	}

	/// <summary>
	/// Another overloaded version of the add entry method ( no rejection and ignored messages)
	/// </summary>
	/// <param name="toEntry"></param>
	public void AddEntry (Hashtable toEntry) {
		AddEntry(toEntry, null, null, null);
	}

	#region Group Footer Properties
	/// <summary>
	/// Shown in the report header only when it is not null. ClearEntries sets it back to null.
	/// </summary>
	public string BatchId {
		get {
			return msBatchId;
		}
		set {
			msBatchId = value;
		}
	}
	#endregion

	#region Report Private Generation Methods

	/// <summary>
	/// Method that clears all the entries that have been added so far
	/// </summary>
	public void ClearEntries () {
		// The loaded settings, and any column widths widened by earlier records, are kept.
		mbLastTransactionTimeSet = false;
		mtFirstTransactionTime = DateTime.MinValue;
		mtLastTransactionTime = DateTime.MinValue;
		moReportRecordCounter.ResetCounters();
		msBatchId = null;
		
		if ( maEntries != null ) maEntries.Clear();
		if ( maIgnoreMessages != null ) maIgnoreMessages.Clear();
		if ( maRejectMessages != null ) maRejectMessages.Clear();
		if ( maWarningMessages != null ) maWarningMessages.Clear();

		if ( maGroupKeyValues != null ) {
			for ( int i = 0; i < maGroupKeyValues.Length; i ++ ) {
				maGroupKeyValues[i] = null;
			}
		}
	}

	/// <summary>
	/// accessor for the time stamp of the first transaction
	/// </summary>
	public DateTime FirstTransactionTime {
		// AddEntry sets the first transaction time only while it is MinValue, so a value set here
		// stays until ClearEntries.
		get {
			return mtFirstTransactionTime;
		}
		set {
			mtFirstTransactionTime = value;
		}
	}

	/// <summary>
	/// property accessor for the sub footer
	/// </summary>
	public bool IncludeSubFooter {
		get {
			LoadReportSettings();
			// When no settings are loaded this reports true, which means sub-footers are on by
			// default.
			return moReportSettings == null || moReportSettings.IncludeSubFooter;
		}
		// This changes only the settings in memory. A reload after the file is written again
		// replaces them.
		set {
			if ( moReportSettings != null )
				moReportSettings.IncludeSubFooter = value;
		}
	}

	/// <summary>
	/// accessor for the time stamp of the last transaction
	/// </summary>
	public DateTime LastTransactionTime {
		get {
			return mtLastTransactionTime;
		}
		set {
			mtLastTransactionTime = value;
			// From now on AddEntry stops updating the last transaction time.
			mbLastTransactionTimeSet = true;
		}
	}
	public string ReportTitle {
		get {
			LoadReportSettings();
			if ( moReportSettings != null )
				return moReportSettings.ReportTitle;
			
			return null;
		}
		set {
			if ( moReportSettings != null )
				moReportSettings.ReportTitle = value;
		}
	}
	public string ReportDescription {
		get {
			LoadReportSettings();
			if ( moReportSettings != null )
				return moReportSettings.ReportDescription;
			return null;
		}
		set {
			if ( moReportSettings != null )
				moReportSettings.ReportDescription = value;
		}
	}
	public int ColumnPadding {
		get {
			LoadReportSettings();
			if ( moReportSettings != null )
				return moReportSettings.ColumnPadding;
			// This default matches the padding that fitString uses when no settings are loaded.
			return 2;
		}
		set {
			LoadReportSettings();
			if ( moReportSettings != null )
				moReportSettings.ColumnPadding = value;
		}
	}

	/// <summary>
	/// This writes nothing when the configuration path was null. It depends on GenerateReport
	/// having set mnMaximumReportWidth first.
	/// </summary>
	protected void GenerateHeader (int tnRecordType, StreamWriter toStreamWriter) {
		if ( moReportSettings == null ) {
			return;
		}

		LoadReportSettings();
		// Create a string stream for the entire header
		StringBuilder oHeader = new StringBuilder();
		// Generate the header
		oHeader.AppendLine(String.Empty.PadRight(mnMaximumReportWidth, '='));
		// The labels are padded to HeaderWidth. A label longer than that is cut with no padding,
		// so it runs into its value.
		oHeader.AppendFormat("{0}{1}\r\n", fitString("Title:", moReportSettings.HeaderWidth), moReportSettings.ReportTitle);
		oHeader.AppendFormat("{0}{1}\r\n", fitString("Description:", moReportSettings.HeaderWidth), moReportSettings.ReportDescription);
		oHeader.AppendFormat("{0}{1}\r\n", fitString("Time of report:", moReportSettings.HeaderWidth), DateTime.Now.ToString());
		if ( msBatchId != null )
			oHeader.AppendFormat("{0}{1}\r\n", fitString("Batch Id:", moReportSettings.HeaderWidth), msBatchId);

		// The transaction times are printed only when they have been set, whether by AddEntry or
		// through the properties.
		if ( mtFirstTransactionTime != DateTime.MinValue)
			oHeader.AppendFormat("{0}{1}\r\n", fitString("First transaction time:", moReportSettings.HeaderWidth), mtFirstTransactionTime.ToString());
		if ( mtLastTransactionTime != DateTime.MinValue)
			oHeader.AppendFormat("{0}{1}\r\n", fitString("Last transaction time:", moReportSettings.HeaderWidth), mtLastTransactionTime.ToString());

		// Search for the first entry that will be printed
		Hashtable oExampleEntry = null;
		// The first row that passes the filter supplies the values shown in the header, one per
		// column marked IncludeInHeader.
		for ( int i = 0; i < maEntries.Count; i++ ) {
			// A row is shown only when the flag for its category is set in tnRecordType. Each test
			// requires all of that section's bits. The same three tests appear in GenerateBody.
			if ( maIgnoreMessages[i] != null && ( tnRecordType & (int)eReportSection.IgnoredRecords ) != (int)eReportSection.IgnoredRecords ) {
				continue;
			}
			if ( maRejectMessages[i] != null && ( tnRecordType & (int)eReportSection.RejectedRecords ) != (int)eReportSection.RejectedRecords ) {
				continue;
			}
			if ( maRejectMessages[i] == null && maIgnoreMessages[i] == null && ( tnRecordType & (int)eReportSection.ValidRecords ) != (int)eReportSection.ValidRecords ) {
				continue;
			}
			oExampleEntry = maEntries[i] as Hashtable;
			break;
		}

		// Generate report output column headers
		if ( oExampleEntry != null ) {
			for ( int j = 0; j < moReportSettings.ReportColumn.Length; j ++ ) {
				CReportConfigurationReportColumn oColumn= moReportSettings.ReportColumn[j];
				if ( oColumn.IncludeInHeader && oExampleEntry[oColumn.Name] != null ) {
					// Do not include header if there is no information for it
					if ( oColumn.Caption != null && oColumn.Caption != String.Empty )
						oHeader.Append(fitString(oColumn.Caption + ":", moReportSettings.HeaderWidth));
					else 
						oHeader.Append(fitString(oColumn.Name + ":", moReportSettings.HeaderWidth));
					// The header value is fitted to the column's data width, not to HeaderWidth.
					oHeader.AppendFormat("{0}\r\n", fitString(oExampleEntry[oColumn.Name] as String, oColumn.MaxWidth));
				}
			} // end - for
		} // end - if
		oHeader.AppendLine(String.Empty.PadRight(mnMaximumReportWidth, '='));
		oHeader.AppendLine();
		
		toStreamWriter.Write(oHeader.ToString());
	}

	///<summary>
	/// Prints out a sub header when a new group is reached
	/// </summary>
	/// <returns>returns true is the sub-header has printed out some values and false if it has not</returns>
	protected bool GenerateSubHeader (Hashtable toEntry, StringBuilder toStringStream, out int tnMinGroupIndex) {
		LoadReportSettings();
		bool lbMassChange = false;
		// Int32.MaxValue coming back means no level changed on this row.
		tnMinGroupIndex = Int32.MaxValue;
		if ( maGroupKeyColumns != null ) {
			// Generate one sub header entry for each of the items in the group key columns
			for ( int i = 0; i < maGroupKeyColumns.Length; i++ ) {
				// Every level from 1 up to the highest grouping index has a group key column; the
				// settings are refused without one.
				String lsGroupKeyColumnName = maGroupKeyColumns[i].Name;
				// Keys are compared with string ==, which compares by value. A null key on the new
				// row therefore counts as a change when the stored value is not null.
				if ( maGroupKeyValues[i] == null || maGroupKeyValues[i] != (string) toEntry[lsGroupKeyColumnName] ) {
					maGroupKeyValues[i] = toEntry[lsGroupKeyColumnName] as String;
					// Only the first, outermost level that changed is reported back, and that
					// level sets how far the sub-footers unwind.
					if ( tnMinGroupIndex == Int32.MaxValue ) {
						tnMinGroupIndex = i;
					}
					// When a group changes, every deeper level is cleared, so each inner
					// sub-header prints again under the new outer group.
					for (int j = i+1; j < maGroupKeyColumns.Length; j++)
						maGroupKeyValues[j] = null;
					lbMassChange = true;
					if ( maGroupKeyColumns[i].IsReported ) {
						if ( maGroupKeyColumns[i].Caption != null && maGroupKeyColumns[i].Caption != String.Empty ) {
							toStringStream.Append(maGroupKeyColumns[i].Caption);
						} else {
							toStringStream.Append(lsGroupKeyColumnName);
						}
						toStringStream.AppendFormat(":  {0}", fitString(toEntry[lsGroupKeyColumnName] as String, maGroupKeyColumns[i].MaxWidth));
					}
					if ( maGroupColumns[i] != null ) {
						ArrayList oGroupColumns = maGroupColumns[i];
						for ( int k = 0; k < oGroupColumns.Count; k ++) {
							CReportConfigurationReportColumn oGroupColumn = (CReportConfigurationReportColumn) oGroupColumns[k];
							if ( oGroupColumn.IsReported ) {
								if ( oGroupColumn.Caption != null && oGroupColumn.Caption != String.Empty )
									toStringStream.Append(oGroupColumn.Caption);
								else
									toStringStream.Append(oGroupColumn.Name);
								toStringStream.AppendFormat(": {0}", fitString(toEntry[oGroupColumn.Name] as String, oGroupColumn.MaxWidth));
							}
						}
					}
					toStringStream.AppendLine();
				} // end - different column
			} // end - column iteration loop
		} // end - if the grouping was configured
		return lbMassChange;
	} // generate sub headers

	/// <summary>
	/// Method that will produce a sub footer 
	/// </summary>
	/// <param name="toStringStream"></param>
	/// <param name="toEntry"></param>
	/// <param name="tnMinGroupLevelIndex"></param>
	protected void GenerateSubFooter (int tnRecordType, StringBuilder toStringStream, Hashtable toEntry, int tnMinGroupLevelIndex) {
		LoadReportSettings();
		// insert some blank lines so that we at least 2 linesp[acing after any columns
		if ( ! IncludeSubFooter ) {
			// With sub-footers turned off, two blank lines are put ahead of the new sub-header, so
			// groups stay visually apart.
			toStringStream.Insert(0, "\r\n\r\n");
			return;
		}
		StringBuilder oStringStream = new StringBuilder();
		oStringStream.AppendLine();
		// Footers run from the innermost level out to the level that broke, so a break at level 0
		// with three levels writes summaries for levels 2, 1 and 0, in that order.
		for ( int i = maGroupKeyColumns.Length-1; i >= tnMinGroupLevelIndex; i -- ) {
			CReportConfigurationReportColumn oGroupKey = maGroupKeyColumns[i];
			oStringStream.Append("Summary for ");
			if ( oGroupKey.IsReported ) {
				if ( oGroupKey.Caption != null && oGroupKey.Caption != String.Empty )
					oStringStream.Append(oGroupKey.Caption);
				else
					oStringStream.Append(oGroupKey.Name);
				oStringStream.AppendFormat(":  {0}\r\n", toEntry[oGroupKey.Name] as String);
			} else {
				// show the value from the most major group key column
				ArrayList oReportGroupColumns = maGroupColumns[i];
				for ( int j = 0; oReportGroupColumns != null && j < oReportGroupColumns.Count; j ++ ) {
					CReportConfigurationReportColumn oReportGroupColumn = (CReportConfigurationReportColumn) oReportGroupColumns[j];
					if ( oReportGroupColumn.IsReported ) {
						if ( oReportGroupColumn.Caption != null && oReportGroupColumn.Caption != String.Empty )
							oStringStream.Append(oReportGroupColumn.Caption);
						else
							oStringStream.Append(oReportGroupColumn.Name);
						oStringStream.AppendFormat(":  {0}\r\n", toEntry[oReportGroupColumn.Name] as String);
						break;
					}
				}
			}
			// The counter at this level is written and then reset, so each level's summary covers
			// only the rows printed since its last footer.
			maSubFooterCounters[i].WriteCounters(tnRecordType, oStringStream);
			maSubFooterCounters[i].ResetCounters();
			oStringStream.AppendLine();
		}
		oStringStream.AppendLine();
		// The footer is inserted at the front of the buffer that already holds the new group's
		// sub-header, so the old group's summary comes out before the new group's heading.
		toStringStream.Insert(0, oStringStream.ToString());
	}

	/// <summary>
	/// Method that generates the column header for the table of data below
	/// </summary>
	/// <param name="toStringStream"></param>
	protected void GenerateColumnHeader (StringBuilder toStringStream) {
		LoadReportSettings();
		// The rules span the full report width, which is at least 100 characters.
		toStringStream.AppendLine(String.Empty.PadRight(mnMaximumReportWidth, '-'));
		for ( int i = 0; i < moReportSettings.ReportColumn.Length; i++ ) {
			CReportConfigurationReportColumn oReportColumn = moReportSettings.ReportColumn[i];
			// ignore group columns for main html header as this will be directly preceeded by information from the sub-header
			if ( oReportColumn.GroupingIndex == 0 && oReportColumn.IsReported ) {
				string sColumnHeader = oReportColumn.Name;
				if ( oReportColumn.Caption != null && oReportColumn.Caption != string.Empty ) {
					sColumnHeader = oReportColumn.Caption;
				}
				toStringStream.Append(fitString(sColumnHeader, oReportColumn.MaxWidth));
			}
		}
		toStringStream.AppendLine();
		toStringStream.AppendLine(String.Empty.PadRight(mnMaximumReportWidth, '-'));
	}

	/// <summary>
	/// method that generates the main body of the report
	/// </summary>
	/// <param name="toReportWriter"></param>
	protected void GenerateBody ( int tnRecordType, StreamWriter toReportWriter ) {
		LoadReportSettings();

		// There is no need to go on with this if we have nothing to log - this method might be called 
		// from a (foreach line) loop which is expecting zero log entries
		if ( maEntries == null || maEntries.Count == 0 ) 
			return;

		// Create a string stream that is going to hold the body of the report
		StringBuilder oReportBodyStringStream = new StringBuilder();

		// Generate the report rows one at a time
		moReportRecordCounter.ResetCounters();
		// Every report starts its groups afresh, so its first group gets its sub-header.
		if ( maGroupKeyValues != null ) Array.Clear(maGroupKeyValues, 0, maGroupKeyValues.Length);
		int lnLoopCount = 0;
		// This stays -1 until the first printed row. A footer cannot be produced before then
		// because the printed count is still zero.
		int lnLastPrintedRow = -1;
		
		// Generate the report of all of the rows in our entry collection
		for ( int i = 0; i < maEntries.Count; i++ ) {
			// The total counts every stored row, filtered ones too, and it is counted before the
			// filters below.
			moReportRecordCounter.TotalRecordCount++;
			if ( maIgnoreMessages[i] != null && ( tnRecordType & (int)eReportSection.IgnoredRecords ) != (int)eReportSection.IgnoredRecords ) {
				continue;
			}
			if ( maRejectMessages[i] != null && ( tnRecordType & (int)eReportSection.RejectedRecords ) != (int)eReportSection.RejectedRecords ) {
				continue;
			}
			if ( maRejectMessages[i] == null && maIgnoreMessages[i] == null && ( tnRecordType & (int)eReportSection.ValidRecords ) != (int)eReportSection.ValidRecords ) {
				continue;
			}
			// Each printed row is built in its own buffer and written before the next row. With
			// AutoFlush set, the file therefore grows row by row.
			oReportBodyStringStream = new StringBuilder();

			// create a sub header/footer
			Hashtable oEntry = maEntries[i] as Hashtable;

			int lnMinGroupBreakLevel = Int32.MaxValue;

			// print a new header each time you see a new group break since we maintain a sorted order
			bool lbMassChange = GenerateSubHeader(maEntries[i] as Hashtable, oReportBodyStringStream, out lnMinGroupBreakLevel);

			// only insert the footer if we are currently printing something and we run into a major group break
			if ( lnMinGroupBreakLevel != Int32.MaxValue && moReportRecordCounter.PrintedRecordCount(tnRecordType) != 0) {
				// The last printed row supplies the values of the group that just ended, not a
				// row between them that was filtered out of this section.
				GenerateSubFooter(tnRecordType, oReportBodyStringStream, maEntries[lnLastPrintedRow] as Hashtable, lnMinGroupBreakLevel);
			}
			lnLastPrintedRow = i;

			// always regenerate the column header after you put out a footer
			if ( lbMassChange  || moReportRecordCounter.PrintedRecordCount(tnRecordType) == 0 ) {
				// The column header is written again after every group change and before the first
				// printed row.
				GenerateColumnHeader(oReportBodyStringStream);
			}

			// Output group level 0 data 
			for ( int j = 0; j < moReportSettings.ReportColumn.Length; j++ ) {
				CReportConfigurationReportColumn oColumn= moReportSettings.ReportColumn[j];
				if ( oColumn.IsReported == true && oColumn.GroupingIndex == 0 ) {
					string lsOutputValue;
					// Do not include group key column because we will print it at a group footer level
					if ( oEntry[oColumn.Name] == null || oEntry[oColumn.Name].ToString() == String.Empty ) {
						lsOutputValue = String.Empty;
					} else {
						switch ( oColumn.DataType ) {
							case eReportDataType.DateTime : 
								// DateTime columns take a boxed DateTime or, as values built
								// from data paths are, a string that converts to one.
								DateTime oDateTime = Convert.ToDateTime(oEntry[oColumn.Name]);
								// Conversion uses the current culture. A string that cannot be
								// converted throws FormatException, which ends report generation
								// partway through the file. A null FormatString gives the type's
								// default format.
								lsOutputValue = oDateTime.ToString(oColumn.FormatString);
								break;
							case eReportDataType.Float :
								float fSingle = Convert.ToSingle(oEntry[oColumn.Name]);
								lsOutputValue = fSingle.ToString(oColumn.FormatString);
								break;
							case eReportDataType.Boolean :
								// Boolean columns always print Yes or No, whatever FormatString
								// holds.
								lsOutputValue = Convert.ToBoolean(oEntry[oColumn.Name]) ? "Yes" : "No";
								break;
							case eReportDataType.Int : 
								int lnValue = Convert.ToInt32(oEntry[oColumn.Name]);
								lsOutputValue = lnValue.ToString(oColumn.FormatString);
								break;
							default:
								lsOutputValue = oEntry[oColumn.Name].ToString();
								break;
						}
					}
					oReportBodyStringStream.Append(fitString(lsOutputValue, oColumn.MaxWidth));
				} // end - if
			} // end - loop

			oReportBodyStringStream.AppendLine();

			// Add update timestamp call back so that the calling program can keep it's lock info up to date
			if ( mdUpdateTimestampDelegate != null && lnLoopCount == 100 ) {
				// The result of DynamicInvoke is converted with Convert.ToBoolean, so a null
				// return reads as false and generation carries on.
				if ( Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null)) ) {
					throw new CIFLException(eALVIVIAMessageCode.ProcessingStatusLevelUpdateFailed, "Report Generation");
				}
				lnLoopCount = 0;
			} else {
				lnLoopCount ++;
			}

			// If we have an ignore message append that to the end of the report - it is better to append this message so that it is
			// not confused with a report value
			if ( maIgnoreMessages[i] != null ) {
				oReportBodyStringStream.AppendFormat("\t***Ignored: {0}\r\n", maIgnoreMessages[i]);
				moReportRecordCounter.IgnoredRecordCount ++;
				if ( maSubFooterCounters != null) {
					for ( int j = 0; j < maSubFooterCounters.Length; j ++ ) {
						// Sub-footer counters are created on first use here, so a level's counter
						// stays null until a record has been printed at that level.
						if ( maSubFooterCounters[j] == null )
							maSubFooterCounters[j] = new CRecordCounter();
						maSubFooterCounters[j].IgnoredRecordCount ++;
					}
				}
			} else if ( maRejectMessages[i] != null) {
				oReportBodyStringStream.AppendFormat("\t***Rejected: {0}\r\n", maRejectMessages[i]);
				moReportRecordCounter.RejectedRecordCount ++;
				if ( maSubFooterCounters != null) {
					for ( int j = 0; j < maSubFooterCounters.Length; j ++ ) {
						// Every group level counts each printed rejected record, so every level's
						// footer shows the same record under its own group.
						if ( maSubFooterCounters[j] == null )
							maSubFooterCounters[j] = new CRecordCounter();
						maSubFooterCounters[j].RejectedRecordCount ++;
					}
				}
			} else {
				moReportRecordCounter.GoodRecordCount ++;
				if ( maSubFooterCounters != null) {
					for ( int j = 0; j < maSubFooterCounters.Length; j ++ ) {
						if ( maSubFooterCounters[j] == null )
							maSubFooterCounters[j] = new CRecordCounter();
						maSubFooterCounters[j].GoodRecordCount ++;
					}
				}
			}

			// Warnings come after the ignored or rejected line. Null and empty warning strings are
			// skipped.
			if ( maWarningMessages[i] != null ) {
				string [] sWarnings = (string []) maWarningMessages[i];
				foreach ( string sWarning in sWarnings ) {
					if ( sWarning != null && sWarning != string.Empty ) {
						oReportBodyStringStream.AppendFormat("\t***Warning: {0}\r\n", sWarning);
					}
				}
			}

			// update the count on the different types of messages
			if ( maSubFooterCounters != null) {
				for ( int j = 0; j < maSubFooterCounters.Length; j ++ ) {
					if ( maSubFooterCounters[j] == null )
						maSubFooterCounters[j] = new CRecordCounter();
					maSubFooterCounters[j].TotalRecordCount ++;
				}
			}

			bool isLastRowInSetOfPrintedRows = false;
			// A row is the last printed row when it is the final entry, or when every later entry
			// is excluded by the record-type filter.
			if ( i == maEntries.Count-1) {
				isLastRowInSetOfPrintedRows = true;
			} else {
				isLastRowInSetOfPrintedRows = false;
				bool lbMorePrintedRows = false;
				for ( int j = i+1; j < maEntries.Count; j ++ ) {
					// See if the next set of rows will also be printed - if so it is not the last
					// line of the group
					if ( maIgnoreMessages[j] != null && ( tnRecordType & (int)eReportSection.IgnoredRecords ) != (int)eReportSection.IgnoredRecords ) {
						continue;
					}
					if ( maRejectMessages[j] != null && ( tnRecordType & (int)eReportSection.RejectedRecords ) != (int)eReportSection.RejectedRecords ) {
						continue;
					}
					if ( maRejectMessages[j] == null && maIgnoreMessages[j] == null && ( tnRecordType & (int)eReportSection.ValidRecords ) != (int)eReportSection.ValidRecords ) {
						continue;
					}
					lbMorePrintedRows = true;
					break;
				}
				if ( ! lbMorePrintedRows )
					isLastRowInSetOfPrintedRows = true;
			}

			// If this is the last report row put out a footer
			if ( isLastRowInSetOfPrintedRows && maGroupKeyColumns != null && maGroupKeyColumns.Length > 0 ) {
				StringBuilder oFooterStream = new StringBuilder();
				GenerateSubFooter(tnRecordType, oFooterStream, maEntries[i] as Hashtable, 0);
				// The footer is appended after the row, not inserted ahead of it as it is on a
				// group change.
				oReportBodyStringStream.Append(oFooterStream);
			}
			toReportWriter.Write(oReportBodyStringStream.ToString());
		} // end - for each message loop foreach message
	}

	/// <summary>
	/// Method that generates the footer of the report message. This contains summary statistics on the 
	/// transaction
	/// </summary>
	/// <param name="toReportWriter"></param>
	protected void GenerateFooter (int tnRecordType, StreamWriter toStreamWriter ) {
		LoadReportSettings();
		// Create the footer
		StringBuilder oFooter = new StringBuilder();
		oFooter.AppendLine();
		oFooter.AppendFormat("***********Report Summary*******************\r\n");
		// These are the whole-report counts filled during GenerateBody.
		moReportRecordCounter.WriteCounters(tnRecordType, oFooter);
		oFooter.AppendLine();
		oFooter.AppendLine("[END OF REPORT]");
		// Write the footer
		toStreamWriter.Write(oFooter.ToString());
	}

	/// <summary>
	/// Method that generates a report based on the file path that was passed in and all of 
	/// the entries that have been added to this reporting object.
	/// </summary>
	/// <param name="tsReportFilePath">File path where the newly generated report 
	/// should be written</param>
	public void GenerateReport(int tnRecordType, string tsReportFilePath ) {
		// There is no need to print the report if there are no messages to show
		if ( maEntries == null || maEntries.Count == 0 ) {
			return ;
		}
		LoadReportSettings();
		// Find the maximum size of this report
		mnMaximumReportWidth = 0;
		for(int i=0;i<moReportSettings.ReportColumn.Length;i++) {
			if ( moReportSettings.ReportColumn[i].IsReported && moReportSettings.ReportColumn[i].GroupingIndex == 0 ) {
				mnMaximumReportWidth += moReportSettings.ReportColumn[i].MaxWidth + moReportSettings.ColumnPadding;
			}
		}

		// Make sure the report width is at least 100 chars wide
		if ( mnMaximumReportWidth < 100 ) {
			mnMaximumReportWidth = 100;
		}

		// Open a stream writer for the specified file
		using ( StreamWriter oReportWriter = new StreamWriter(tsReportFilePath, false) ) {
			// Ensure that we write to the file as soon as possible
			oReportWriter.AutoFlush = true;

			// Generate the report sections
			GenerateHeader(tnRecordType, oReportWriter);
			GenerateBody(tnRecordType, oReportWriter);
			GenerateFooter(tnRecordType, oReportWriter);
		}
	}
	#endregion

	#region Report Final Summary Properties
	/// <summary>
	/// Property on the number of good records the report consists of
	/// </summary>
	public int GoodRecordCount {
		get {
			return moReportRecordCounter.GoodRecordCount;
		}
	}
	
	/// <summary>
	/// Property on the number of rejected records the report consists of
	/// </summary>
	public int RejectedRecordCount {
		get {
			return moReportRecordCounter.RejectedRecordCount;
		}
	}

	/// <summary>
	/// Property on the number of ignored records the report consists of
	/// </summary>
	public int IgnoredRecordCount {
		get {
			return moReportRecordCounter.IgnoredRecordCount;
		}
	}

	/// <summary>
	/// Property on the total number of records this report consists of
	/// </summary>
	public int TotalRecordCount {
		get {
			// This is every stored row seen by the last GenerateBody run, filtered rows included.
			// It can be larger than the "Total records" line in the footer, which counts only
			// printed rows. All four count properties stay zero until a report body has been
			// generated, and each report resets them.
			return moReportRecordCounter.TotalRecordCount;
		}
	}
	#endregion

	#region Private Formatting functions
	/// <summary>
	/// Function used to format the string to fit inside a field by trimming 
	/// the side of string too wide or supplementing the end of the string with space
	/// to fit within the field
	/// </summary>
	/// <param name="tsString">String to format</param>
	/// <param name="tnWidth">Width of field</param>
	/// <returns>Trimmed or padded string that fits in width </returns>
	private string fitString(string tsString, int tnWidth ) {
		int lnColumnPadding = 2;
		if ( moReportSettings != null ) {
			lnColumnPadding = moReportSettings.ColumnPadding;
		}
		// A null value gives a blank field of width plus padding. A value that is too long is cut
		// to exactly the width with no padding, so it runs straight into the next column.
		if ( tsString == null ) {
			// For example, with width 5 and padding 2, "abc" becomes "abc" followed by four spaces
			// (7 characters), while "abcdefg" becomes "abcde".
			return String.Empty.PadRight(tnWidth + lnColumnPadding);
		} else if ( tsString.Length > tnWidth ) {
			return tsString.Substring(0, tnWidth);
		} else {
			return tsString.PadRight(tnWidth + lnColumnPadding);
		}
	}
	#endregion
}

	/// <summary>
	/// converts the counters into orderly text format
	/// </summary>
	class CRecordCounter {
		#region Public counter fields
		int mnGoodRecordCount = 0;
		internal int GoodRecordCount {
			get {
				return mnGoodRecordCount;
			}
			set {
				mnGoodRecordCount = value;
			}
		}

		int mnTotalRecordCount = 0;
		internal int TotalRecordCount {
			get {
				return mnTotalRecordCount;
			}
			set {
				mnTotalRecordCount = value;
			}
		}

		int mnRejectedRecordCount = 0;
		internal int RejectedRecordCount {
			get {
				return mnRejectedRecordCount;
			}
			set {
				mnRejectedRecordCount = value;
			}
		}

		int mnIgnoredRecordCount = 0;
		internal int IgnoredRecordCount {
			get {
				return mnIgnoredRecordCount;
			}
			set {
				mnIgnoredRecordCount = value;
			}
		}
		#endregion

		/// <summary>
		/// converts the object into a formatted output by writing all the values to the StringBuilder Object
		/// </summary>
		/// <param name="toStringStream">the StringBuilder object that will be written to </param>
		internal void WriteCounters(int tnRecordType, StringBuilder toStringStream) {
			// Don't print certain counters unless we have to
			if ( ( tnRecordType & (int)eReportSection.ValidRecords ) == (int)eReportSection.ValidRecords ) {
				toStringStream.AppendFormat("{0}\t:\t{1}\r\n", "Valid records", mnGoodRecordCount);
			}
			if ( ( tnRecordType & (int)eReportSection.RejectedRecords ) == (int)eReportSection.RejectedRecords ) {
				// This label has no tab before the colon, unlike the other counter lines.
				toStringStream.AppendFormat("{0}:\t{1}\r\n", "Rejected records", mnRejectedRecordCount);
			}
			if ( ( tnRecordType & (int)eReportSection.IgnoredRecords ) == (int)eReportSection.IgnoredRecords ) {
				toStringStream.AppendFormat("{0}\t:\t{1}\r\n", "Ignored records", mnIgnoredRecordCount);
			}
			// always print the total row records count
			toStringStream.AppendFormat("{0}\t:\t{1}\r\n", "Total records", PrintedRecordCount(tnRecordType));
		}

		/// <summary>
		/// counts the total number of printed records
		/// </summary>
		/// <param name="tnFlags"></param>
		/// <returns></returns>
		internal int PrintedRecordCount(int tnRecordType) {
			int lnPrintedRecordCount = 0;
			if ( ( tnRecordType & (int)eReportSection.ValidRecords ) == (int)eReportSection.ValidRecords ) {
				lnPrintedRecordCount += mnGoodRecordCount;
			}
			if ( ( tnRecordType & (int)eReportSection.RejectedRecords ) == (int)eReportSection.RejectedRecords ) {
				lnPrintedRecordCount += mnRejectedRecordCount;
			}
			if ( ( tnRecordType & (int)eReportSection.IgnoredRecords ) == (int)eReportSection.IgnoredRecords ) {
				lnPrintedRecordCount += mnIgnoredRecordCount;
			}

			return lnPrintedRecordCount;
		}

		/// <summary>
		/// resets all the counters in this object
		/// </summary>
		internal void ResetCounters() {
			mnGoodRecordCount = 0;
			mnRejectedRecordCount = 0;
			mnIgnoredRecordCount = 0;
			mnTotalRecordCount = 0;
		}
	}
}
