/*
 * Internal contract for sending query request records, waiting on pending requests, and fetching a
 * result record by request id and start time.
 */
using System;

namespace BELNEREN.ALVIVIA.Query
{
	internal interface IOCQueryCommunicator
	{
		void WaitForOutstandingQueryRequests();
		void TransmitQueryRequest(BELNEREN.ALVIVIA.CRecord toRequestData);
		BELNEREN.ALVIVIA.CRecord RetrieveQueryResultRecord(DateTime toQueryStartTime, string tsRequestId);
		void Cleanup();
	}
}
