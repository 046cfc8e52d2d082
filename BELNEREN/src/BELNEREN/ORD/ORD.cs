using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.IO;
using BELNEREN.ALVIVIA;

namespace BELNEREN.ORD
{
	/// <summary>
	/// ORD specific functions 
	/// </summary>
	public class ORD:BELNEREN.ALVIVIA.ITranslation
	{
		#region private variables
		private string	msApplicationType	= "ORD";
		private CINIAccessor	moINIAccessor;
		private CFunctions		moFunctions				= null;
		private CReport			moReport				= null;
		/// <summary>
		/// Kept across calls, since it holds a batch's records until AddRecord reports the batch
		/// complete.
		/// </summary>
		private CBatchGenerator	moBatchGenerator		= null;

		private CXMPTranslator moHeaderTranslator				= null;
		private	CXMPTranslator moSubHeaderTranslator			= null;
		CXMPTranslator moLineItemTranslator						= null;
		private string msNodePath								= null;
		private Delegate mdUpdateTimeStamp;

		private Int32 mnISAControlNumberMin						= 0;
		private Int32 mnGSControlNumberMin						= 0;
		private Int32 mnSTControlNumberMin						= 0;

		private CValidateRecord moRejectRecordValidator			= null;
		private CValidateRecord moIgnoreRecordValidator			= null;
		private CXMPTranslator moSubFooterTranslator			= null;
		private CXMPTranslator moFooterTranslator				= null;

		private IDataProcessor moInputDataProcessor;
		string msSegmentEndOfBlock								= null;

		bool mbOnePO2OneFile									= false;
		/// <summary>
		/// Translators keyed by template file name, kept for the life of the instance.
		/// </summary>
		System.Collections.Hashtable moXmpHash					= null;

		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tsNodePath"></param>
		public ORD(string tsNodePath)
		{
			new CPatchInterface(tsNodePath);
		}
		#region ITranslation
		/// <summary>
		/// Implementation of CBaseTranslator.PreProcessRec to extract the batch identifier.
		/// IFS passes single record, itís the implementersí responsibility to concatenate successive records into a complete inbound document before processing.
		/// </summary>
		/// <param name="tsNodePath">IFS passes in the nodeid so the implementation knows which directory contains the node.ini file containing the mapping definition.</param>
		/// <param name="tsRecord">The input string (IFS record type) is passed in and the function returns success or failure indicator</param>
		/// <param name="tsRecordId">Unique record id</param>
		/// <param name="tsAckMessage">The external acknowledgement document is returned to comply with the requirement that some transactions do not require immediate external acknowledgement </param>
		/// <param name="tsBatchId">The batch identifier of the input document is returned to correlate the external acknowledgement with the original input</param>
		/// <param name="tsLogMessage"> A log message is returned </param>
		/// <returns> A log message is returned and an indicating of whether a subsequent acknowledgement is expected </returns>
		public bool GetAck(				string tsNodePath, 
			string tsRecord, 
			string tsRecordId, 	
			out	string tsAckMessage, 
			out	string tsBatchId, 	
			out string tsLogMessage)
		{
			bool lbAck			= false;
			tsAckMessage = tsBatchId = null;
			tsLogMessage			= null;
			msNodePath			= tsNodePath;

			try
			{
				string lsText;
				eRecordType leRecordType	= CUtil.GetIFSRecordType(tsRecord, out lsText);
				// Only a raw message gives a batch id and an acknowledgement. Other known types
				// return false with no log message.
				if(leRecordType == eRecordType.RegenerateBatch || leRecordType == eRecordType.Unknown)
				{
					throw new CInterfaceException(string.Format(ORDMessages.UnsupportedRecordType, leRecordType.ToString(), "GetAck"));
				}
				CheckNodeINIFile(tsNodePath);
				//--------------------------------------------------------
				// PreProcess is when IFS receives a record. At this point, the input record cannot be stored or processed since
				// this is only one record in the File. We have wait until all the records in the same batch arrive and then process
				// them altogether.
				//--------------------------------------------------------
				if(leRecordType == eRecordType.RawMessageData)
				{
					// The processor is replaced on every raw message. The record is unescaped
					// before its tokens are parsed.
					moInputDataProcessor = new CTokenProcessor(CFunctions.UnEscape(lsText));
					if(moInputDataProcessor != null)
					{
						// The batch id is the "pon" token of the unescaped record.
						tsBatchId			= moInputDataProcessor.Get("pon");
					}
					lbAck					= true;
				}
				
			}
			catch(Exception loEx)
			{
				//--------------------------------------------------------
				// In case a CInterfaceException, the message is outside exception  
				//--------------------------------------------------------
				if(loEx is CInterfaceException)
				{
					// A CInterfaceException message is passed on without a prefix. Any other
					// exception gets "E|".
					tsLogMessage	= loEx.Message;
				}
				else
				{
					tsLogMessage	= "E|" + loEx.Message;
				}
				lbAck	= false;
			}
			return lbAck;
		}

		/// <summary>
		/// This function is similar to the TranslateRec method. However, the IFS runtime automatically concatenates all 
		/// Records with like batch ids before invoking this method.
		/// IFS Calls this method only after batch inactivity timeout (the record must be part of a batch and the batch activity timer must expire).
		/// 当IFS接收到一组相同Batch Id的Record数据之后，调用该方法。即当Batch Activity Timer到时之后。
		/// 传入的参数是Batch Id，所以我们可以通过Batch Id找到存储的这批Records。
		/// </summary>
		/// <param name="tsNodePath">IFS passes in the nodeid so the implementation knows which directory contains the node.ini file containing the mapping definition.</param>
		/// <param name="tsRecord">The input string (IFS record type) is passed in and the function returns success or failure indicator</param>
		/// <param name="tsRecordId">Unique record id</param>
		/// <param name="tsBatchId">The batch identifier of the input document is returned to correlate the external acknowledgement with the original input</param>
		/// <param name="taOutRecords"></param>
		/// <param name="taLogMessages"></param>
		/// <param name="tdUpdateTimeStamp"></param>
		/// <returns>The transactional record is returned along with a log message (if success), The function returns success or failure indicator </returns>
		public int ProcessRec(			string tsNodePath,
			string tsRecord, 
			string tsRecordId, 
			string tsBatchId, 	
			out string[] taOutRecords, 	
			out string[] taLogMessages,
			Delegate tdUpdateTimeStamp)
		{
			// The accessor must exist before the format key is read. This call and the read run
			// outside any try, so an exception here reaches the IFS caller rather than becoming
			// log lines.
			CheckNodeINIFile(tsNodePath);
			string lsFormatOutputDataProcessorName = moINIAccessor.GetKeyValue("Format", "OutputDataProcessorName");
			// The match is exact and case-sensitive. A missing key or any other processor name
			// goes to the non-X12 path.
			if(lsFormatOutputDataProcessorName == "CX12Processor")
			{
				return ProcessX12(tsNodePath, tsRecord, tsRecordId, tsBatchId, out taOutRecords, out taLogMessages, tdUpdateTimeStamp);
			}
			else
			{
				return ProcessNotX12(tsNodePath, tsRecord, tsRecordId, tsBatchId, out taOutRecords, out taLogMessages, tdUpdateTimeStamp);
			}
			
		}

