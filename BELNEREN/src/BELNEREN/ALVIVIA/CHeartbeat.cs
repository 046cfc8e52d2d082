using System;
using System.IO;
using System.Threading;
using System.Security;
using System.Runtime.InteropServices;
using System.Collections;
using System.Data.SqlServerCe;
using System.Messaging;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Summary description for CHeartbeat.
	/// </summary>
	public class CHeartbeat
	{
		#region PRIVATE GLOBALS
		//Specify the sleep time in wait for queue internal retry during route
		private int MaxInternalSendRetryCount = 1000;
		/// <summary>
		/// At most 1000 write attempts are made per output folder, with 50 ms between failures, so
		/// one unwritable folder can hold up a pass for about 50 seconds.
		/// </summary>
		private int InternalSendRetryDelay = 50;

		//Provide a lock object
		private object moThreadLock = new object();

		private string msNodeId;
		private CINIAccessor moINIAccessor;
		private int mnInterval;
		private string msUnit;
		private Hashtable moXMPTable;
		private int mnTimerInterval;
		private CXMPTranslator moTranslator;
		private string msNodePath;
		private Thread moWorkerThread;
		private System.DateTime mdNextRunTime = System.DateTime.MaxValue ;
		private System.DateTime mdHeartbeatStartingTime = System.DateTime.MinValue;//fix 2404: initial it to min time. 
		#endregion PRIVATE GLOBALS

		#region PUBLIC METHODS

		/// <summary>
		/// A null or empty path leaves the object without a thread. Only a last path segment of
		/// exactly four characters, the node id, starts one; any other length does nothing.
		/// </summary>
		public CHeartbeat(string tsNodePath)
		{
			if ((tsNodePath == null) || tsNodePath==string.Empty)
			{
				return;
			}
			msNodePath = tsNodePath;
			
			msNodeId = Path.GetFileName(tsNodePath);
			if(msNodeId.Length == 4)
			{
				// The log folder sits four levels above the node folder, e.g. "D:\R\S\T\U\N001"
				// gives "D:\R\LOGS\BELNEREN".
				msLogPath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(msNodePath)))), "LOGS\\BELNEREN");

				// mnTimerInterval is still 0 here because GetINISettings has not run, so the first
				// heartbeat is due on the thread's first pass.
				mdNextRunTime = System.DateTime.Now.AddSeconds(mnTimerInterval);

				mdHeartbeatStartingTime = System.DateTime.Now;
				// isTranslationNodeStopped matches any log body that this text contains, e.g.
				// "Stopped node: N001".
				msThreadStopLogMessage = string.Format("Stopped node: {0}\n Node: {0} is stopped", msNodeId);

				//Start the Heartbeat thread
				moWorkerThread = new Thread(new ParameterizedThreadStart(generateHeartBeatRecord));		
				// A new Thread is a foreground thread by default, so it keeps the process alive
				// until the stop message appears in the log.
				moWorkerThread.Start();
			}

		}
		#endregion

		#region PRIVATE METHODS


		private string msLogPath;
		private long mnLogFileLastScannedSize;
		private string msLogFileLastScannedName;
		private string msThreadStopLogMessage;

		private bool isTranslationNodeStopped()
		{
			//Get the Log file for today first
			string fileName = string.Format("APP{0}.LOG", System.DateTime.Now.ToString("yyyyMMdd"));
			//then check to see if the previous day log exist(In case Orctrans runs passing the midnight)
			if (!File.Exists(Path.Combine(msLogPath, fileName)))
			{
				fileName = string.Format("APP{0}.LOG", System.DateTime.Now.Subtract(new TimeSpan(24,0,0)).ToString("yyyyMMdd"));
				if (!File.Exists(Path.Combine(msLogPath, fileName)))
				{
					return false;
				}
			}
			fileName = Path.Combine(msLogPath, fileName);
			//A new day's log file is scanned from its start, whatever the size of the previous one.
			if (fileName != msLogFileLastScannedName)
			{
				msLogFileLastScannedName = fileName;
				mnLogFileLastScannedSize = 0;
			}

			//Check to see if we need to scan the Log file.
			FileInfo logInfo = new FileInfo(fileName);
			// The file is read again from its start whenever it grows, and the timestamp check
			// below keeps out lines from before the heartbeat started. A file that shrank is not
			// read again until it passes the last size.
			if (logInfo.Length > mnLogFileLastScannedSize)
			{
				//Open the file to start scanning the latest added log line(s)
				mnLogFileLastScannedSize = logInfo.Length;
				// FileShare.ReadWrite lets the file be read while the logging process holds it
				// open for writing.
				using (FileStream logStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (StreamReader logReader = new StreamReader(logStream))
					{
						string record = logReader.ReadLine();
				
						while (record != null)
						{
							//A line without a timestamp, or without a message body after column 60, is skipped.
							DateTime logDateTime;
							// Each line starts with the 21 characters "yyyyMMdd HH:mm:ss.fff", and
							// its message body starts at column 60.
							if (record.Length > 60 && DateTime.TryParseExact(record.Substring(0, 21), "yyyyMMdd HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out logDateTime)
								&& logDateTime > mdHeartbeatStartingTime)
							{
								string logMessageBody = record.Substring(60);
								if (msThreadStopLogMessage.Contains(logMessageBody))
								{
									return true;
								}
							}
							record = logReader.ReadLine();
						}
				
					}
				}
			}

			return false;

		}
		private bool GetINISettings()
		{
			lock (moThreadLock)
			{
				string lsValue;
				if (moINIAccessor == null)
				{
					moINIAccessor = new CINIAccessor(Path.Combine(msNodePath , "node.ini"));
				}

				if (!moINIAccessor.HasSection("Heartbeat"))
				{
					return false;
				}
				// Check to see if the hearbeat is enabled.
				lsValue = moINIAccessor.GetKeyValue("Heartbeat", "IsEnabled");
				if( lsValue != "1" )
				{
					return false;
				}
				// Convert.ToInt32 gives 0 for a missing TIME_DELAY. TIME_DELAY=5 with
				// TIME_UNITS=Minutes gives 300 seconds. Units match ignoring case and surrounding
				// spaces.
				mnInterval = Convert.ToInt32(moINIAccessor.GetKeyValue("Heartbeat", "TIME_DELAY"));
				msUnit = moINIAccessor.GetKeyValue("Heartbeat", "TIME_UNITS");
				if (msUnit == null)
				{
					throw new CIFLException(eALVIVIAMessageCode.MissingOrWrongINIEntry, "Heartbeat", "TIME_UNITS");
				}
				if ((msUnit.ToUpper().Trim() == "MINUTES"))
				{
					mnTimerInterval = mnInterval * 60;
				}
				else if ((msUnit.ToUpper().Trim() == "HOURS"))
				{
					mnTimerInterval = mnInterval * 60 * 60;
				}
				else if ((msUnit.ToUpper().Trim() == "SECONDS"))
				{
					mnTimerInterval = mnInterval;
				}
				else
				{
					throw new CIFLException(eALVIVIAMessageCode.InvalidTimeUnitForHeartBeat,msUnit);
				}
				string xmpFile = moINIAccessor.GetKeyValue("Heartbeat", "XMPFile");
				// Translators are kept per XMPFile name, so a changed name builds a new one while
				// the earlier ones stay cached.
				if (moXMPTable == null)
				{
					moXMPTable = new Hashtable(5);
				}
				if (moXMPTable.ContainsKey(xmpFile))
				{
					moTranslator = moXMPTable[xmpFile] as CXMPTranslator;
				}
				else
				{
					moTranslator = new CXMPTranslator(xmpFile, msNodePath);
					moXMPTable[xmpFile] = moTranslator;
				}
			}

			return true;
		}

		private void generateHeartBeatRecord(object toState)
		{
			//Create a record that has a CTokenProcessor
			//Repeate the loop until the process stops
			while(true)
			{	
				//A failed pass does not end the heartbeat: the loop tries again a second later.
				try
				{
					//Check to see if TransNode is stopped
					if (isTranslationNodeStopped())
					{
						break;
					}
					if (System.DateTime.Now > mdNextRunTime)
					{
						// While the heartbeat is disabled or its section is missing, mdNextRunTime
						// does not move, so node.ini is checked again on every pass.
						if (GetINISettings())
						{
							//Create a record that has a CTokenProcessor, no textQualifiers,Input or Output Nodes
							CRecord origHeartBeat = new CRecord(string.Empty,string.Empty,eDataProcessorType.CTokenProcessor,null);
						
							// Translate and set the translated data processor.
							CRecord outHeartBeat = moTranslator.Translate(origHeartBeat);
						
							// Send  the translated record to the output nodes
							// Check to see if the output nodes are associated, else send the
							// error message to the error node
							sendToOutputNodes(outHeartBeat.DataProcessor.ToString());
							// The interval is counted from the end of the send.
							mdNextRunTime = System.DateTime.Now.AddSeconds(mnTimerInterval);
						}
					}
				}
				catch (Exception)
				{
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Copy the formatted message to all Output nodes of the Heartbeat node
		/// </summary>
		/// <param name="tsRecord"></param>
		private void sendToOutputNodes(string tsRecord)
		{
			string[] directories = Directory.GetDirectories(msNodePath);
			for(int count = 0 ; count < directories.Length ; ++count)
			{
				// Determine if this directory is an outbound node of this node
				string folderName = Path.GetFileName(directories[count]);
				// Output folders are five-character subfolders that start with the node id, e.g.
				// "N0011" for node "N001".
				if (folderName.Length==5 && folderName.Substring(0,4)==msNodeId)
				{
					//Route the data to this output node
					//Modify Internal queue send logic as route data. PBI 1448-T36 Heartbeat data loss issue
					bool messageSentTo = false;
					int sendRetryCounter = 0;
					while(!messageSentTo && sendRetryCounter <= MaxInternalSendRetryCount)
					{
						try
						{
							sendRetryCounter ++; 
							using(StreamWriter hbWriter = new StreamWriter(Path.Combine(directories[count], "qt2o.fl"), true))
							{
								// Each heartbeat is appended as one line: "HEARTBEAT " with its
								// trailing space, a bar, 16 spaces, "|D|", then the escaped
								// record.
								hbWriter.WriteLine(string.Format("{0}|{1}|D|{2}", "HEARTBEAT ", string.Empty.PadLeft(16,' '), CFunctions.Escape(tsRecord)));
								hbWriter.Flush();
							}
							messageSentTo = true;
						}
						catch(Exception)
						{
							if (sendRetryCounter == MaxInternalSendRetryCount)
							{
								// The exception leaves the whole pass. Later folders are skipped
								// and mdNextRunTime is not advanced, so the next pass, a second
								// later, writes again to the folders already written.
								throw;
							}
							else
							{
								Thread.Sleep(InternalSendRetryDelay);
							}
						}
					}//end of while loop
				}
			}
		}
		#endregion
	}
}
