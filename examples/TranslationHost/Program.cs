using System;
using System.IO;
using BELNEREN.ALVIVIA;

namespace TranslationHost
{
	/// <summary>
	/// Does the host engine's part for one of the plug-ins: hands each record to GetAck, FilterRec
	/// and ProcessRec and prints what comes back.
	/// </summary>
	public static class Program
	{
		private delegate bool UpdateTimeStamp();

		/// <summary>TranslationHost IDD|ORD nodeFolder record... (@file: a record read whole from a file).</summary>
		public static int Main(string[] args)
		{
			// A mode, a node folder and at least one record are required, so there must be three
			// or more arguments.
			if (args.Length < 3 || (args[0] != "IDD" && args[0] != "ORD"))
			{
				Console.Error.WriteLine("usage: TranslationHost IDD|ORD <nodeFolder> <record>... (@file for a record read from a file)");
				return 1;
			}
			// A trailing separator is dropped. For example, "node\" run from C:\work becomes
			// "C:\work\node".
			string lsNodePath = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar);
			ITranslation loPlugIn = args[0] == "IDD" ? (ITranslation)new BELNEREN.InputDataDistributor.IDD(lsNodePath) : new BELNEREN.ORD.ORD(lsNodePath);
			string lsBatchId = null;
			for (int i = 2; i < args.Length; i++)
			{
				string lsRecord = args[i].StartsWith("@") ? File.ReadAllText(args[i].Substring(1)) : args[i];
				// Record ids start at 1: args[2] gets "1" and args[3] gets "2".
				string lsRecordId = (i - 1).ToString();
				string lsAck, lsAckBatchId, lsLog;
				bool lbAck = loPlugIn.GetAck(lsNodePath, lsRecord, lsRecordId, out lsAck, out lsAckBatchId, out lsLog);
				Console.WriteLine("record {0}: GetAck {1} ack={2} batch={3} log={4}", lsRecordId, lbAck, Show(lsAck), Show(lsAckBatchId), Show(lsLog));
				// A batch id from GetAck applies to this record and all later ones until another
				// non-null id arrives. Before the first one it is null.
				if (lsAckBatchId != null)
					lsBatchId = lsAckBatchId;
				Console.WriteLine("  FilterRec {0}", loPlugIn.FilterRec(lsNodePath, lsRecord, lsRecordId, lsBatchId));
				string[] laOut, laLog;
				// The time-stamp callback always returns false.
				int lnRet = loPlugIn.ProcessRec(lsNodePath, lsRecord, lsRecordId, lsBatchId, out laOut, out laLog, new UpdateTimeStamp(() => false));
				Console.WriteLine("  ProcessRec {0}", lnRet);
				foreach (string lsOut in laOut ?? new string[0])
				{
					Console.WriteLine("  out: {0}", Show(lsOut));
					// Only outputs starting with "F|" name a file, taken relative to the node
					// folder. For example, "F|out.txt" gives nodeFolder\out.txt.
					string lsFile = lsOut.StartsWith("F|") ? Path.Combine(lsNodePath, lsOut.Substring(2)) : null;
					if (lsFile != null && File.Exists(lsFile))
						Console.WriteLine("    {0}: {1}", Path.GetFileName(lsFile), Show(File.ReadAllText(lsFile)));
				}
				foreach (string lsLine in laLog ?? new string[0])
					Console.WriteLine("  log: {0}", Show(lsLine));
			}
			return 0;
		}

		// Control characters (HL7's carriage returns, frame bytes) shown as <13> and the like.
		private static string Show(string tsText)
		{
			if (tsText == null)
				return "(null)";
			System.Text.StringBuilder loText = new System.Text.StringBuilder();
			foreach (char c in tsText)
				loText.Append(c < ' ' ? "<" + (int)c + ">" : c.ToString());
			return loText.ToString();
		}
	}
}
