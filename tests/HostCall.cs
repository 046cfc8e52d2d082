using System;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>The host engine's calls on a plug-in, shared by the IDD and ORD tests.</summary>
	internal static class HostCall
	{
		internal class Result
		{
			public bool Ack;
			public string AckMessage, BatchId, AckLog;
			public int Ret;
			public string[] Out = new string[0], Log = new string[0];
		}

		/// <summary>
		/// Hands each record over as the host does (GetAck, FilterRec, then ProcessRec) and returns what
		/// the last one gave; a record whose GetAck gives no batch id ("B|") goes with the last batch id.
		/// </summary>
		internal static Result Run(ITranslation toPlugIn, string tsNode, params string[] taRecords)
		{
			Result loResult = null;
			string lsBatchId = null;
			foreach (string lsRecord in taRecords)
			{
				loResult = new Result();
				loResult.Ack = toPlugIn.GetAck(tsNode, lsRecord, "1", out loResult.AckMessage, out loResult.BatchId, out loResult.AckLog);
				// A null batch id keeps the previous one, so a "B|" record is filtered and
				// processed under the batch it closes.
				lsBatchId = loResult.BatchId ?? lsBatchId;
				Assert.True(toPlugIn.FilterRec(tsNode, lsRecord, "1", lsBatchId));
				string[] laOut, laLog;
				loResult.Ret = toPlugIn.ProcessRec(tsNode, lsRecord, "1", lsBatchId, out laOut, out laLog, new Func<bool>(() => false));
				// A null out array keeps the empty default, so Out and Log are never null.
				loResult.Out = laOut ?? loResult.Out;
				loResult.Log = laLog ?? loResult.Log;
			}
			// Null when no records are given.
			return loResult;
		}
	}
}
