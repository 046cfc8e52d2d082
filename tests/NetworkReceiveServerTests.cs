using System;
using System.IO;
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
			string lsDir = Path.Combine(Path.GetTempPath(), "nrs" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(lsDir);
			try
			{
				string lsFile = Path.Combine(lsDir, "recv.bin");
				File.WriteAllText(lsFile, "old");
				byte[] laSent = new byte[300000];
				new Random(3).NextBytes(laSent);
				var loListening = new ManualResetEvent(false);
				var loFinished = new ManualResetEvent(false);
				string lsError = null;
				var loModel = new ServerModel();
				loModel.OnReceivingStatusChanged += (s, e) => { if (e.StartsWith("Listener at")) loListening.Set(); };
				loModel.OnReceivingServerError += (s, e) => { lsError = e; loListening.Set(); loFinished.Set(); };
				loModel.OnReceivingFinished += (s, e) => loFinished.Set();
				// As ServerPresenter.StartReceiving does: the file name, then a thread of its own.
				loModel.FileToSend = lsFile;
				new Thread(() => loModel.StartReceivingListenning(LoopSending.Once, true)) { IsBackground = true }.Start();
				Assert.True(loListening.WaitOne(10000));
				Assert.Null(lsError);
				using (var loClient = new TcpClient("127.0.0.1", 1801))
					loClient.GetStream().Write(laSent, 0, laSent.Length);
				Assert.True(loFinished.WaitOne(10000));
				Assert.Null(lsError);
				Assert.Equal(laSent, File.ReadAllBytes(lsFile));
			}
			finally
			{
				Directory.Delete(lsDir, true);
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
				loModel.FileToSend = "";
				loModel.StartReceivingListenning(LoopSending.Once, false);
				Assert.Equal("Receiving file path is null or empty", lsError);
				loModel.FileToSend = lsFile;
				loModel.StartReceivingListenning(LoopSending.Once, false);
				Assert.Equal("File " + lsFile + " exists", lsError);
				Assert.True(File.Exists(lsFile));
			}
			finally
			{
				File.Delete(lsFile);
			}
		}
	}
}
