/*
 * Takes incoming records, checks them against optional reject and ignore criteria from node.ini,
 * translates them with XMP translators, and hands the results back as records, log lines and file
 * pointers. GetAck builds an acknowledgement for one raw message and, in batch mode, returns the
 * batch id kept in process.ini. ProcessRec either gathers records through a batch generator and
 * expands each finished batch file, or handles one file pointer or raw message at a time.
 * Translators, validators and the node.ini accessor are kept in fields and reused across calls on
 * the same instance. The constructor that takes a node path is the only place batch mode is
 * switched on.
 */
namespace BELNEREN.InputDataDistributor
{
	using System;
	using System.Collections;
	using System.Text;
	using System.IO;
	using BELNEREN.ALVIVIA;

	/// <summary>
	/// Input Data Distributor (IDD) is a processor that performs distribution and custom 
	/// translation/formatting processing for input/incoming data.
	/// 
	/// <para>IDD distributes incoming data into multiple outgoing records by:</para>
	///		<para>1. Reading incoming data into records.</para>
	///		<para>2. Reading an XMP file to determine how a record should be translated.</para>
	/// <para>3. Checking records against reject/ignore criteria.</para>
	/// </summary>
	public class IDD : ITranslation
	{
		/// <summary>
		/// Leaves mbIsBatch false, so an instance built this way never takes the batch branches of
		/// GetAck or ProcessRec.
		/// </summary>
		public IDD()
		{}

		/// <summary>
		/// Constructor.
		/// </summary>
		public IDD(string tsNodePath)
		{
			msNodePath = tsNodePath;

			CINIAccessor loINIAccessor = null;

			// The patch object is created and not used again in this constructor.
			CPatchInterface loPatch = new CPatchInterface(msNodePath);

			Int32 k = 0;

			// Makes up to 100 attempts. Any exception, such as a node.stg that cannot be read, is
			// swallowed and the next attempt starts. If no attempt finds a BATCH value, mbIsBatch
			// stays false.
			while (k++ < 100)
				try
				{
					string lsIsBatch = null;

					loINIAccessor = new CINIAccessor(Path.Combine(tsNodePath, "node.stg"));
					lsIsBatch = loINIAccessor.GetKeyValue("COMMUNICATOR", "BATCH");
					// The search goes outward and stops at the first node.stg that has
					// COMMUNICATOR/BATCH: first the node folder, then its parent, then the
					// grandparent.
					if (lsIsBatch == null)
					{
						loINIAccessor = new CINIAccessor(Path.Combine(Path.GetDirectoryName(tsNodePath), "node.stg"));
						lsIsBatch = loINIAccessor.GetKeyValue("COMMUNICATOR", "BATCH");
						if (lsIsBatch == null)
						{
							loINIAccessor = new CINIAccessor(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(tsNodePath)), "node.stg"));
							lsIsBatch = loINIAccessor.GetKeyValue("COMMUNICATOR", "BATCH");
						}
					}