		/// <summary>
		/// The IFS runtime may load a node but not yet send any records to it because the record is outside the batch time window bounds. 
		/// Before each node is loaded, the IFS runtime calls this method to ask the node to identify which incoming transaction records it is interested in. 
		/// </summary>
		/// <param name="tsNodeId">IFS passes in the node id so the implementation knows which directory contains the node.ini file containing the mapping definition.</param>
		/// <param name="tsRecord">The input string (IFS record type) is passed in and the function returns success or failure indicator</param>
		/// <param name="tsRecordId">Unique record id</param>
		/// <param name="tsBatchId">Unique batch id</param>
		/// <returns> Indicating the node accepts the transaction </returns>
		public bool FilterRec(		string tsNodeId,
			string tsRecord, 
			string tsRecordId, 
			string tsBatchId)
		{
			// Every record is accepted.
			return true;
		}
		#endregion
		#region private method private void CheckNodeINIFile(string tsNodePath)
		/// <summary>
		/// Create the accessor for node.ini
		/// </summary>
		/// <param name="tsNodePath"></param>
		private void CheckNodeINIFile(string tsNodePath)
		{
			string lsFile = Path.Combine(tsNodePath, "node.ini");
			// The accessor is created once and keeps the first node path it was given. Later calls
			// with another path still read that first node.ini.
			if(moINIAccessor == null)
			{
				moINIAccessor	= new CINIAccessor(lsFile);
			}
		}
		#endregion
		/// <summary>
		/// The instance is built once. A later change to msNodePath does not reach it.
		/// </summary>
		internal CFunctions IFLCFunctions
		{
			get 
			{
				// The instance is created on first use with msNodePath as set by the last GetAck
				// or Process call.
				if(moFunctions == null)
				{
					moFunctions = new CFunctions(msNodePath);
				}
				return moFunctions; 
			}
		}
		/// <summary>
		/// 1. ISAControlNumber
		/// 2. GSControlNumber
		/// 3. STControlNumber
		/// </summary>
		/// <param name="tsNodePath"></param>
		private void CreateProcessINIFile(string tsNodePath)
		{
			string lsFile = Path.Combine(tsNodePath, "process.ini");
			// The file is seeded only when missing. In the X12 path the values seeded are the
			// minimums of node.ini [X12], which the XMPs' GenerateSequenceNumber then counts up
			// from for the ISA, GS and ST control numbers.
			if(!File.Exists(lsFile))
			{
				// The handle from File.Create is closed at once, so the file exists and is free
				// when CINIAccessor opens it.
				using(File.Create(lsFile))
				{ }
				CINIAccessor loINIAccessor		= new CINIAccessor(lsFile);
				// In the non-X12 path these fields are never read from node.ini. They hold 0
				// unless an earlier X12 call on this instance set them.
				loINIAccessor.SetKey("ORDX12", "ISAControlNumber", mnISAControlNumberMin.ToString());
				loINIAccessor.SetKey("ORDX12", "GSControlNumber", mnGSControlNumberMin.ToString());
				loINIAccessor.SetKey("ORDX12", "STControlNumber", mnSTControlNumberMin.ToString());
			}

		}

		/// <summary>
		/// The validator is created lazily here, but both process paths replace it at the start of
		/// each batch.
		/// </summary>
		private eRecordDispositionType CheckRejectRecord(eDataProcessorType teDataProcessorType, string tsEncodingChar, string tsRecord, out string tsValidatFailedMessage)
		{
			if(moRejectRecordValidator == null)
				moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria", teDataProcessorType, tsEncodingChar);
			tsValidatFailedMessage = null;
			return moRejectRecordValidator.ValidateRecord(tsRecord, out tsValidatFailedMessage);
		}

		private eRecordDispositionType CheckIgnoreRecord(eDataProcessorType teDataProcessorType, string tsEncodingChar, string tsRecord, out string tsValidatFailedMessage)
		{
			if(moIgnoreRecordValidator == null)
				moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria", teDataProcessorType, tsEncodingChar);
			tsValidatFailedMessage = null;
			return moIgnoreRecordValidator.ValidateRecord(tsRecord, out tsValidatFailedMessage);
		}

		private void GenerateTranslators(string tsNodePath, Delegate tdUpdateTimeStampDelegate)
		{
			// A missing XMP key leaves that translator null. The header, sub-header and footer
			// translators are checked for null, but the line item translator is used directly.
			// Without LineItemXMP, every valid RA record therefore fails and is logged.
			moHeaderTranslator = GetXmpTranslator("HeaderXMP", tsNodePath, tdUpdateTimeStampDelegate);

			moSubHeaderTranslator = GetXmpTranslator("SubHeaderXMP", tsNodePath, tdUpdateTimeStampDelegate);

			moLineItemTranslator = GetXmpTranslator("LineItemXMP", tsNodePath, tdUpdateTimeStampDelegate);

			moSubFooterTranslator = GetXmpTranslator("SubFooterXMP", tsNodePath, tdUpdateTimeStampDelegate);

			moFooterTranslator = GetXmpTranslator("FooterXMP", tsNodePath, tdUpdateTimeStampDelegate);

		}

		private CXMPTranslator GetXmpTranslator(string tsXmpName, string tsNodePath, Delegate tdUpdateTimeStampDelegate)
		{
			if(moXmpHash == null)
			{
				moXmpHash = new Hashtable(20);
			}
			CXMPTranslator loTranslate = null;
			
			string lsTemplateFileName = moINIAccessor.GetKeyValue("Translation", tsXmpName);
			// A missing or blank key gives a null translator. Templates are cached by file name,
			// so two keys naming the same file share one translator.
			if(lsTemplateFileName != null && lsTemplateFileName.Trim() != "")
			{
				if(moXmpHash.ContainsKey(lsTemplateFileName))
				{
					loTranslate = moXmpHash[lsTemplateFileName] as CXMPTranslator;
				}
				else
				{
					// A cached translator keeps the node path and timestamp delegate of the call
					// that built it. Later calls for the same template do not pass theirs in.
					loTranslate = new CXMPTranslator(lsTemplateFileName, tsNodePath, tdUpdateTimeStampDelegate);
					moXmpHash[lsTemplateFileName] = loTranslate;
				}
			}
			return loTranslate;
		}

