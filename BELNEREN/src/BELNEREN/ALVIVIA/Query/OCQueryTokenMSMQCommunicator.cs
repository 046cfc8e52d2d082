using MIME;
using System.Collections.Generic;
using System;
using BELNEREN.ALVIVIA;
using System.Messaging;
using System.Text;

namespace BELNEREN.ALVIVIA.Query
{
	/// <summary>
	/// The purpose of this class is to pass records to and from the remote sofwtare components that are doign the queries
	/// on an request / answer basis.
	/// 
	/// It is based off of MSMQ.
	/// 
	/// </summary>
    class OCQueryTokenMSMQCommunicator : IOCQueryCommunicator, IDisposable
    {
		#region Data Members

		const int mnPEEK_TIMEOUT_SECONDS = 30;
		/// <summary>
		/// Receive blocks for up to this long on each pass, and the query deadline is checked only
		/// after it returns. With QueryTimeoutInSeconds at 30, the throw can come near 40 seconds
		/// after the start.
		/// </summary>
		const int mnRECEIVE_TIMEOUT_SECONDS = 10;

		CINIAccessor				moIniFile;
		string						msQuerySectionName;
		MessageQueue				moReceivingMessageQueue;
		MessageQueue				moSendingMessageQueue;
		Delegate					mdKickWatchDogtimerDelegate;

		#endregion
			
		/// <summary>
		/// Queue names come from ReceivingMessageQueueName and SendingMessageQueueName in the given
		/// INI section. The watchdog delegate is invoked by every operation, so it must be set.
		/// </summary>
		public OCQueryTokenMSMQCommunicator(CINIAccessor toIniFile, string tsQuerySectionName, Delegate tdKickWatchDogtimerDelegate)
		{
			moIniFile = toIniFile;
			msQuerySectionName = tsQuerySectionName;
			moReceivingMessageQueue = new MessageQueue(moIniFile.GetKeyValue(tsQuerySectionName, "ReceivingMessageQueueName"));
			moSendingMessageQueue = new MessageQueue(moIniFile.GetKeyValue(tsQuerySectionName, "SendingMessageQueueName"));
			mdKickWatchDogtimerDelegate = tdKickWatchDogtimerDelegate;
		}

		#region IOCQueryCommunicator Members

		/// <summary>
		/// Only Dispose closes the queues. Cleanup leaves them open.
		/// </summary>
		public void Dispose()
		{
			moReceivingMessageQueue.Close();
			moSendingMessageQueue.Close();
		}

