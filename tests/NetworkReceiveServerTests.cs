using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetworkReceiveServer;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>
	/// ServerModel listens on the host name's first address, which is 127.0.0.1 in the
	/// loopback-only network namespace that tests/run uses.
	/// </summary>
	public class NetworkReceiveServerTests
	{
		[Fact]
		public void ReceivesOneFileOverLoopback()
		{
			// A fresh folder per run, so no earlier received file is found.
			string lsDir = Path.Combine(Path.GetTempPath(), "nrs" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lsDir);
			try
			{
				string lsFile = Path.Combine(lsDir, "recv.bin");
				// The file exists beforehand; the last assertion shows the received bytes replace
				// it when the second argument is true.
				File.WriteAllText(lsFile, "old");
				byte[] laSent = new byte[300000];
				// A fixed seed makes the content the same on every run.
				new Random(3).NextBytes(laSent);
				var loListening = new ManualResetEvent(false);
				var loFinished = new ManualResetEvent(false);
				string lsError = null;
				var loModel = new ServerModel();
				// Connecting before this status could be refused, so the client waits for it.
				loModel.OnReceivingStatusChanged += (s, e) => { if (e.StartsWith("Listener at")) loListening.Set(); };
				// An error releases both waits, so the test fails on the assertion instead of
				// timing out.
				loModel.OnReceivingServerError += (s, e) => { lsError = e; loListening.Set(); loFinished.Set(); };
				loModel.OnReceivingFinished += (s, e) => loFinished.Set();
				// As ServerPresenter.StartReceiving does: the file name, then a thread of its own.
				loModel.FileToReceive = lsFile;
				new Thread(() => loModel.StartReceivingListening(LoopReceiving.Once, true)) { IsBackground = true }.Start();
				Assert.True(loListening.WaitOne(10000));
				Assert.Null(lsError);
				using (var loClient = new TcpClient("127.0.0.1", 1801))
					loClient.GetStream().Write(laSent, 0, laSent.Length);
				// The using has closed the connection by now, which lets the receive finish.
				Assert.True(loFinished.WaitOne(10000));
				Assert.Null(lsError);
				Assert.Equal(laSent, File.ReadAllBytes(lsFile));
			}
			finally
			{
				Directory.Delete(lsDir, true);
			}
		}

		// Runs the model on a thread of its own, as ServerPresenter does; its events and what it throws go to toStatus.
		private static ServerModel Start(string tsFile, LoopReceiving teLoop, BlockingCollection<string> toStatus)
		{
			var loModel = new ServerModel();
			loModel.OnReceivingStatusChanged += (s, e) => toStatus.Add(e);
			loModel.OnReceivingServerError += (s, e) => toStatus.Add("error: " + e);
			loModel.FileToReceive = tsFile;
			// An unhandled exception on any thread ends the process, so it is caught and passed on
			// as a status.
			new Thread(() => { try { loModel.StartReceivingListening(teLoop, true); } catch (Exception ex) { toStatus.Add("thrown: " + ex); } }) { IsBackground = true }.Start();
			return loModel;
		}

		/// <summary>
		/// Skips statuses that do not match and fails if no new status comes within 10 seconds.
		/// </summary>
		private static void WaitFor(BlockingCollection<string> toStatus, string tsStart)
		{
			string lsStatus;
			do Assert.True(toStatus.TryTake(out lsStatus, 10000), "No status " + tsStart);
			while (!lsStatus.StartsWith(tsStart));
		}

		[Fact]
		public void StopCancelsTheListenerAndAReceiveInProgress()
		{
			string lsFile = Path.Combine(Path.GetTempPath(), "nrs" + Guid.NewGuid().ToString("N"));
			var loStatus = new BlockingCollection<string>();
			try
			{
				ServerModel loModel = Start(lsFile, LoopReceiving.Once, loStatus);
				WaitFor(loStatus, "Listener at");
				loModel.StopReceiving();
				// The listener number counts from 1 for each model.
				WaitFor(loStatus, "error: Cancel listener # 1");

				// A new model can bind port 1801 again once the first has stopped.
				loModel = Start(lsFile, LoopReceiving.Once, loStatus);
				WaitFor(loStatus, "Listener at");
				using (var loClient = new TcpClient("127.0.0.1", 1801))
				{
					loClient.GetStream().Write(new byte[10], 0, 10);
					// Stopping only after this status makes the stop hit a receive in progress.
					WaitFor(loStatus, "10 bytes received");
					loModel.StopReceiving();
					WaitFor(loStatus, "error: Channel broken");
				}
			}
			finally
			{
				File.Delete(lsFile);
			}
		}

		[Fact]
		public void MultipleModeListensAgainAfterEachFileUntilStopped()
		{
			string lsFile = Path.Combine(Path.GetTempPath(), "nrs" + Guid.NewGuid().ToString("N"));
			var loStatus = new BlockingCollection<string>();
			try
			{
				ServerModel loModel = Start(lsFile, LoopReceiving.Multiple, loStatus);
				for (int i = 1; i <= 2; i++)
				{
					WaitFor(loStatus, "Listener at");
					using (var loClient = new TcpClient("127.0.0.1", 1801))
						loClient.GetStream().Write(new byte[] { (byte)i }, 0, 1);
				}
				// Two files were received, so the third listener is the one the stop cancels.
				WaitFor(loStatus, "Start listener #3");
				loModel.StopReceiving();
				WaitFor(loStatus, "error: Cancel listener # 3");
			}
			finally
			{
				File.Delete(lsFile);
			}
		}

		[Fact]
		public void APortInUseIsReportedAsAnError()
		{
			var loStatus = new BlockingCollection<string>();
			// Holding port 1801 makes the model's own listener fail.
			var loListener = new TcpListener(IPAddress.Parse("127.0.0.1"), 1801);
			loListener.Start();
			try
			{
				Start(Path.Combine(Path.GetTempPath(), "nrs" + Guid.NewGuid().ToString("N")), LoopReceiving.Once, loStatus);
				// A busy port is reported with the same text as a cancelled listener.
				WaitFor(loStatus, "error: Cancel listener # 1");
			}
			finally
			{
				loListener.Stop();
			}
		}

		[Fact]
		public void RefusesEmptyNameAndExistingFile()
		{
			string lsFile = Path.GetTempFileName();
			try
			{
				string lsError = null;
				var loModel = new ServerModel();
				loModel.OnReceivingServerError += (s, e) => lsError = e;
				loModel.FileToReceive = "";
				// With false the call returns only after it is done, so the error is already set
				// when it returns.
				loModel.StartReceivingListening(LoopReceiving.Once, false);
				Assert.Equal("Receiving file path is null or empty", lsError);
				loModel.FileToReceive = lsFile;
				loModel.StartReceivingListening(LoopReceiving.Once, false);
				Assert.Equal("File " + lsFile + " exists", lsError);
				// The refused file is left in place.
				Assert.True(File.Exists(lsFile));
			}
			finally
			{
				File.Delete(lsFile);
			}
		}
	}
}