		/// <summary>
		/// Processes a batch whose output is not X12.
		/// </summary>
		/// <param name="tsNodePath">The node where this class file is generated</param>
		/// <param name="tsRecord">Input record</param>
		/// <param name="tsRecordId">Record ID</param>
		/// <param name="tsBatchId">Batch ID</param>
		/// <param name="taOutRecords">Output Records</param>
		/// <param name="taLogMessages">Output Log Message</param>
		/// <param name="tdUpdateTimeStamp">Delegate that funciton</param>
		/// <returns></returns>
		private int ProcessNotX12(			string tsNodePath,
			string tsRecord, 
			string tsRecordId, 
			string tsBatchId, 	
			out string[] taOutRecords, 	
			out string[] taLogMessages,
			Delegate tdUpdateTimeStamp)
		{

			string lsTextData								= null;
			bool lbForceStop								= false;
			taOutRecords									= null;
			taLogMessages									= null;
			msNodePath										= tsNodePath;
			mdUpdateTimeStamp								= tdUpdateTimeStamp;
			string lsOutputFileName							= null;
			string lsFilePath;
			string lsMessages;
			ArrayList loOutputRecords						= new ArrayList();
			ArrayList loLogMessages							= new ArrayList();
			ArrayList loBatchLogs							= new ArrayList();
			CRecord loInputRecord = null;
			CRecord loIFSLineItemGenericRecord	= null;
			CRecord loSubHeaderRecord = null;
			CRecord loLineItemTopRecord = null;
			CRecord lo204HeaderRecord = null;
			try
			{
				string lsRecord;
				eRecordType leRecordType			= CUtil.GetIFSRecordType(tsRecord, out lsTextData);
				
				if(leRecordType == eRecordType.Unknown)
				{
					throw new CInterfaceException(string.Format(ORDMessages.UnsupportedRecordType, leRecordType.ToString(), "ProcessRec"));
				}
					
				CheckNodeINIFile(tsNodePath);

				//--------------------------------------------------------
				// After retreive the batch records, Process every record the batch has  
				//--------------------------------------------------------
				CreateProcessINIFile(tsNodePath);

				if(moBatchGenerator == null)
				{
					moBatchGenerator = new CBatchGenerator(msApplicationType, tsNodePath);
				}

				// AddRecord returns null until the batch is complete. Until then this call only
				// stores the record and returns with no output.
				lsFilePath = moBatchGenerator.AddRecord(tsBatchId, tsRecord);
				if(lsFilePath != null)
				{

					// The result is not used further in this method.
					string lsGroupBatchNameKeyPath		= moINIAccessor.GetKeyValue("GroupInBatch", "GroupBatchNameKeyPath", "BEG.3");

					lsOutputFileName			= moINIAccessor.GetKeyValue("GroupInBatch", "GroupBatchFileName", "{0}_{1}.DAT");
					// OnePO2OneFile defaults to "1" when it is missing, so by default the whole
					// batch goes into one file.
					if(moINIAccessor.GetKeyValue("GroupInBatch", "OnePO2OneFile", "1") == "1")
					{
						// This is the only assignment to the flag in the class. Once one batch
						// turns it on, it stays on for every later batch of this instance, even if
						// node.ini later gives OnePO2OneFile another value.
						mbOnePO2OneFile = true;
					}

					// Only this path sets msSegmentEndOfBlock; save2File writes it after every
					// record.
					msSegmentEndOfBlock						= CUtil.ConvertBlockingChars(moINIAccessor.GetKeyValue("BatchEndOfRecord", "OutputDataSegmentEndOfBlock"), Encoding.ASCII);

					// "InputDataEncodingCharacters"
					string lsInputDataEncodingCharacters	= moINIAccessor.GetKeyValue("Format", "InputDataEncodingCharacters");

					// "InputDataProcessorName"
					string lsInputDataProcessorName			= moINIAccessor.GetKeyValue("Format", "InputDataProcessorName");
					// Enum.Parse throws on a missing or unknown processor name. The outer catch
					// then logs the error and returns without output.
					eDataProcessorType leInputDataProcessorType			= (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), lsInputDataProcessorName);
					bool lbReportValid				= false;


					if(moReport == null)
					{
						string lsReportFile				= moINIAccessor.GetKeyValue("Translation", "ReportDefinitionFile");
						if(lsReportFile != null && lsReportFile.Trim() != string.Empty)
						{
							if(Path.IsPathRooted(lsReportFile) == false)
							{
								lsReportFile	= Path.Combine(tsNodePath, lsReportFile);
							}
							// The report is created once per instance, with the delegate of the
							// first call that completes a batch. A relative ReportDefinitionFile
							// is resolved against the node folder.
							moReport		= new CReport(lsReportFile, mdUpdateTimeStamp);
						}
		
					}
					CBatchSorter loBatchSorter;
					// The sorter and grouper are always built with CTokenProcessor, whatever
					// InputDataProcessorName says. Sort and group keys are therefore token names
					// such as "osi".
					loBatchSorter	= new CBatchSorter(string.Empty, eDataProcessorType.CTokenProcessor, tsNodePath, tdUpdateTimeStamp);
					loBatchSorter.AddSortSequenceFromINIFile();

					// When the node.ini gives no sort order, the batch is sorted by osi, then
					// item, both ascending.
					if(loBatchSorter.SortByPath == null || loBatchSorter.SortByPath.Length == 0)
					{
						loBatchSorter.AddSortSequence("osi", eSortOrder.Ascending);
						loBatchSorter.AddSortSequence("item", eSortOrder.Ascending);
					}

					// DiskSort returns the path of the sorted file, and the grouper reads that
					// file in place of the batch file.
					lsFilePath	= loBatchSorter.DiskSort(lsFilePath);

					CBatchGrouper loBatchGrouper;
					loBatchGrouper	= new CBatchGrouper(string.Empty, eDataProcessorType.CTokenProcessor, tsNodePath, tdUpdateTimeStamp);
					loBatchGrouper.AddGroupFromINIFile();

					OrderedDictionary loGroups = new OrderedDictionary();
					
					// The values are group file names, read in the dictionary's insertion order.
					loGroups	= loBatchGrouper.DiskGroup(lsFilePath);
						

					GenerateTranslators(tsNodePath, tdUpdateTimeStamp);

					// The validators are built fresh for each batch, so the lazy creation in
					// CheckRejectRecord and CheckIgnoreRecord does not keep last batch's encoding
					// or processor type.
					moRejectRecordValidator	= new CValidateRecord(tsNodePath, "RejectCriteria", leInputDataProcessorType, lsInputDataEncodingCharacters);
					moIgnoreRecordValidator	= new CValidateRecord(tsNodePath, "IgnoreCriteria", leInputDataProcessorType, lsInputDataEncodingCharacters);

					CRecord lo204RecordLastItem	= null;
					int lnStart = 0;

					foreach(string lsFileName in loGroups.Values)
					{
						// Reset per group so the sub-header and a per-group file name are built from this
						// group's first valid record, and a group with no valid line item is skipped.
						loLineItemTopRecord = null;
						loIFSLineItemGenericRecord = null;
						string lsUnescapedRecord	= null;
						using(StreamReader loReader = new StreamReader(lsFileName))
						{
							int lnCount = 0;
							while((lsRecord = loReader.ReadLine()) != null)
							{
								lnCount++;
								lsUnescapedRecord = CFunctions.UnEscape(lsRecord);
								try
								{
									// A rejected record never reaches the ignore check. When the
									// ignore check does run, its result overwrites lsMessages.
									eRecordDispositionType leResult = CheckRejectRecord(leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord, out lsMessages);
									//------------------------------------------------------------------------
									// if the input config RejectCriteria and input record doesn't match to fail a record then check ignore
									//------------------------------------------------------------------------
									if (leResult == eRecordDispositionType.Valid)
									{
										leResult = CheckIgnoreRecord(leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord, out lsMessages);
										if (leResult == eRecordDispositionType.Ignore)
										{
											loLogMessages.Add("I|" + lsMessages);
										}
									}
									else
									{
										loLogMessages.Add("N|" + lsMessages);
									}
									// One CRecord is created and then re-parsed for every line, so
									// its DataProcessor always holds the current line. The report
									// entries that follow depend on that.
									if(loInputRecord == null)
									{
										loInputRecord = new CRecord(tsRecordId, tsBatchId, leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord);
									}
									else
									{
										loInputRecord.DataProcessor.Parse(lsUnescapedRecord);
									}
		
									if(leResult == eRecordDispositionType.Valid)
									{
										// Only "RA" and "RI" commands are translated. Other valid
										// records are skipped before reaching the report and the
										// 100-record timestamp check.
										if(loInputRecord.DataProcessor.Get("Command").Trim() != "RA" && loInputRecord.DataProcessor.Get("Command").Trim() != "RI") 
										{
											continue;
										}
										// Ignore add '*' line
										if(loInputRecord.DataProcessor.Get("osi").Trim() == "*" || loInputRecord.DataProcessor.Get("item").Trim() == "*END*" )
										{
											continue;
										}
										loIFSLineItemGenericRecord = moLineItemTranslator.Translate(tsRecordId, tsBatchId, lsUnescapedRecord);
										// The output is added before the report entry. If AddEntry
										// then throws, the record is logged as failed but its
										// output stays in the list.
										loOutputRecords.Add(loIFSLineItemGenericRecord.ToString());
									}

									
									if(moReport != null)
									{
										if(leResult == eRecordDispositionType.Reject)
										{
											moReport.AddEntry(loInputRecord.DataProcessor, null, lsMessages, null, null);
											lbReportValid		= true;
										}
										else if(leResult == eRecordDispositionType.Ignore)
										{
											moReport.AddEntry(loInputRecord.DataProcessor, null, null, lsMessages, null);
											lbReportValid		= true;
										}
										else if(leResult == eRecordDispositionType.Valid)
										{
											moReport.AddEntry(loInputRecord.DataProcessor, loIFSLineItemGenericRecord.DataProcessor);
											lbReportValid		= true;
										}
										
									}

									if(leResult == eRecordDispositionType.Valid)
									{
										if(lo204HeaderRecord == null)
										{
											// This deep copy is taken once per batch and later
											// feeds the outer header translator. The later
											// InputRecord is kept by reference and may be reused
											// by the translator.
											lo204HeaderRecord	= moLineItemTranslator.InputRecord.DeepCopy();
										}

										if(loLineItemTopRecord == null)
										{
											loLineItemTopRecord	= moLineItemTranslator.InputRecord.DeepCopy();
										}
										// The last valid record is kept by reference, not copied,
										// for the footer translators.
										lo204RecordLastItem	= moLineItemTranslator.InputRecord;
									}
								}
								catch(Exception loEx)
								{
									// Each failed line adds three log lines: "D|" with the
									// unescaped record, then the message, then "#|" with the stack
									// trace.
									loLogMessages.Add("D|" + lsUnescapedRecord);
									//--------------------------------------------------------
									// In case a CInterfaceException, the message is outside exception  
									//--------------------------------------------------------
									if(loEx is CInterfaceException)
									{
										loLogMessages.Add(loEx.Message);
									}
									else
									{
										loLogMessages.Add("E|" + loEx.Message);
									}
									loLogMessages.Add("#|" + loEx.StackTrace);

									continue;
								}
	
								//------------------------------------------
								// call the update time stamp function after every 100 records parsed (to stop a save during parsing from spoofing)
								//------------------------------------------
								if(lnCount % 100 == 0)
								{
									if(Convert.ToBoolean(tdUpdateTimeStamp.DynamicInvoke(null)))
									{
										lbForceStop	= true;
										// The throw sits outside the per-record try, so the outer
										// catch takes it. That catch drops the output pointers,
										// clears the report entries and cuts the log to two lines.
										// The result is 6: bit 2 for those log lines and bit 4 for
										// the stop.
										throw new CInterfaceException(ORDMessages.AbortReceived);
									}
								}
							}
						}
						//=====================================================
						//	Output
						//=====================================================

						if(loLogMessages.Count > 0)
						{
							taLogMessages		= (string[])loLogMessages.ToArray(typeof(string));
						}
						// Only a group with at least one translated line item produces output. A
						// group of only rejected, ignored or skipped lines writes nothing.
						if(loIFSLineItemGenericRecord != null)
						{
							//------------------------------------------------------------------------
							// Output : generate header and footer when every PO is saved to a file.
							//------------------------------------------------------------------------
							if(moSubHeaderTranslator != null)
							{
								//-------------------------------------------
								// 1. Header
								//-------------------------------------------
								loSubHeaderRecord = moSubHeaderTranslator.Translate(loLineItemTopRecord);
								if(loSubHeaderRecord.ToString() != "")
								{
									// lnStart marks where the current group's records begin in
									// loOutputRecords, so the sub-header lands in front of this
									// group's line items. When several groups share one file, that
									// is not the front of the list.
									loOutputRecords.Insert(lnStart, loSubHeaderRecord.ToString());
								}
							}

							if(moSubFooterTranslator != null)
							{
								//-------------------------------------------
								// 2. Footer
								//-------------------------------------------
								CRecord loX12LastFooterRecord = moSubFooterTranslator.Translate(lo204RecordLastItem);
								if(loX12LastFooterRecord.ToString() != "")
								{
									loOutputRecords.Add(loX12LastFooterRecord.ToString());
								}
							}

							//---------------------------------------------------------------------------------------
							// Every Po is a Set, then per Po, per file.
							//---------------------------------------------------------------------------------------
							lnStart		= loOutputRecords.Count;
							// With mbOnePO2OneFile false, each group gets its own header and
							// footer and its own file. With it true, records pile up across groups
							// and one file is written after the loop.
							if(mbOnePO2OneFile == false)
							{
								//-------------------------------------------
								// 3. Top and last record. transaction, group....
								// Save ever PO to a file and append to FilePointer
								//-------------------------------------------
								generateHeaderAndFooter(lo204HeaderRecord, lo204RecordLastItem, ref loOutputRecords);
	
								//===========================================
								//	Save ever PO to a file
								//	CXMPTranslator.parseDataExpression
								//===========================================
								CXMPTranslator loFileNameParser = new CXMPTranslator("", msNodePath);					
								// loSubHeaderRecord holds the sub-header result of the last group
								// here. The file name template is filled from that record when it
								// exists, and otherwise from the group's first valid input record.
								if(loSubHeaderRecord != null)
								{
									loFileNameParser.InputRecord = loSubHeaderRecord;
								}
								else
								{
									loFileNameParser.InputRecord = loLineItemTopRecord;
								}

								//------------------------------------------------------
								//	Parse the template file name depending on the input record
								//------------------------------------------------------
								string lsParsedTemplateFile = loFileNameParser.parseDataExpression(lsOutputFileName, null, true);
								// An IOException for an out-of-folder name reaches the outer
								// catch, which returns no file pointers. Files already written for
								// earlier groups stay on disk.
								lsParsedTemplateFile = combineInNodePath(tsNodePath, lsParsedTemplateFile);
								//-------------------------------------------
								// 4 Save
								//-------------------------------------------
								save2File(lsParsedTemplateFile, loOutputRecords);

								//--------------------------------------
								// Add back a file pointer
								//--------------------------------------
								loBatchLogs.Add(CUtil.SetIFSRecordType(eRecordType.FilePointer, lsParsedTemplateFile));

								// Create a new array list
								loOutputRecords = new ArrayList();
								// The list is emptied after each per-group file is written, so the
								// next sub-header goes back to index 0.
								lnStart		= 0;
							}
						}
					}

					// In the one-file mode the header and footer wrap the whole batch once. They
					// use the first valid record of the batch and the last valid record seen.
					if(mbOnePO2OneFile ==  true && loOutputRecords.Count > 0)
					{
						generateHeaderAndFooter(lo204HeaderRecord, lo204RecordLastItem, ref loOutputRecords);
					}

					if(loLogMessages.Count > 0)
					{
						taLogMessages	= (string[]) loLogMessages.ToArray(typeof(string));
					}

					//--------------------------------------------------------
					// Generates the report and error log, If the report is valid. 
					// The report must have valid entries to generate it, otherwise
					// it is not generated
					//----------------------------------------------------------
					if(lbReportValid)
					{
						// For batch id 42 the files are ORD.42.rpt with the valid records and
						// ORD.42.err with the rejected and ignored ones, both in the node folder.
						moReport.BatchId		= tsBatchId;
						moReport.GenerateReport((int)eReportSection.ValidRecords, Path.Combine(tsNodePath, string.Format("{0}.{1}.rpt", msApplicationType, tsBatchId)));
						moReport.GenerateReport((int)(eReportSection.RejectedRecords | eReportSection.IgnoredRecords), Path.Combine(tsNodePath, string.Format("{0}.{1}.err", msApplicationType, tsBatchId)));
						// moReport lives across calls. Its entries are cleared after each report,
						// and in the catch after a failure, so they never carry into the next
						// batch.
						moReport.ClearEntries();
					}
					
				}
				// This sits outside the "lsFilePath != null" block. Because mbOnePO2OneFile is a
				// field, it keeps its value from an earlier call, but loOutputRecords is new on
				// each call. A call that adds a record without completing a batch therefore leaves
				// the list empty and skips this.
				if(mbOnePO2OneFile ==  true && loOutputRecords.Count > 0)
				{
					//--------------------------------------
					// Generate the File for a batch.
					//--------------------------------------
					CXMPTranslator loFileNameParser = new CXMPTranslator("", msNodePath);					
					if(loSubHeaderRecord != null)
					{
						loFileNameParser.InputRecord = loSubHeaderRecord;
					}
					else
					{
						// In one-file mode the fallback is the batch's first valid record. The
						// per-group mode falls back to the group's first valid record instead.
						loFileNameParser.InputRecord = lo204HeaderRecord;
					}

					//------------------------------------------------------
					//	Parse the template file name depending on the input record
					//------------------------------------------------------
					string lsParsedTemplateFile = loFileNameParser.parseDataExpression(lsOutputFileName, null, true);
					lsParsedTemplateFile = combineInNodePath(tsNodePath, lsParsedTemplateFile);
					//-------------------------------------------
					// 4 Save
					//-------------------------------------------
					save2File(lsParsedTemplateFile, loOutputRecords);


					// One-file mode returns exactly one file pointer for the whole batch.
					taOutRecords		= new string[1];
					// Output
					taOutRecords[0]		= CUtil.SetIFSRecordType(eRecordType.FilePointer, lsParsedTemplateFile);
				}
				//--------------------------------------
				// When mbOnePO2OneFile is false, the output is FilePointer
				//--------------------------------------
				if(mbOnePO2OneFile == false && loBatchLogs.Count > 0)
				{
					taOutRecords				= (string[])loBatchLogs.ToArray(typeof(string));
				}
				
			}
			catch(Exception loEx)
			{
				// The per-record log lines gathered so far are replaced by the two lines below.
				// Any file already written keeps its content.
				taOutRecords				= null;
				if(moReport != null)
					moReport.ClearEntries();
				//--------------------------------------------------------
				// In case a CInterfaceException, the message is outside exception  
				//--------------------------------------------------------
				if(loEx is CInterfaceException)
				{
					taLogMessages				= new string[]{loEx.Message, "#|" + loEx.StackTrace};
				}
				else
				{
					taLogMessages				= new string[]{"E|" + loEx.Message, "#|" + loEx.StackTrace};
				}
			}
			// Result bits: 1 means output records are present, 2 means log messages are present,
			// and 4 means the run was stopped by the timestamp delegate. For example, file
			// pointers plus logs give 3.
			int lnResult = 0;
			if (taOutRecords != null && taOutRecords.Length > 0)
			{
				lnResult |= 1;
			}
			if (taLogMessages != null && taLogMessages.Length > 0)
			{
				lnResult |= 2;
			}
			if (lbForceStop)
			{
				lnResult |= 4;
			}
			return lnResult;
		}

