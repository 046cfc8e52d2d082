using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Splits a batch file into groups keyed by field values or a custom key. DiskGroup writes one
	/// file per group under NodePath. MemoryGroup keeps the lines in memory.
	/// </summary>
	public class CBatchGrouper
	{
		private string msNodePath;
		//moved out of method level so that it does not get initialized over and over
		//see http://www.devsource.com/c/print/0,,10381_3375601,00.html
		ArrayList maGroups = new ArrayList();
    
		/// <summary>
		/// Threshold in ASCII bytes of buffered records. Once it is exceeded, DiskGroup appends the
		/// buffer to the group files and starts counting again.
		/// </summary>
		private int mnMaxMemoryInGroupBeforeDump2Disk = 5000000;  //another 50000 to hold system variables --> may be tune to a better level
		/// <summary>
		/// Used to read the field paths only when no group key delegate is set.
		/// </summary>
		private IDataProcessor mIDataProcessor;
		private DCreateGroupKey mdGroupKeyDelegate;
		private Delegate mdUpdateTimestampDelegate;

		#region Constructor(s)

		/// <summary>
		/// Leaves the processor and node path null, so set them through the properties before
		/// grouping.
		/// </summary>
		public CBatchGrouper()
		{
		}

		/// <summary>
		/// NodePath stays null here, so it must be set before calling DiskGroup, which writes under
		/// it.
		/// </summary>
		public CBatchGrouper(IDataProcessor tIDataProcessor) : this(tIDataProcessor, null, null)
		{
		}

		public CBatchGrouper(IDataProcessor tIDataProcessor, String tsNodePath, Delegate tdUpdateTimestampDelegate)
		{
			mIDataProcessor = tIDataProcessor;
			msNodePath = tsNodePath;
			mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
		}

		public CBatchGrouper(String tsEncodingCharacters, eDataProcessorType teDataProcessorName) : this(tsEncodingCharacters, teDataProcessorName, null, null)
		{
		}

		public CBatchGrouper(String tsEncodingCharacters, eDataProcessorType teDataProcessorName, String tsNodePath, Delegate tdUpdateTimestampDelegate)
		{
			mIDataProcessor = CDataProcessorFactory.Make(teDataProcessorName, null, tsEncodingCharacters);
			msNodePath = tsNodePath;
			mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
		}

		#endregion

		#region Properties

		public String NodePath
		{
			get 
			{
				return msNodePath;
			}
			set
			{
				msNodePath = value;
			}
		}

		public IDataProcessor DataProcessor
		{
			get 
			{
				return mIDataProcessor;
			}
			set
			{
				mIDataProcessor = value;
			}
		}

		public DCreateGroupKey GroupKeyDelegate
		{
			get 
			{
				return mdGroupKeyDelegate;
			}
			set
			{
				mdGroupKeyDelegate = value;
			}
		}

		public Delegate UpdateTimestampDelegate
		{
			get 
			{
				return mdUpdateTimestampDelegate;
			}
			set
			{
				mdUpdateTimestampDelegate = value;
			}
		}

		#endregion

		/// <summary>
		/// Returns a map from group key to file path, in order of first appearance. NodePath must
		/// be set, and the file name must have an extension.
		/// </summary>
		public OrderedDictionary DiskGroup(string tsFileName)
		{
			if (tsFileName == null || tsFileName == string.Empty)
			{
				throw new CIFLException(eALVIVIAMessageCode.BATCHGROUPER_FILENAME_NOT_SPECIFIED, "tsFileName");
			}

			OrderedDictionary aGroupList = new OrderedDictionary();
			FileInfo oFileInfo = new FileInfo(tsFileName);
			// With no extension, Extension is empty and the Substring below throws.
			string sExt = oFileInfo.Extension;
			// Extension includes the dot, so "in.txt" gives "txt".
			sExt = sExt.Substring(1, sExt.Length - 1);
			string sFileName = oFileInfo.Name;
			// Drops the dot and the extension, so "in.txt" gives "in".
			sFileName = sFileName.Substring(0, sFileName.LastIndexOf(sExt) - 1);

        
			OrderedDictionary aTempDictionary = new OrderedDictionary();
			// Counts the bytes buffered since the last write to disk, and is reset to zero after
			// each dump.
			int nMemoryHold = 0;

			int nGroupNumber = 0;
			if (File.Exists(tsFileName))
			{
				// Group files are opened for append, so leftover "in.*.txt" files from an earlier
				// run must be deleted first or their records would mix in.
				cleanOldFiles(msNodePath, sFileName, sExt);
				//if none of the above non specified then we will have only one group. Copy the file as it is.
				if (mdGroupKeyDelegate == null)
				{
					// With no key delegate and no field paths, the whole file is one group, copied
					// as "in.0.txt" under key "0".
					if (maGroups == null || maGroups.Count == 0)
					{
						string sPath = Path.Combine(msNodePath, string.Format("{0}.0.{1}", sFileName, sExt));
						// File.Copy does not overwrite. cleanOldFiles above has already removed
						// any earlier "in.0.txt".
						File.Copy(tsFileName, sPath);
						aGroupList.Add("0", sPath);

						return aGroupList;
					}
				}

				//the file exists. Now start processing
				using (StreamReader fReader = new StreamReader(tsFileName))
				{
					// Counts non-blank records toward the next progress callback.
					int nTimerCheckUpdate = 1;

					while (fReader.Peek() >= 0)  //check for end of file
					{
						//read a record

						string sRecord = fReader.ReadLine();

						// Blank lines are skipped entirely: they are not grouped, not written and
						// not counted toward the callback.
						if (sRecord.Length > 0)  //some blank records do creep in between
						{

							//group the records
							string sUnescapedRecord = CFunctions.UnEscape(sRecord);

							//call the group key delegate
							string sGroupKey = getGroupKey(sUnescapedRecord);

							// A key seen in an earlier dump keeps its first number, so its later
							// records append to the same file.
							if (!aGroupList.Contains(sGroupKey))
							{
								// Numbering starts at 1 in order of first appearance, e.g.
								// "in.1.txt", so it never clashes with the single-group "0" file.
								nGroupNumber += 1;

								//again storing this temporarily on disk
								aGroupList.Add(sGroupKey, Path.Combine(msNodePath, string.Format("{0}.{1}.{2}", sFileName, nGroupNumber, sExt)));
							}

							// aTempDictionary holds only the records buffered since the last dump.
							// aGroupList keeps every key and its path for the whole run.
							if (!aTempDictionary.Contains(sGroupKey))
							{
								ArrayList aTempList = new ArrayList();
								// The raw line is stored and written; only the key is taken from
								// the unescaped text.
								aTempList.Add(sRecord);
								aTempDictionary.Add(sGroupKey, aTempList);
							}
							else
							{
								(aTempDictionary[sGroupKey] as ArrayList).Add(sRecord);
							}

							// ASCII counts one byte per character, so the threshold is in effect a
							// character count.
							nMemoryHold += System.Text.Encoding.ASCII.GetByteCount(sRecord);

							//>5 MB then dump
							if (nMemoryHold > mnMaxMemoryInGroupBeforeDump2Disk)
							{
								//write to text file and remove the record from the Collection
								write2Files(aTempDictionary, aGroupList);
								// Cleared so the records just written are not written again at the
								// next dump. aGroupList is kept.
								aTempDictionary.Clear();
								nMemoryHold = 0;
							}

							//decrease the tracking counter
							if (mdUpdateTimestampDelegate != null && nTimerCheckUpdate == 50)
							{
								// Called on the 50th non-blank record, then on every 49th after
								// the reset to 1. Returning true aborts grouping, and files
								// written so far stay on disk.
								if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null)) == true)
								{
									//client code returned true. Tells the framework to take a cleanup and shut itself down.
									//should contain only the node name. will be prefixed with the word "SHUTDOWN FROM" on the OC.
									throw new CIFLException(eALVIVIAMessageCode.CLIENTCODE_REQUESTED_FRAMEWORK_SHUTDOWN, "BatchGrouper");
								}
								else
								{
									nTimerCheckUpdate = 1;
								}
							}
							else
							{
								nTimerCheckUpdate += 1;
							}
						}

					}

					//write all the remaining to the file
					//write to text file and remove the record from the Collection
					write2Files(aTempDictionary, aGroupList);
					// The last partial buffer is written here, so every group in the returned list
					// has its file on disk.
					nMemoryHold = 0;
					aTempDictionary.Clear();
				}
			}

			// A missing input file yields an empty list rather than an error.
			return aGroupList;

		}

		/// <summary>
		/// Returns a map from group key to an ArrayList of raw lines. Key "0" holds every line when
		/// neither a key delegate nor field paths are set.
		/// </summary>
		public OrderedDictionary MemoryGroup(string tsFileName)
		{
			if (tsFileName == null || tsFileName == string.Empty)
			{
				throw new CIFLException(eALVIVIAMessageCode.BATCHGROUPER_FILENAME_NOT_SPECIFIED, "tsFileName");
			}

			// Every non-blank line of the file is held here until return, with no size limit.
			OrderedDictionary aGroupList = new OrderedDictionary();

			//-----------------------------------------------------------------------------
			//this is the one which peeks into the file and process
			//call this only once, and it will determine all the grouping for this file.
			//-----------------------------------------------------------------------------
			if (File.Exists(tsFileName))
			{
				using (StreamReader fReader = new StreamReader(tsFileName))
				{
					int nTimerCheckUpdate = 1;

					while (fReader.Peek() >= 0)  //check for end of file
					{
						//read a record
						string inputRecord = fReader.ReadLine();

						if (inputRecord.Length > 0)  //some blank records do creep in between
						{
							//group the records
							string inputRecordUnescaped = CFunctions.UnEscape(inputRecord);
							string sGroupKey;

							// Set up the Record Groups
							if (mdGroupKeyDelegate == null)
							{
								// With neither a delegate nor field paths, every line goes to key
								// "0" and no data processor is needed.
								if (maGroups == null || maGroups.Count == 0)
								{
									//& if none of the above, just put as group "0"
									sGroupKey = "0";
								}
								else
								{
									//create group part of the key 
									sGroupKey = getGroupKey(inputRecordUnescaped);
								}
							}
							else
							{
								//create group part of the key 
								sGroupKey = getGroupKey(inputRecordUnescaped);
							}
                        

							if (!aGroupList.Contains(sGroupKey))
							{
								ArrayList aTempList = new ArrayList();
								aTempList.Add(inputRecord);
								// OrderedDictionary keeps keys in order of first appearance, and
								// each list keeps the lines in file order.
								aGroupList.Add(sGroupKey, aTempList);
							}
							else
							{
								((ArrayList)aGroupList[sGroupKey]).Add(inputRecord);
							}

						}

						//decrease the tracking counter
						if (mdUpdateTimestampDelegate != null && nTimerCheckUpdate == 50)
						{
							// Unlike in DiskGroup, this counter also advances on blank lines.
							if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null)) == true)
							{
								//client code returned true. Tells the framework to take a cleanup and shut itself down.
								//should contain only the node name. will be prefixed with the word "SHUTDOWN FROM" on the OC.
								throw new CIFLException(eALVIVIAMessageCode.CLIENTCODE_REQUESTED_FRAMEWORK_SHUTDOWN, "BatchGrouper");
							}
							else
							{
								nTimerCheckUpdate = 1;
							}
						}
						else
						{
							nTimerCheckUpdate += 1;
						}

					}
				}
			}


			return aGroupList;
		}

    
		/// <summary>
		/// Removes only the field paths. The key delegate, data processor and node path are kept.
		/// </summary>
		public void Clear()
		{

			if (maGroups != null)
			{
				maGroups.Clear();
			}
		}

		/// <summary>
		/// Appends to the field paths, and their order sets the order of parts in the key. Earlier
		/// paths stay until Clear.
		/// </summary>
		public void AddGroup(string[] taDataPath)
		{
			if (taDataPath == null || taDataPath.Length == 0)
			{
				throw new CIFLException(eALVIVIAMessageCode.BATCHGROUPER_PATHSARRAY_NOT_SPECIFIED, "taDataPath");
			}

			// Paths are appended without removing duplicates, so a path added twice contributes
			// two key parts.
			maGroups.AddRange(taDataPath);
		}

		public void AddGroupFromINIFile()
		{
			// Reads [BatchGroup] Group from NODE.INI in NodePath, which must be set first.
			CINIAccessor oINIAccessor = new CINIAccessor(Path.Combine(msNodePath , "NODE.INI"));

			// Adds to any paths already present rather than replacing them.
			string sGroup = oINIAccessor.GetKeyValue("BatchGroup", "Group");

			if (sGroup != null && sGroup != string.Empty)
			{
				// Split on commas only, so surrounding spaces stay part of each path.
				maGroups.AddRange(sGroup.Split(new char[]{','}));
			}
		}


		#region Private Methods

		/// <summary>
		/// The delegate's result wins. Otherwise each path adds "value." or, when absent, "null.":
		/// paths A,B with A="x" and no B give "x.null.". No paths give an empty key.
		/// </summary>
		private string getGroupKey(string tsRecord)
		{
			string sReturn = string.Empty;
			if (mdGroupKeyDelegate != null)
			{
				// The delegate receives the unescaped text, and its result is used as the key
				// exactly as returned.
				sReturn = mdGroupKeyDelegate(tsRecord);
			}
			else
			{
				// Parse must come before Exists and Get, which read the record just parsed.
				mIDataProcessor.Parse(tsRecord);
				// Parts follow the order in which paths were added, so A,B and B,A give different
				// keys for the same record.
				for (int i = 0; i < maGroups.Count; i++)
				{
					if (mIDataProcessor.Exists((string)maGroups[i]))
					{
						sReturn += string.Format("{0}.", mIDataProcessor.Get((string)maGroups[i]));
					}
					else
					{
						sReturn += "null.";
					}
				}
			}
			return sReturn;
		}

		private void write2Files(OrderedDictionary toTempDictionary, OrderedDictionary toGroupList)
		{
			ICollection aTempDictionaryKeys = toTempDictionary.Keys;
			// Keys are copied to an array so index i pairs each key with the list at the same
			// position.
			string[] aMemoryKeyArray = new string[toTempDictionary.Count];

			aTempDictionaryKeys.CopyTo(aMemoryKeyArray, 0);

			//decrease the tracking counter
			int nTimerCheckUpdate = 1;
			for (int i = 0; i < toTempDictionary.Count; i++)
			{
				// The integer indexer of OrderedDictionary returns the value at position i, which
				// matches aMemoryKeyArray[i].
				ArrayList aTempList = toTempDictionary[i] as ArrayList;

				//append to disk
				using (StreamWriter fWriter = new StreamWriter(toGroupList[aMemoryKeyArray[i]].ToString(), true))
				{
					// Each group file is reopened in append mode, so records from earlier dumps
					// for the same key stay in it.
					for(int j = 0; j < aTempList.Count; j++)
					{
						fWriter.WriteLine(aTempList[j]);
					}

					fWriter.Flush();

				}

				//decrease the tracking counter
				if (mdUpdateTimestampDelegate != null && nTimerCheckUpdate == 10)
				{
					if (Convert.ToBoolean(mdUpdateTimestampDelegate.DynamicInvoke(null)) == true)
					{
						//client code returned true. Tells the framework to take a cleanup and shut itself down.
						//should contain only the node name. will be prefixed with the word "SHUTDOWN FROM" on the OC.
						throw new CIFLException(eALVIVIAMessageCode.CLIENTCODE_REQUESTED_FRAMEWORK_SHUTDOWN, "BatchGrouper");
					}
					else
					{
						nTimerCheckUpdate = 1;
					}
				}
				else
				{
					nTimerCheckUpdate += 1;
				}

			}


		}

		private void cleanOldFiles(string tsNodePath, string tsFileName, string tsFileExt)
		{
			//clean only those files which were created
			string[] aDeleteFileArray = Directory.GetFiles(tsNodePath, string.Format("{0}.*.{1}", tsFileName, tsFileExt), SearchOption.TopDirectoryOnly);
			// Only the top directory is searched.
			foreach (string sFile in aDeleteFileArray) File.Delete(sFile);
		}
		#endregion Private Methods
	}
}
