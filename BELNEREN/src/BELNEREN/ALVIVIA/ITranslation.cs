/*
 * Defines the contract a translation component meets: produce an acknowledgement, filter a record,
 * and process a record into output records and log messages.
 */
using System;

namespace BELNEREN.ALVIVIA {
	public interface ITranslation {
		bool GetAck(String tsNodePath, String tsRecord, String tsRecordId, out String tsAckMessage, out String tsBatchId, out String tsLogMessage);
		/// <summary>
		/// Outputs come back through out arrays; the timestamp callback is an untyped delegate.
		/// </summary>
		int ProcessRec(String tsNodePath, String tsRecord, String tsRecordId, String tsBatchId, out String[] taOutRecords, out String[] taLogMessages, System.Delegate tdUpdateTimeStamp);
		bool FilterRec(String tsNodePath, String tsRecord, String tsRecordId, String tsBatchId);
	}
}