		/// <summary>
		/// Processes a batch whose output is X12. Each group's valid RA line items are merged into
		/// one set, closed with sub-header, sub-footer and trailers, and written to its own file.
		/// The result bits are the same as in ProcessNotX12.
		/// </summary>
		private int ProcessX12(			string tsNodePath,
			string tsRecord, 
			string tsRecordId, 
			string tsBatchId, 	
			out string[] taOutRecords, 	
			out string[] taLogMessages,
			Delegate tdUpdateTimeStamp)
		{
			string lsTextData								= null;
			bool lbForceStop								= false;
			taOutRecords									= null;
			ArrayList loOutputRecords						= new ArrayList();
			taLogMessages									= null;
			msNodePath										= tsNodePath;
			CRecord loX12TopRecord							= null;
			mdUpdateTimeStamp								= tdUpdateTimeStamp;

			string lsFilePath;

			string lsMessages;
			ArrayList loLogMessages							= new ArrayList();
			try
			{
				string lsRecord;
				//------------------------------------------
				// Decoding record retreived as a string type.
				// CIFSRecordTypeCoder.RecordType
				//------------------------------------------
				eRecordType leRecordType				= CUtil.GetIFSRecordType(tsRecord, out lsTextData);
				if(leRecordType == eRecordType.Unknown)
				{
					throw new CInterfaceException(string.Format(ORDMessages.UnsupportedRecordType, leRecordType.ToString(), "ProcessRec"));
				}
					
				CheckNodeINIFile(tsNodePath);

				//--------------------------------------------------------
				// After retreive the batch records, Process every record the batch has  
				//--------------------------------------------------------

				if(moBatchGenerator == null)
				{
					moBatchGenerator = new CBatchGenerator(msApplicationType, tsNodePath);
				}

				lsFilePath = moBatchGenerator.AddRecord(tsBatchId, tsRecord);
				if(lsFilePath != null)
				{
					mnISAControlNumberMin			= Convert.ToInt32(moINIAccessor.GetKeyValue("X12", "ISAControlNumberMin", "0"));
					mnGSControlNumberMin			= Convert.ToInt32(moINIAccessor.GetKeyValue("X12", "GSControlNumberMin", "0"));
					mnSTControlNumberMin			= Convert.ToInt32(moINIAccessor.GetKeyValue("X12", "STControlNumberMin", "0"));
					// The minimums must be read before this call, since it seeds process.ini from
					// them. Convert.ToInt32 throws on a non-numeric value, and the outer catch
					// logs that as an "E|" line.
					CreateProcessINIFile(tsNodePath);

					string lsOutputFileName			= moINIAccessor.GetKeyValue("GroupInBatch", "GroupBatchFileName", "{0}_{1}.DAT");

					// "InputDataEncodingCharacters"
					string lsInputDataEncodingCharacters	= moINIAccessor.GetKeyValue("Format", "InputDataEncodingCharacters");

					// "InputDataProcessorName"
					string lsInputDataProcessorName			= moINIAccessor.GetKeyValue("Format", "InputDataProcessorName");
					eDataProcessorType leInputDataProcessorType			= (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), lsInputDataProcessorName);
					bool lbReportValid				= false;


					if(moReport == null)
					{
						string lsReportFile				= moINIAccessor.GetKeyValue("Translation", "ReportDefinitionFile");
						if(lsReportFile != null && lsReportFile.Trim() != string.Empty)
						{
							if(Path.IsPathRooted(lsReportFile) == false)
							{
								lsReportFile	= Path.Combine(tsNodePath, lsReportFile);
							}
							moReport		= new CReport(lsReportFile, mdUpdateTimeStamp);
						}
		
					}
					CBatchSorter loBatchSorter;
					loBatchSorter	= new CBatchSorter(string.Empty, eDataProcessorType.CTokenProcessor, tsNodePath, tdUpdateTimeStamp);
					// Unlike the non-X12 path, no default sort order is added when node.ini gives
					// none.
					loBatchSorter.AddSortSequenceFromINIFile();
					
					lsFilePath	= loBatchSorter.DiskSort(lsFilePath);

					CBatchGrouper loBatchGrouper;
					loBatchGrouper	= new CBatchGrouper(string.Empty, eDataProcessorType.CTokenProcessor, tsNodePath, tdUpdateTimeStamp);
					loBatchGrouper.AddGroupFromINIFile();

					OrderedDictionary loOrderedBatches = new OrderedDictionary();
					loOrderedBatches	= loBatchGrouper.DiskGroup(lsFilePath);

					// Create Parser
					GenerateTranslators(tsNodePath, tdUpdateTimeStamp);

					moRejectRecordValidator	= new CValidateRecord(tsNodePath, "RejectCriteria", leInputDataProcessorType, lsInputDataEncodingCharacters);
					moIgnoreRecordValidator	= new CValidateRecord(tsNodePath, "IgnoreCriteria", leInputDataProcessorType, lsInputDataEncodingCharacters);

					CRecord lo204HeaderRecord = null;
					CRecord lo204RecordLastItem	= null;
				
					//--------------------------------------
					// for every batch group
					//--------------------------------------
					foreach(string lsFileName in loOrderedBatches.Values)
					{
						// These are reset per group, so each group forms its own set and its own
						// file.
						CRecord loLastLineItemGenericRecord = null;
						CRecord loHeaderRecord = null;
						string lsUnescapedRecord	= null;
						using(StreamReader loReader = new StreamReader(lsFileName))
						{
							int lnCount = 0;
							//--------------------------------------
							// for every line item
							//--------------------------------------
							while((lsRecord = loReader.ReadLine()) != null)
							{
								lnCount++;
								lsUnescapedRecord = CFunctions.UnEscape(lsRecord);
								try
								{
									eRecordDispositionType leResult = CheckRejectRecord(leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord, out lsMessages);
									//------------------------------------------------------------------------
									// if the input config RejectCriteria and input record doesn't match to fail a record then check ignore
									//------------------------------------------------------------------------
									if (leResult == eRecordDispositionType.Valid)
									{
										leResult = CheckIgnoreRecord(leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord, out lsMessages);
										if (leResult == eRecordDispositionType.Ignore)
										{
											loLogMessages.Add("I|" + lsMessages);
										}
									}
									else
									{
										loLogMessages.Add("N|" + lsMessages);
									}
									if(loX12TopRecord == null)
									{
										loX12TopRecord = new CRecord(tsRecordId, tsBatchId, leInputDataProcessorType, lsInputDataEncodingCharacters, lsUnescapedRecord);
									}
									else
									{
										loX12TopRecord.DataProcessor.Parse(lsUnescapedRecord);
									}
		
									CRecord loIFSLineItemGenericRecord = null;
									if(leResult == eRecordDispositionType.Valid)
									{
										// Only "RA" is translated in the X12 path. This is
										// narrower than the non-X12 path, which also accepts "RI".
										if(loX12TopRecord.DataProcessor.Get("Command").Trim() != "RA") 
										{
											// Only the command is checked in this path, so "*" and
											// "*END*" lines with command RA are still translated.
											continue;
										}
										loIFSLineItemGenericRecord = moLineItemTranslator.Translate(tsRecordId, tsBatchId, lsUnescapedRecord);
									}

									
									if(moReport != null)
									{
										if(leResult == eRecordDispositionType.Reject)
										{
											moReport.AddEntry(loX12TopRecord.DataProcessor, null, lsMessages, null, null);
											lbReportValid		= true;
										}
										else if(leResult == eRecordDispositionType.Ignore)
										{
											moReport.AddEntry(loX12TopRecord.DataProcessor, null, null, lsMessages, null);
											lbReportValid		= true;
										}
										else if(leResult == eRecordDispositionType.Valid)
										{
											moReport.AddEntry(loX12TopRecord.DataProcessor, loIFSLineItemGenericRecord.DataProcessor);
											lbReportValid		= true;
										}
										
									}

									if(leResult == eRecordDispositionType.Valid)
									{
										if(lo204HeaderRecord == null)
										{
											lo204HeaderRecord	= moLineItemTranslator.InputRecord.DeepCopy();
										}

										if(loHeaderRecord == null)
										{
											loHeaderRecord	= moLineItemTranslator.InputRecord.DeepCopy();
										}
										lo204RecordLastItem	= moLineItemTranslator.InputRecord;

										//----------------------------------------------------------------------
										// Merge the Translated Records of the group into one big record.
										// The TMP is removed in any case.
										//----------------------------------------------------------------------
										loIFSLineItemGenericRecord.DataProcessor.Remove("TMP");

										// The first valid line item is deep-copied as the base of
										// the set. Later items are appended to it, so one group
										// becomes one X12 record.
										if(loLastLineItemGenericRecord == null)
										{

											loLastLineItemGenericRecord	= loIFSLineItemGenericRecord.DeepCopy();
										}
										else
										{
											loLastLineItemGenericRecord.DataProcessor.Append(loIFSLineItemGenericRecord.DataProcessor.ToString());
										}
									}
								}
								catch(Exception loEx)
								{
									loLogMessages.Add("D|" + lsUnescapedRecord);
									//--------------------------------------------------------
									// In case a CInterfaceException, the message is outside exception  
									//--------------------------------------------------------
									if(loEx is CInterfaceException)
									{
										loLogMessages.Add(loEx.Message);
									}
									else
									{
										loLogMessages.Add("E|" + loEx.Message);
									}
									loLogMessages.Add("#|" + loEx.StackTrace);

									continue;
								}
	
								//------------------------------------------
								// call the update time stamp function after every 100 records parsed (to stop a save during parsing from spoofing)
								//------------------------------------------
								if(lnCount % 100 == 0)
								{
									if(Convert.ToBoolean(tdUpdateTimeStamp.DynamicInvoke(null)))
									{
										lbForceStop	= true;
										throw new CInterfaceException(ORDMessages.AbortReceived);
									}
								}
							}
						}
						if(loLogMessages.Count > 0)
						{
							taLogMessages		= (string[])loLogMessages.ToArray(typeof(string));
						}
						if(loLastLineItemGenericRecord != null)
						{
							if(moSubHeaderTranslator != null)
							{
								//-------------------------------------------
								// 1. Header
								//-------------------------------------------
								CRecord loX12HeaderRecord = moSubHeaderTranslator.Translate(loHeaderRecord);
								// The sub-header comes from the group's first valid input record.
								// The sub-footer below uses lo204RecordLastItem, which here is
								// this group's last valid record.
								if(loX12HeaderRecord.DataProcessor.ToString() != "")
								{
									// The sub-header is inserted at the "PO1" segment position,
									// not appended, so it ends up ahead of the line items.
									loLastLineItemGenericRecord.DataProcessor.Insert("PO1", loX12HeaderRecord.DataProcessor.ToString());
								}
							}

							if(moSubFooterTranslator != null)
							{
								//-------------------------------------------
								// 2. Footer
								//-------------------------------------------
								CRecord loX12LastFooterRecord = moSubFooterTranslator.Translate(lo204RecordLastItem);
								if(loX12LastFooterRecord.DataProcessor.ToString() != "")
								{
									loLastLineItemGenericRecord.DataProcessor.Append(loX12LastFooterRecord.DataProcessor.ToString());
								}
							}

							//--------------------------------------------------------------------
							// 3. Trailer segments of the set
							//--------------------------------------------------------------------
							CX12Processor loOutIdpc		= (CX12Processor)loLastLineItemGenericRecord.DataProcessor;
							string lsRecordType			= "ST";
							// The trailers are added innermost first: CTT and SE close the
							// transaction set, GE the functional group and IEA the interchange,
							// the order X12 requires. Each group file therefore holds one complete
							// interchange.
							loLastLineItemGenericRecord.DataProcessor.Append(loOutIdpc.GenerateCTTSegment(lsRecordType, null, null));
							loLastLineItemGenericRecord.DataProcessor.Append(loOutIdpc.GenerateSESegment(lsRecordType, null));
							loLastLineItemGenericRecord.DataProcessor.Append(loOutIdpc.GenerateGESegment(null));
							loLastLineItemGenericRecord.DataProcessor.Append(loOutIdpc.GenerateIEASegment(null));

							//------------------------------------------------------
							//	Parse the template file name depending on the input record
							//------------------------------------------------------
							CXMPTranslator loFileNameParser = new CXMPTranslator("", msNodePath);
							loFileNameParser.InputRecord = loLastLineItemGenericRecord;
							string lsParsedTemplateFile = loFileNameParser.parseDataExpression(lsOutputFileName, null, true);
							lsParsedTemplateFile = combineInNodePath(tsNodePath, lsParsedTemplateFile);

							//-------------------------------------------
							// 4 Save
							//-------------------------------------------
							using(StreamWriter loMySw = new StreamWriter(lsParsedTemplateFile, true))
							{
								loMySw.Write(loLastLineItemGenericRecord.DataProcessor.ToString());
								loMySw.Flush();
							}

							//--------------------------------------
							// Add back a file pointer
							//--------------------------------------
							loOutputRecords.Add(CUtil.SetIFSRecordType(eRecordType.FilePointer, lsParsedTemplateFile));
						}
					}
					// One file pointer is returned per group that produced output. This may be an
					// empty array, which leaves result bit 1 unset.
					taOutRecords				= (string[])loOutputRecords.ToArray(typeof(string));

					if(loLogMessages.Count > 0)
					{
						taLogMessages	= (string[]) loLogMessages.ToArray(typeof(string));
					}

					//--------------------------------------------------------
					// Generates the report and error log, If the report is valid. 
					// The report must have valid entries to generate it, otherwise
					// it is not generated
					//----------------------------------------------------------
					if(lbReportValid)
					{
						moReport.BatchId		= tsBatchId;
						moReport.GenerateReport((int)eReportSection.ValidRecords, Path.Combine(tsNodePath, string.Format("{0}.{1}.rpt", msApplicationType, tsBatchId)));
						moReport.GenerateReport((int)(eReportSection.RejectedRecords | eReportSection.IgnoredRecords), Path.Combine(tsNodePath, string.Format("{0}.{1}.err", msApplicationType, tsBatchId)));
						moReport.ClearEntries();
					}
				} 
				
			}
			catch(Exception loEx)
			{
				taOutRecords				= null;
				if(moReport != null)
					moReport.ClearEntries();
				//--------------------------------------------------------
				// In case a CInterfaceException, the message is outside exception  
				//--------------------------------------------------------
				if(loEx is CInterfaceException)
				{
					taLogMessages				= new string[]{loEx.Message, "#|" + loEx.StackTrace};
				}
				else
				{
					taLogMessages				= new string[]{"E|" + loEx.Message, "#|" + loEx.StackTrace};
				}
			}
			int lnResult = 0;
			if (taOutRecords != null && taOutRecords.Length > 0)
			{
				lnResult |= 1;
			}
			if (taLogMessages != null && taLogMessages.Length > 0)
			{
				lnResult |= 2;
			}
			if (lbForceStop)
			{
				lnResult |= 4;
			}
			return lnResult;
		}

		/// <summary>
		/// Save to a file
		/// </summary>
		/// <param name="tsFileName">Save into a path\fileName.</param>
		/// <param name="taRecords">The record to save.</param>
		private void save2File(string tsFileName, ArrayList taRecords)
		{
			// Appends; each record is followed by msSegmentEndOfBlock. A second run of a batch
			// with the same file name adds to the existing file rather than replacing it.
			using(StreamWriter loMySw = new StreamWriter(tsFileName, true))
			{
				for(int i=0;i<taRecords.Count;i++)
				{
					// Each record is flushed as it is written, so the records written before a
					// failing write remain in the file.
					loMySw.Write(string.Format("{0}{1}",taRecords[i].ToString(), msSegmentEndOfBlock));
					loMySw.Flush();
				}
			}
		}

		/// <summary>
		/// Combines a file name with the node path and makes sure the result lies within the node folder.
		/// </summary>
		private static string combineInNodePath(string tsNodePath, string tsFileName)
		{
			// A null or empty node path is checked against the current directory.
			string lsBase = Path.GetFullPath(string.IsNullOrEmpty(tsNodePath) ? "." : tsNodePath);
			string lsPrefix = lsBase.EndsWith(Path.DirectorySeparatorChar.ToString()) ? lsBase : lsBase + Path.DirectorySeparatorChar;
			// A rooted tsFileName replaces lsBase in Path.Combine, so an absolute name is checked
			// as given. An empty name resolves to the folder itself, which lacks the trailing
			// separator and so throws.
			string lsFull = Path.GetFullPath(Path.Combine(lsBase, tsFileName));
			// The prefix check runs on fully resolved paths, so a name such as "..\x.DAT" or an
			// absolute path that leaves the node folder throws. The prefix carries a trailing
			// separator, so a sibling folder whose name merely begins with the node folder name
			// does not pass.
			if(!lsFull.StartsWith(lsPrefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException(string.Format("Output file name '{0}' is outside the node folder.", tsFileName));
			}
			// The returned path is the combination with the node path as given, not the resolved
			// one. It points at the same file the check accepted.
			return Path.Combine(tsNodePath, tsFileName);
		}

		/// <summary>
		/// Wraps the gathered records with the batch header and footer. It runs once per group in
		/// per-group mode and once per batch in one-file mode.
		/// </summary>
		private void generateHeaderAndFooter(CRecord toTopRecord, CRecord toLastRecord, ref ArrayList taOutRecords)
		{
			CRecord loHeaderFooterRecord		= null;
			if(moHeaderTranslator != null)
			{
				//-------------------------------------------
				// 1. Header
				//-------------------------------------------
				loHeaderFooterRecord = moHeaderTranslator.Translate(toTopRecord);
				if(loHeaderFooterRecord.ToString() != "")
				{
					// The header goes at index 0, ahead of everything gathered so far, including
					// any sub-headers.
					taOutRecords.Insert(0, loHeaderFooterRecord.ToString());
				}
			}

			if(moFooterTranslator != null)
			{
				//-------------------------------------------
				// 2. Inserts ruleset to this.moFooterTranslator and then translate
				//-------------------------------------------
				Hashtable loRuleSetHash			= new Hashtable(5);
				// The footer is translated with an empty rule set table.
				loHeaderFooterRecord = moFooterTranslator.Translate(toLastRecord, loRuleSetHash);
				if(loHeaderFooterRecord.ToString() != "")
				{
					taOutRecords.Add(loHeaderFooterRecord.ToString());
				}
			}

		}

	}
}