		/// <summary>
		/// We are using MSMQ - this operation peeks at the query request queue until it is empty, which
		/// means that any queries which are now processing are finalized.
		/// </summary>
		public void WaitForOutstandingQueryRequests()
		{
			// The wait window starts here. TimeToWaitForPriorQueriesToCompleteInSeconds is read
			// from the INI again on each pass.
			DateTime loWaitStartTime = DateTime.Now;
			// There is no sleep between passes, so the sending queue is peeked as fast as each
			// call returns, until it empties or the window closes.
			do
			{
				//to help the watchdog figure out that the OC is still processing
				mdKickWatchDogtimerDelegate.DynamicInvoke();

				try
				{
					// With a zero timeout, Peek throws IOTimeout at once when the sending queue is
					// empty, which ends the wait. Any message left means polling continues.
					moSendingMessageQueue.Peek(new TimeSpan(0));
				}
				catch (System.Messaging.MessageQueueException messageQueueException)
				{
					if (messageQueueException.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
					{
						return;  //the peek timeout exception is expected since the main point of the peek method is when no records in the queue
					}
					else
					{
						throw messageQueueException;  //something else happened am not familar with
					}
				}
			}
			while (DateTime.Now <= (loWaitStartTime + new TimeSpan(0,0,int.Parse(moIniFile.GetKeyValue(msQuerySectionName , "TimeToWaitForPriorQueriesToCompleteInSeconds")) )));

			//if I get here, the query has timed out.
			throw new Exception(string.Format("The query for the ini section {0} timed out." , msQuerySectionName));
		}

		/// <summary>
		/// MSMQ version
		/// </summary>
		/// <param name="toRequestData"></param>
		public void TransmitQueryRequest(CRecord toRequestData)
		{
			//to help the watchdog figure out that the OC is still processing
			mdKickWatchDogtimerDelegate.DynamicInvoke();

			Message TransmitMessage = new Message();
			// UTF-16 little-endian. RetrieveQueryResultRecord decodes replies with the same
			// encoding, so both sides must agree.
			byte[] bodyBytes = Encoding.Unicode.GetBytes(toRequestData.ToString());

			//turns off the internal convert of the message to unicode - since we are doing that ourselves.
			TransmitMessage.BodyType = 8;
			TransmitMessage.BodyStream.Write(bodyBytes, 0, bodyBytes.Length);

			moSendingMessageQueue.Send(TransmitMessage);
		}

		public CRecord RetrieveQueryResultRecord(DateTime toQueryStartTime, string tsRequestId)
		{
			// Loops until a reply matches or QueryTimeoutInSeconds has passed since
			// toQueryStartTime, not since this call.
			while (true)
			{
				try
				{
					//to help the watchdog figure out that the node is still processing
					mdKickWatchDogtimerDelegate.DynamicInvoke();


					#region MSMQ - Recieve the message
					string sMessageText = String.Empty;

					// Receive removes the message, so replies that fail to parse or carry another
					// RequestId are dropped. After 10 seconds with nothing received, IOTimeout
					// falls through to the timeout check.
					Message receivedMessage = this.moReceivingMessageQueue.Receive(new TimeSpan(0,0,mnRECEIVE_TIMEOUT_SECONDS));

					if (receivedMessage != null)
					{
						List<byte> listOfQueryResultBytes = new List<byte>();
						int iByteReadAsInt = -1;
						while ( (iByteReadAsInt = receivedMessage.BodyStream.ReadByte()) != -1)
						{
							listOfQueryResultBytes.Add(Convert.ToByte(iByteReadAsInt));
						}

						// The bytes are decoded as UTF-16 little-endian to match what
						// TransmitQueryRequest sends.
						sMessageText = System.Text.Encoding.Unicode.GetString(listOfQueryResultBytes.ToArray());
					}
					else
					{
						continue;
					}
					#endregion

					#region If the current message is not formatted as a data record, ignore it and continue
					CRecord requestResultRecord;
					try
					{
						// A parse failure continues at the top of the loop and skips the deadline
						// check for that pass.
						requestResultRecord = new CRecord("0" , "0", eDataProcessorType.CTokenProcessor , string.Empty , sMessageText);
					}
					catch (Exception)
					{
						//the assumption is that an exception here means that the record cannot be parsed as tokens,
						//and therefore is not meant to be in this queue, so just ignore it.
						continue;
					}
					#endregion

					// The reply's RequestId is trimmed, but tsRequestId is compared as given.
					if (requestResultRecord.DataProcessor.Get("RequestId").Trim() == tsRequestId)
					{
						return requestResultRecord;
					}
				}
				catch (MessageQueueException messageQueueException)
				{
					// Only IOTimeout is absorbed here. Other queue errors, and exceptions of any
					// other type, leave the method.
					if (messageQueueException.MessageQueueErrorCode != MessageQueueErrorCode.IOTimeout)
					{
						throw messageQueueException;  //something else happened am not familar with
					}
				}

				//if we get here, we haven't found the record we are looking yet,
				//so check if we are timedout or not
				if (DateTime.Now > toQueryStartTime + new TimeSpan(0, 0, 0, int.Parse(moIniFile.GetKeyValue(msQuerySectionName, "QueryTimeoutInSeconds"))))
				{
					//if I get here, the query has timed out.
					throw new Exception(string.Format("The query for the ini section {0} timed out.", msQuerySectionName));
				}
			}
		}

		/// <summary>
		/// Neither queue is closed or touched here. This only affects objects awaiting
		/// finalization.
		/// </summary>
		public void Cleanup()
		{
			// Forces a collection and waits for finalizers to finish before returning.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		#endregion
	}

}