					if (lsIsBatch != null)
					{
						// Only the exact text "1" turns batch mode on. Any other value found, such
						// as "0" or "yes", turns it off and ends the search.
						mbIsBatch = lsIsBatch == "1";
						return;
					}
				}
				catch (Exception) {}
		}

		/// <summary>
		/// A parameterless bool callback. ProcessRec calls it through DynamicInvoke every 500
		/// records and treats true as a request to abort.
		/// </summary>
		private delegate bool MuteUpdateTimeStamp();

		/// <summary>
		/// Lazily created by CheckRejectRecord/CheckIgnoreRecord with only a path and section. When
		/// criteria exist, GetAck and ProcessRec replace them on every call with validators that
		/// know the processor type and encoding characters.
		/// </summary>
		private CValidateRecord moRejectRecordValidator = null;
		private CValidateRecord moIgnoreRecordValidator = null;

		/// <summary>
		/// Translator for acknowledgement messages, set from GetAck/AckMessageXMP. It is rebuilt
		/// only when the configured file resolves to a different path.
		/// </summary>
		private CXMPTranslator moTranslator = null;
		/// <summary>
		/// Record translators keyed by the raw ProcessRec/XMPFile value as written in the INI. The
		/// cache lives as long as the instance, so switching back to an earlier file reuses its
		/// translator.
		/// </summary>
		private Hashtable moXmpHash = null;
		private CXMPTranslator moRecordTranslator = null;
		/// <summary>
		/// Opened once from the node path of the first GetAck or ProcessRec call. Later calls with
		/// another node path still read this same node.ini.
		/// </summary>
		private CINIAccessor moINIAccessor = null;
		private CBatchGenerator moBatchGenerator = null;

		private string msNodePath;
		private string msApplicationType = "IDD";
		private CFunctions moFunctions;
		/// <summary>
		/// Both bounds are set on each GetAck call from BATCH_SEQ_MIN and BATCH_SEQ_MAX, with
		/// defaults 1 and 999999. ProcessRec never sets them.
		/// </summary>
		private Int32 mnMaxBatch;
		private Int32 mnMinBatch;
		private bool mbIsBatch = false;

		/// <summary>
		/// Returns false, which the abort check reads as "carry on".
		/// </summary>
		private bool MuteUpdateTimeStampHandler() {return false;}

		/// <summary>
		/// Created on first access with the msNodePath current at that moment. Later changes to
		/// msNodePath do not rebuild it.
		/// </summary>
		internal CFunctions IFLCFunctions
		{
			get
			{
				if (moFunctions == null)
					moFunctions = new CFunctions(msNodePath);

				return moFunctions;
			}
		}

		/// <summary>
		/// Runs only when process.ini is absent. It creates an empty file and seeds
		/// SequenceNumber/BatchId with mnMinBatch, so mnMinBatch must be loaded first; GetAck does
		/// that before calling here.
		/// </summary>
		private void CreateProcessINIFile(string tsNodePath)
		{
			string lsFilePath = System.IO.Path.Combine(tsNodePath, "process.ini");
			if (!System.IO.File.Exists(lsFilePath))
			{
				using (FileStream loFileStream = File.Create(lsFilePath)) {}
				CINIAccessor loINIAccessor = new CINIAccessor(lsFilePath);
				loINIAccessor.SetKey("SequenceNumber", "BatchId", mnMinBatch.ToString());
			}
		}

		/// <summary>
		/// The out message is set to null first, and then whatever the validator reports overwrites
		/// it.
		/// </summary>
		private eRecordDispositionType CheckRejectRecord(CRecord toRecord, out string tsValidatFailedMessage)
		{
			if (moRejectRecordValidator == null)
				moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria");

			tsValidatFailedMessage = null;
			return moRejectRecordValidator.ValidateRecord(toRecord, out tsValidatFailedMessage);
		}

		private eRecordDispositionType CheckIgnoreRecord(CRecord toRecord, out string tsValidatFailedMessage)
		{
			if (moIgnoreRecordValidator == null)
				moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria");

			tsValidatFailedMessage = null;
			return moIgnoreRecordValidator.ValidateRecord(toRecord, out tsValidatFailedMessage);
		}

		/// <summary>
		/// Reads GetAck/AckMessageXMP from node.ini, so moINIAccessor must already be open. The
		/// comparison resolves a relative INI value against msNodePath, as GetXMPFileName does,
		/// before checking it against the current translator's file.
		/// </summary>
		private void GenerateTranslators(string tsNodePath, System.Delegate tdUpdateTimeStampDelegate)
		{
			string lsXMPFileName = null;

			lsXMPFileName = moINIAccessor.GetKeyValue("GetAck", "AckMessageXMP");
			// An absent GetAck/AckMessageXMP key (null) counts as blank. A blank value leaves any
			// previous translator in place.
			if (lsXMPFileName != null && lsXMPFileName.Trim() != string.Empty)
				if (moTranslator == null || moTranslator.XMPFileName != GetXMPFileName(lsXMPFileName))
					moTranslator = new CXMPTranslator(lsXMPFileName, tsNodePath, tdUpdateTimeStampDelegate);
		}

		/// <summary>
		/// A relative value is joined to the node path, for example "ack.xmp" becomes
		/// msNodePath\ack.xmp. A rooted value, or an empty or null node path, leaves the value
		/// unchanged.
		/// </summary>
		private string GetXMPFileName(string tsINIKeyValue)
		{
			if (!Path.IsPathRooted(tsINIKeyValue) && msNodePath != null && msNodePath != string.Empty)
				return Path.Combine(msNodePath, tsINIKeyValue);
			else
				return tsINIKeyValue;
		}

		/// <summary>
		/// Used by ProcessRec. When the configured file differs from the current translator's, the
		/// cache is checked by raw INI value before a new translator is built, and a new one is
		/// stored under that value.
		/// </summary>
		private void GenerateRecordTranslators(string tsNodePath, System.Delegate tdUpdateTimeStampDelegate)
		{
			string lsXMPFileName = null;

			lsXMPFileName = moINIAccessor.GetKeyValue("ProcessRec", "XMPFile");
			if (lsXMPFileName != null && lsXMPFileName.Trim() != string.Empty)
				if (moRecordTranslator == null || moRecordTranslator.XMPFileName != GetXMPFileName(lsXMPFileName))
				{
					if (moXmpHash == null)
						moXmpHash = new Hashtable();

					if (moXmpHash.ContainsKey(lsXMPFileName))
						moRecordTranslator = moXmpHash[lsXMPFileName] as CXMPTranslator;
					else
					{
						moRecordTranslator = new CXMPTranslator(lsXMPFileName, tsNodePath, tdUpdateTimeStampDelegate);
						moXmpHash[lsXMPFileName] = moRecordTranslator;
					}
				}
		}

		/// <summary>
		/// Turns an INI value of comma-separated decimal byte numbers into text in the given
		/// encoding. For example, " 65,,66" makes a three-slot array, but the blank entry is
		/// skipped, so i ends at 2 and only bytes 65 and 66 are converted. A null or blank value
		/// gives an empty string. Convert.ToByte throws for anything that is not a number from 0 to
		/// 255.
		/// </summary>
		private string convert(string value, Encoding encod)
		{
			string ret = "";
			if (value!=null && value.Trim() != string.Empty)
			{
				int i = 0;
				byte[] val = new byte[value.Split(',').Length];
				foreach(string s in value.Split(','))
				{
					if (s.Trim()!="")
					{
						val[i] = Convert.ToByte(s);
						i++;
					}
				}
				ret = encod.GetString((Encoding.Convert(Encoding.ASCII, encod, val, 0, i)));
			}
			else
				ret = String.Empty;
			return ret;
		}

		/// <summary>
		/// Reads node.ini again on every call. A section counts only when GetKeys returns more than
		/// one key, so a section with exactly one key does not turn checking on.
		/// </summary>
		private bool CheckRejectIgnore(string tsNodePath)
		{
			string lsINIFile = System.IO.Path.Combine(tsNodePath, "node.ini");
			CINIAccessor loINIAccessor = new CINIAccessor(lsINIFile);
			string[] laKeys = loINIAccessor.GetKeys("RejectCriteria");
			if (laKeys != null && laKeys.Length > 1)
				return true;
			else
			{
				laKeys = loINIAccessor.GetKeys("IgnoreCriteria");
				if (laKeys != null && laKeys.Length > 1)
					return true;
			}
			return false;
		}

		#region ITranslation Members

		/// <summary>
		/// Generates the acknowledgement message and the batch id for an incoming record.
		/// </summary>
		public bool GetAck(string tsNodePath, string tsRecord, string tsRecordId, out string tsAckMessage, out string tsBatchId, out string tsLogMessage)
		{
			// All out values start as null, so a rejected or ignored record, or a record that is
			// not raw data, returns no ack unless a later step sets one.
			tsAckMessage = null;
			tsBatchId = null;
			tsLogMessage = null;
			bool lbSuccess = true;
			msNodePath = tsNodePath;

			try
			{
				if (moINIAccessor == null)
					moINIAccessor = new CINIAccessor(Path.Combine(tsNodePath, "node.ini"));

				// A non-numeric bound throws a FormatException. The catch below turns it into an
				// "E|" log line and a false result.
				mnMinBatch = Convert.ToInt32(moINIAccessor.GetKeyValue("GetAck", "BATCH_SEQ_MIN", "1"));
				mnMaxBatch = Convert.ToInt32(moINIAccessor.GetKeyValue("GetAck", "BATCH_SEQ_MAX", "999999"));

				string lsBarerRecord = null;
				// Splits the type prefix off tsRecord. The record without the prefix comes back in
				// lsBarerRecord and is used for validation and translation.
				eRecordType leRecordType = CUtil.GetIFSRecordType(tsRecord, out lsBarerRecord);
				if (leRecordType == eRecordType.RawMessageData)
				{
					string lsMessage = null;
					string lsEncodingCharacters = moINIAccessor.GetKeyValue("Format", "InputDataEncodingCharacters");
					string lsInputDataProcessorName = moINIAccessor.GetKeyValue("Format", "InputDataProcessorName");
					// A missing or unknown InputDataProcessorName makes Enum.Parse throw, which
					// ends the call through the catch with false.
					eDataProcessorType loDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), lsInputDataProcessorName);

					if (CheckRejectIgnore(tsNodePath))
					{

						// Fresh validators built with the processor type replace any lazily
						// created ones. The Check methods below then use them as they are.
						moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria", loDataProcessorType, lsEncodingCharacters);
						moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria", loDataProcessorType, lsEncodingCharacters);

						// tsBatchId is still null here, so the record being validated carries no
						// batch id.
						CRecord loRecord = new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsBarerRecord);
						eRecordDispositionType leRecordDisposition = CheckRejectRecord(loRecord, out lsMessage);
						// Ignore criteria are checked only after the record passes the reject
						// criteria. A rejected record logs "N|", an ignored one logs "I|", and
						// both return false. Even so, the ack below is still built and, in batch
						// mode, a batch id is still assigned.
						if (leRecordDisposition == eRecordDispositionType.Valid)
						{
							leRecordDisposition = CheckIgnoreRecord(loRecord, out lsMessage);
							if (leRecordDisposition != eRecordDispositionType.Valid)
							{
								tsLogMessage = string.Format("I|Record {0} is ignored. {1}", lsBarerRecord, lsMessage);
								lbSuccess = false;
							}
						}
						else
						{
							tsLogMessage = string.Format("N|Record {0} is rejected. {1}", lsBarerRecord, lsMessage);
							lbSuccess = false;
						}
					}

					// No timestamp callback is given to the ack translator.
					GenerateTranslators(tsNodePath, null);

					// Without an ack translator, an ack is generated only for the HL7 processor
					// type. Other processor types leave tsAckMessage null.
					if (moTranslator == null)
					{
						if (loDataProcessorType == eDataProcessorType.CHL7Processor)
						{
							CHL7Processor loMessage = new CHL7Processor(lsBarerRecord);
							tsAckMessage = loMessage.GenerateAck();
						}
					}
					else
					{
						CRecord loTranslatedRecord = moTranslator.Translate(tsRecordId, tsBatchId, lsBarerRecord);
						tsAckMessage = loTranslatedRecord.ToString();
					}
				}

				// Every record in batch mode receives the current batch id, whatever its type or
				// disposition. On EndOfBatch the id is read first and then the sequence is
				// generated, so the closing record still carries the old id and the next record
				// gets the new one.
				if (mbIsBatch)
				{
					this.CreateProcessINIFile(tsNodePath);
					tsBatchId = this.IFLCFunctions.GetCurrentSequenceNumber("process.ini", "SequenceNumber", "BatchId");

					if (leRecordType == eRecordType.EndOfBatch)
                        this.IFLCFunctions.GenerateSequenceNumber("process.ini", "SequenceNumber", "BatchId", mnMinBatch, mnMaxBatch);
				}
			}
			catch (Exception ex)
			{
				tsLogMessage = "E|" + ex.Message;
				lbSuccess = false;
			}
			return lbSuccess;
		}

		/// <summary>Processes an incoming data.
		/// <para><b>Examples:</b></para>
		/// 	<para>CRecord lxRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, tsEncodingCharacters, tsRecord));</para>
		/// </summary>
		public int ProcessRec(string tsNodePath, string tsRecord, string tsRecordId, string tsBatchId, out string[] taOutRecords, out string[] taLogMessages, System.Delegate tdUpdateTimeStamp)
		{
			// The result code built at the end depends on these staying null unless output or log
			// lines are produced.
			taOutRecords = null;
			taLogMessages = null;
			bool lbAborted = false;
			msNodePath = tsNodePath;

			Encoding lxInEncoding = Encoding.UTF8;
			string lsInSOB = "";
			string lsInEOB = "";

			Encoding lxOutEncoding = Encoding.UTF8;
			string lsOutSOB = "";
			string lsOutEOB = "";

		    // The caller's delegate is replaced before anything uses it. Every abort check and
		    // every translator built in this call therefore gets MuteUpdateTimeStampHandler, which
		    // returns false.
		    tdUpdateTimeStamp = new MuteUpdateTimeStamp(MuteUpdateTimeStampHandler);

			// Runs before the try, so an exception while reading node.ini here goes back to the
			// caller instead of becoming an "E|" log line.
			bool lbCheckRejectIgnore = CheckRejectIgnore(tsNodePath);

			try
			{
				if (moINIAccessor == null)
					moINIAccessor = new CINIAccessor(Path.Combine(tsNodePath, "node.ini"));

				string lsEncoding = moINIAccessor.GetKeyValue("InputFile", "Encoding", "UTF-8");
				// An unknown encoding name throws and ends processing through the catch. The input
				// and output encodings are configured separately.
				lxInEncoding = Encoding.GetEncoding(lsEncoding);
				lsInSOB = moINIAccessor.GetKeyValue("InputFile", "SOB", "");
				lsInEOB = moINIAccessor.GetKeyValue("InputFile", "EOB", "");

				lsEncoding = moINIAccessor.GetKeyValue("OutputFile", "Encoding", "UTF-8");
				lxOutEncoding = Encoding.GetEncoding(lsEncoding);
				lsOutSOB = moINIAccessor.GetKeyValue("OutputFile", "SOB", "");
				lsOutEOB = moINIAccessor.GetKeyValue("OutputFile", "EOB", "");

				ArrayList laLogMessages = new ArrayList();
				// "1" means matching records are written to a data file whose name is returned as
				// an "F|" pointer. Any other value returns each record as a RawMessageData string.
				bool lbProduceDataBlock = moINIAccessor.GetKeyValue("ProcessRec", "OutputFile", "0") == "1";

				string lsBarerRecord = null;
				eRecordType leRecordType = CUtil.GetIFSRecordType(tsRecord, out lsBarerRecord);

				string lsMessage = null;
				string lsEncodingCharacters = moINIAccessor.GetKeyValue("Format", "InputDataEncodingCharacters");
				string lsInputDataProcessorName = moINIAccessor.GetKeyValue("Format", "InputDataProcessorName");
				eDataProcessorType loDataProcessorType = (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), lsInputDataProcessorName);

				GenerateRecordTranslators(tsNodePath, tdUpdateTimeStamp);

				if (mbIsBatch)
				{
					if (moBatchGenerator == null)
						moBatchGenerator = new CBatchGenerator(msApplicationType, msNodePath);

					// The record is handed to the batch generator. A file path comes back only
					// when a batch file is ready; while AddRecord returns null, this call produces
					// no records and no log lines.
					string lsOutFile = moBatchGenerator.AddRecord(tsBatchId, tsRecord);
					if (lsOutFile != null)
					{
						// Convert outfile to list of records that IFS can understand.
						ArrayList laRecords = new ArrayList();

						// Check Reject/Ignore in Input File.
						if (lbCheckRejectIgnore)
						{
							moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria", loDataProcessorType, lsEncodingCharacters);
							moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria", loDataProcessorType, lsEncodingCharacters);
						}

						// Get new filename without extension
						string lsNewFileName = "";
						// Drops the last four characters, so "batch.tmp" becomes "batch". A path
						// shorter than four characters throws.
						lsNewFileName = lsOutFile.Substring(0, lsOutFile.Length - 4);

						// The writer overwrites a file with the stripped name, so one left by an
						// earlier or failed generation of the batch is not carried into this one.
						using (StreamWriter loWriter = new StreamWriter(lsNewFileName, false, lxOutEncoding))
						{
							Int32 j = 0;
							using (StreamReader loReader = new StreamReader(lsOutFile, lxInEncoding))
							{
								string lsLine = null;
								string lsReadLine = null;
								while ((lsReadLine = loReader.ReadLine()) != null)
								{
									j++;
									// Each line is unescaped before validation and translation. In
									// the file-pointer branch below, unescaping happens only on
									// the RawMessageData output.
									lsLine = CFunctions.UnEscape(lsReadLine);

									if (!lbCheckRejectIgnore)
									{
										if (lbProduceDataBlock)
										{
											if (moRecordTranslator != null)
											{
												CRecord loTranslated = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsLine));
												loWriter.Write(convert(lsOutSOB, lxOutEncoding) + loTranslated.ToString() + convert(lsOutEOB, lxOutEncoding));
											}
											else
											{
												loWriter.Write(convert(lsOutSOB, lxOutEncoding) + lsLine + convert(lsOutEOB, lxOutEncoding));
											}
										}
										else
										{
											if (moRecordTranslator != null)
											{
												CRecord loTranslated = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsLine));
												laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, loTranslated.ToString()));
											}
											else
											{
												laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, lsLine));
											}
										}
									}
									else
									{
										CRecord loRecord = new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsLine);
										eRecordDispositionType leRecordDisposition = CheckRejectRecord(loRecord, out lsMessage);
										if (leRecordDisposition == eRecordDispositionType.Valid)
										{
											leRecordDisposition = CheckIgnoreRecord(loRecord, out lsMessage);
											if (leRecordDisposition == eRecordDispositionType.Valid)
											{
												if (lbProduceDataBlock)
												{
													if (moRecordTranslator != null)
													{
														CRecord loTranslated = moRecordTranslator.Translate(loRecord);
														loWriter.Write(convert(lsOutSOB, lxOutEncoding) + loTranslated.ToString() + convert(lsOutEOB, lxOutEncoding));
													}
													else
														loWriter.Write(convert(lsOutSOB, lxOutEncoding) + lsLine + convert(lsOutEOB, lxOutEncoding));
												}
												else
												{
													if (moRecordTranslator != null)
													{
														CRecord loTranslated = moRecordTranslator.Translate(loRecord);
														laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, loTranslated.ToString()));
													}
													else
														laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, lsLine));
												}
											}
											else
												laLogMessages.Add(string.Format("I|Record: {0} is ignored. {1}", lsLine, lsMessage));
										}
										else
											laLogMessages.Add(string.Format("N|Record {0} is rejected. {1}", lsLine, lsMessage));
									}

									// For every 500 records, check if IFS aborted call.
									if (j % 500 == 0 && Convert.ToBoolean(tdUpdateTimeStamp.DynamicInvoke(null)))
									{
										lbAborted = true;
										throw new ApplicationException("IFS requested abort.  Process is now aborted.");
									}
								}
							}
						}

						// Add file pointer and pass it back to the calling method.
						if (lbProduceDataBlock)
							laRecords.Add(CUtil.SetIFSRecordType(eRecordType.FilePointer, lsNewFileName));
						else
							File.Delete(lsNewFileName);

						// When every line was rejected or ignored in record mode, no records are
						// returned, but the rejection log lines still are.
						if (laRecords.Count > 0)
						{
							taOutRecords = (string[])laRecords.ToArray(typeof(string));

							laLogMessages.Add(string.Format("C|Batch generated '{0}' records.", laRecords.Count));
						}
					}
				}
				else
				{
					if (lbCheckRejectIgnore)
					{
						moRejectRecordValidator = new CValidateRecord(msNodePath, "RejectCriteria", loDataProcessorType, lsEncodingCharacters);
						moIgnoreRecordValidator = new CValidateRecord(msNodePath, "IgnoreCriteria", loDataProcessorType, lsEncodingCharacters);
					}

					// Only FilePointer, RawMessageData and Unknown records are handled. Any other
					// type produces no output records.
					switch(leRecordType)
					{
						case eRecordType.FilePointer:
							string lsFirstRecordXMPFileName = moINIAccessor.GetKeyValue("ProcessRec", "FirstRecordXMP");
							string lsLastRecordXMPFileName = moINIAccessor.GetKeyValue("ProcessRec", "LastRecordXMP");
							CXMPTranslator loFirstRecordTranslator = null;
							CXMPTranslator loLastRecordTranslator = null;
							if (lsFirstRecordXMPFileName != null && lsFirstRecordXMPFileName.Trim() != "")
								loFirstRecordTranslator = new CXMPTranslator(lsFirstRecordXMPFileName, tsNodePath, tdUpdateTimeStamp);
							if (lsLastRecordXMPFileName != null && lsLastRecordXMPFileName.Trim() != "")
								loLastRecordTranslator = new CXMPTranslator(lsLastRecordXMPFileName, tsNodePath, tdUpdateTimeStamp);

							// Takes the text between the first and last dots. For example,
							// "F|in.abc.txt" has dots at index 4 and 8, so the result is
							// Substring(5, 3), which is "abc". A record with fewer than two dots
							// gives a negative length and throws.
							string lsOutFileName = tsRecord.Substring(tsRecord.IndexOf(".") + 1, tsRecord.LastIndexOf(".") - tsRecord.IndexOf(".") - 1);
							if (lbProduceDataBlock && !lbCheckRejectIgnore && moRecordTranslator == null && loFirstRecordTranslator == null && loLastRecordTranslator == null)
							{
								// tsRecord.Substring(2) drops the two-character type prefix (such
								// as "F|") to get the input file name. This fast path, taken when
								// no translator is set, moves the file unchanged: the data blocker
								// and the SOB/EOB wrapping are bypassed.
								File.Move(Path.Combine(tsNodePath, tsRecord.Substring(2)), Path.Combine(tsNodePath, lsOutFileName));
								taOutRecords = new string[] {"F|" + lsOutFileName};
								laLogMessages.Add(string.Format("C|Output file for '{0}' is generated.", lsBarerRecord));
								break;
							}

							// The trim setting is passed to CDataBlocker as the raw INI string,
							// defaulting to "1".
							string lsTrimChars = moINIAccessor.GetKeyValue("IDD", "TrimBlockingCharacters", "1");
							// The input path is built from the prefix-stripped record, the same
							// file the fast path moves.
							string lsInputFile = Path.Combine(msNodePath, lsBarerRecord);
							CDataBlocker loDataBlocker = new CDataBlocker(lsInSOB, lsInEOB, lxInEncoding, lsTrimChars, lsInputFile, tdUpdateTimeStamp);
							string lsRow = null;
							ArrayList laRecords = new ArrayList();
							Int32 i = 0;
							// The temp file is overwritten, so a ".tmp" left over from an aborted
							// run is not carried into the next output.
							string lsTempFileName = Path.Combine(tsNodePath, lsOutFileName + ".tmp");

							string lsFirstRecord = "";
							string lsTempLastRecord = "";
							using (StreamWriter loWriter = new StreamWriter(lsTempFileName, false, lxOutEncoding))
							{
								// CDataBlocker splits the input file into records using the input
								// SOB/EOB markers and the input encoding.
								while((lsRow = loDataBlocker.ReadNextRecord()) != null)
								{
									i++;
									if (!lbCheckRejectIgnore)
									{
										// The first row is sent to the first-record translator and
										// then skipped by the other branches. If its translation
										// is empty, nothing is emitted for it.
										if (loFirstRecordTranslator != null && lsFirstRecord == "")
										{
											lsFirstRecord = lsRow;
											CRecord loOutRecord = loFirstRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsFirstRecord));
											if (loOutRecord.ToString() != null && loOutRecord.ToString() != "")
											{
												if (lbProduceDataBlock)
													loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
												else
													laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
											}
										}
										else
										{
											if (loLastRecordTranslator == null)
											{
												if (lbProduceDataBlock)
												{
													if (moRecordTranslator != null)
													{
														CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsRow));
														loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
													}
													else
														loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), lsRow, convert(lsOutEOB, lxOutEncoding)));
												}
												else
												{
													if (moRecordTranslator != null)
													{
														CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsRow));
														laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
													}
													else
														laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(lsRow)));
												}
											}
											else
											{
												// When a last-record translator exists, each row is
												// held back one step. For rows A, B and C with both
												// special translators, A goes through the
												// first-record translator, B is held, C's arrival
												// writes B with the normal translator and holds C,
												// and C is emitted after the loop by the last-record
												// translator.
												if (lsTempLastRecord != "")
												{
													if (lbProduceDataBlock)
													{
														if (moRecordTranslator != null)
														{
															CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsTempLastRecord));
															loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
														}
														else
															loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), lsTempLastRecord, convert(lsOutEOB, lxOutEncoding)));
													}
													else
													{
														if (moRecordTranslator != null)
														{
															CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsTempLastRecord));
															laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
														}
														else
															laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(lsTempLastRecord)));
													}
												}

												lsTempLastRecord = lsRow;
											}
										}
									}
									else
									{
										// When criteria are checked, only rows that pass both
										// checks take part in the first-row and last-row handling,
										// so rejected rows are never held back or counted as the
										// first row.
										CRecord loRecord = new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsRow);
										eRecordDispositionType leRecordDisposition = CheckRejectRecord(loRecord, out lsMessage);
										if (leRecordDisposition == eRecordDispositionType.Valid)
										{
											leRecordDisposition = CheckIgnoreRecord(loRecord, out lsMessage);
											if (leRecordDisposition == eRecordDispositionType.Valid)
											{
												if (loFirstRecordTranslator != null && lsFirstRecord == "")
												{
													lsFirstRecord = lsRow;
													CRecord loOutRecord = loFirstRecordTranslator.Translate(loRecord);
													if (loOutRecord.ToString() != null && loOutRecord.ToString() != "")
													{
														if (lbProduceDataBlock)
															loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
														else
															laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
													}
												}
												else
												{
													if (loLastRecordTranslator == null)
													{
														if (lbProduceDataBlock)
														{
															if (moRecordTranslator != null)
															{
																CRecord loOutRecord = moRecordTranslator.Translate(loRecord);
																loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
															}
															else
																loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), lsRow, convert(lsOutEOB, lxOutEncoding)));
														}
														else
														{
															if (moRecordTranslator != null)
															{
																CRecord loOutRecord = moRecordTranslator.Translate(loRecord);
																laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
															}
															else
																laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(lsRow)));
														}
													}
													else
													{
														if (lsTempLastRecord != "")
														{
															if (lbProduceDataBlock)
															{
																if (moRecordTranslator != null)
																{
																	CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsTempLastRecord));
																	loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
																}
																else
																	loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), lsTempLastRecord, convert(lsOutEOB, lxOutEncoding)));
															}
															else
															{
																if (moRecordTranslator != null)
																{
																	CRecord loOutRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsTempLastRecord));
																	laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
																}
																else
																	laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(lsTempLastRecord)));
															}
														}

														lsTempLastRecord = lsRow;
													}
												}
											}
											else
												laLogMessages.Add(string.Format("I|Record: {0} is ignored. {1}", lsRow, lsMessage));
										}
										else
											laLogMessages.Add(string.Format("N|Record: {0} is rejected. {1}", lsRow, lsMessage));
									}

									// For every 500 records, check if IFS aborted call.
									if (i % 500 == 0 && Convert.ToBoolean(tdUpdateTimeStamp.DynamicInvoke(null)))
									{
										lbAborted = true;
										throw new ApplicationException("IFS requested abort.  Process is now aborted.");
									}
								}

								// A held row can exist only when loLastRecordTranslator is set,
								// because lsTempLastRecord is assigned only in that branch.
								if (lsTempLastRecord != "")
								{
									CRecord loOutRecord = loLastRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsTempLastRecord));
									if (lbProduceDataBlock)
										loWriter.Write(string.Format("{0}{1}{2}", convert(lsOutSOB, lxOutEncoding), loOutRecord.ToString(), convert(lsOutEOB, lxOutEncoding)));
									else
										laRecords.Add(CUtil.SetIFSRecordType(eRecordType.RawMessageData, CFunctions.UnEscape(loOutRecord.ToString())));
								}
							}

							// On success the temp file is renamed to the output name in the node
							// folder. In record mode it is deleted and the collected records are
							// returned, even when there are none.
							if (lbProduceDataBlock)
							{
								File.Move(lsTempFileName, Path.Combine(tsNodePath, lsOutFileName));
								taOutRecords = new string[] {"F|" + lsOutFileName};
								laLogMessages.Add(string.Format("C|Output file for '{0}' is generated.", lsBarerRecord));
							}
							else
							{
								File.Delete(lsTempFileName);
								taOutRecords = (string[])laRecords.ToArray(typeof(string));
							}

							// The count i covers every row read, whether it was accepted, rejected
							// or ignored.
							laLogMessages.Add(string.Format("C|{0} records read from file '{1}'.", i, lsBarerRecord));

							break;

						case eRecordType.RawMessageData:
						case eRecordType.Unknown:
							// A record that passes both checks but has no translator is returned
							// as the original tsRecord, prefix included. A rejected or ignored
							// record returns no output, only a log line.
							if (lbCheckRejectIgnore)
							{
								CRecord loRecord = new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsBarerRecord);
								eRecordDispositionType leRecordDisposition = CheckRejectRecord(loRecord, out lsMessage);
								if (leRecordDisposition == eRecordDispositionType.Valid)
								{
									leRecordDisposition = CheckIgnoreRecord(loRecord, out lsMessage);
									if (leRecordDisposition == eRecordDispositionType.Valid)
									{
										if (moRecordTranslator != null)
										{
											CRecord loTranslatedRecord = moRecordTranslator.Translate(loRecord);
											taOutRecords = new string[] {CUtil.SetIFSRecordType(eRecordType.RawMessageData, loTranslatedRecord.ToString())};
										}
										else
											taOutRecords = new string[] {tsRecord};
									}
									else
										laLogMessages.Add(string.Format("I|Record: {0} is ignored. {1}", lsBarerRecord, lsMessage));
								}
								else
									laLogMessages.Add(string.Format("N|Record: {0} is rejected. {1}", lsBarerRecord, lsMessage));
							}
							else if (moRecordTranslator != null)
							{
								CRecord loTranslatedRecord = moRecordTranslator.Translate(new CRecord(tsRecordId, tsBatchId, loDataProcessorType, lsEncodingCharacters, lsBarerRecord));
								taOutRecords = new string[] {CUtil.SetIFSRecordType(eRecordType.RawMessageData, loTranslatedRecord.ToString())};
							}
							else
								taOutRecords = new string[] {tsRecord};
							break;
					}
				}

				if (laLogMessages.Count > 0)
					taLogMessages = (string[])laLogMessages.ToArray(typeof(string));
			}
			catch (Exception ex)
			{
				// Any log lines collected before the exception are replaced by the error message
				// and stack trace.
				taLogMessages = new string[] {"E|" + ex.Message, "#|" + ex.StackTrace};

				// An aborted-operation CIFLException sets the abort bit just as an abort requested
				// through the callback does.
				if (ex is CIFLException && ((CIFLException)ex).ErrorCode == eALVIVIAMessageCode.OperationAborted.ToString())
				{
					lbAborted = true;
				}
			}

			// The result is a bit mask: 1 means output records, 2 means log lines, 4 means
			// aborted. For example, one output record plus a log line gives 3, and an abort with
			// only error logs gives 6.
			int lnRet = 0;
			if (taOutRecords != null && taOutRecords.Length > 0)
				lnRet |= 1;
			if (taLogMessages != null && taLogMessages.Length > 0)
				lnRet |= 2;

			if (lbAborted)
				lnRet |= 4;

			return lnRet;
		}

		/// <summary>
		/// Filters a processed record.
		/// </summary>
		/// <param name="tsNodePath">node directory</param>
		/// <param name="tsRecord">inbound record</param>
		/// <param name="tsRecordId">record id</param>
		/// <param name="tsBatchId">batch id</param>
		/// <returns>Always true.</returns>
		public bool FilterRec(string tsNodePath, 
			string tsRecord, 
			string tsRecordId, 
			string tsBatchId)
		{
			// Every record passes the filter, and none of the arguments are read.
			return true;
        }

        #endregion
    }
}
