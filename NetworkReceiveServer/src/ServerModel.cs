/*
 * Receives files over TCP. A listener on port 1801 of the host's first resolved address accepts
 * one connection and writes everything sent into a new file until the sender closes.
 * StartReceivingListening runs the whole cycle on the calling thread. DoWork leaves its outcome in
 * _result, and RunWorkerCompleted turns that into an error event, a finished event or another
 * listening round. StopReceiving is called from another thread and closes the sockets, so a
 * blocked Accept or Receive throws and the cycle ends with an error result.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace NetworkReceiveServer
{
    internal delegate void StringEventHandler(object sender, string data);

    internal class ServerModel
    {
        private string receivingfilePath;
        /// <summary>
        /// Incremented before each round and shown in that round's messages, so the first round is
        /// #1.
        /// </summary>
        private int receivingCount = 0;
        private Socket receivelistenSocket;
        private Socket receiveServerSocket;
        /// <summary>
        /// True only while an accepted connection is being read; a round that finds it true reports
        /// the channel as busy.
        /// </summary>
        private bool isReceiving;
        private LoopReceiving receivingParams;
        private bool removeFileIfExists;

        public event StringEventHandler OnReceivingServerError;
        public event StringEventHandler OnReceivingStatusChanged;
        public event EventHandler OnReceivingFinished;

        /// <summary>
        /// Must be set before starting, because DoWork rejects a null or empty path.
        /// </summary>
        public string FileToReceive                 { set { receivingfilePath = value; } }

        /// <summary>
        /// Optionally deletes an existing target so the existence check in DoWork passes. With
        /// Multiple, later rounds run inside RunWorkerCompleted, so this call returns only after
        /// the last round.
        /// </summary>
        public void StartReceivingListening(
            LoopReceiving receivingParams, bool removeFileIfExists)
        {
            this.removeFileIfExists = removeFileIfExists;
            if (this.removeFileIfExists && File.Exists(receivingfilePath))
                File.Delete(receivingfilePath);
            this.receivingParams = receivingParams;
            receivingCount++;
            _result = string.Empty;
            DoWork(receivingCount);
            RunWorkerCompleted(_result);
        }

        /// <summary>
        /// An empty string means the round succeeded; any other text is the message passed to
        /// OnReceivingServerError.
        /// </summary>
        private string _result;

        /// <summary>
        /// Rejects the round for an empty path, an existing file or a busy channel, checked in that
        /// order. Otherwise it blocks in Accept until a client connects, then copies the stream
        /// into the file.
        /// </summary>
        private void DoWork(int count)
        {
            if (receivingfilePath == null || receivingfilePath == string.Empty)
                _result = "Receiving file path is null or empty";
            else
                if (File.Exists(receivingfilePath))
                    _result = "File " + receivingfilePath + " exists";
                else
                    if (isReceiving == true)
                        _result = "Receiving channel is busy";
                    else
                    {
                        string thisHost = Dns.GetHostName();
                        IPHostEntry ipHostInfo = Dns.Resolve(thisHost);
                        IPAddress thisHostAdd = ipHostInfo.AddressList[0];
                        IPEndPoint receiveListenIpEndPoint = new IPEndPoint(thisHostAdd, 1801);
                        // After a cancelled round the listener is still open, so it is closed here
                        // before the port is bound again.
                        if (receivelistenSocket != null)
                        {
                            receivelistenSocket.Close();
                            receivelistenSocket = null;
                        }
                        receivelistenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        // Bind, Listen and the blocking Accept share one catch. Any failure,
                        // including the one caused when StopReceiving closes the socket, ends the
                        // round as a cancelled listener and leaves the listening socket open.
                        try
                        {
                            receivelistenSocket.Bind(receiveListenIpEndPoint);
                            // The backlog of one queues only a single pending sender.
                            receivelistenSocket.Listen(1);
                            ReportProgress("Start listener #" + count);
                            ReportProgress("File: " + Path.GetFileName(receivingfilePath));
                            ReportProgress("Listener at " + receiveListenIpEndPoint);
                            receiveServerSocket = receivelistenSocket.Accept();
                        }
                        catch
                        {
                            _result = "Cancel listener # " + count;
                            return;
                        }
                        this.isReceiving = true;
                        ReportProgress("Receiving server is connected #" + count);
                        try
                        {
                            try
                            {
                                ReportProgress("Receiving data ... ");
                                int bytesLength;
                                int sumBytesLength = 0;
                                // Each Receive returns however many bytes arrived, up to this
                                // 2,000,000-byte size.
                                byte[] receiveBytes = new byte[2000000];
                                // CreateNew throws if the file appeared after the check, and the
                                // inner catch reports that as a broken channel.
                                using (FileStream fileStream = new FileStream(receivingfilePath, FileMode.CreateNew))
                                {
                                    for (; ; )
                                    {
                                        // Receive returns 0 only after the sender closes its side.
                                        // For example, chunks of 2,000,000 and 500 bytes followed
                                        // by 0 report 2,000,000, then 2,000,500, then 2,000,500
                                        // again before the loop ends.
                                        bytesLength = receiveServerSocket.Receive(receiveBytes, 0, 
                                            receiveBytes.Length, SocketFlags.None);
                                        sumBytesLength += bytesLength;
                                        fileStream.Write(receiveBytes, 0, bytesLength);
                                        ReportProgress(sumBytesLength + " bytes received");
                                        if (bytesLength == 0) break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A read or write failure, such as StopReceiving closing the
                                // socket mid-transfer, becomes the round's error text, and the
                                // partial file stays on disk.
                                _result = "Channel broken. Inner exception message: " + ex.Message;
                            }
                        }
                        finally
                        {
                            // Runs after both success and failure; when StopReceiving has already
                            // closed the connection, only the close calls run.
                            ReportProgress("Connection shut down #" + count);
                            // StopReceiving clears isReceiving when it has closed the socket.
                            if (isReceiving) receiveServerSocket.Shutdown(SocketShutdown.Both);
                            receiveServerSocket.Close();
                            receiveServerSocket = null;
                            // Clearing the flag lets the next round pass the busy check.
                            isReceiving = false;
                            receivelistenSocket.Close();
                            receivelistenSocket = null;
                        }
                    }
        }

        /// <summary>
        /// Handlers run synchronously on the receiving thread before the transfer continues.
        /// </summary>
        private void ReportProgress(string message)
        {
            if (OnReceivingStatusChanged != null) OnReceivingStatusChanged(this, message);
        }

        /// <summary>
        /// Any non-empty result raises the error event and ends the cycle. On success, Once raises
        /// OnReceivingFinished. Multiple starts the next round by recursion, so each further round
        /// runs one call deeper. Without file removal, the file just written makes the next round
        /// fail with "exists".
        /// </summary>
        private void RunWorkerCompleted(string result)
        {
            if (result != string.Empty)
            {
                if (OnReceivingServerError != null) OnReceivingServerError(this, result);
                return;
            }
            if (receivingParams == LoopReceiving.Multiple)
            {
                if (removeFileIfExists && File.Exists(receivingfilePath)) File.Delete(receivingfilePath);
                receivingCount++;
                _result = string.Empty;
                DoWork(receivingCount);
                RunWorkerCompleted(_result);
            }
            else
                if (OnReceivingFinished != null) OnReceivingFinished(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clearing isReceiving first tells DoWork's finally block to skip the shutdown on a socket
        /// closed here.
        /// </summary>
        public void StopReceiving()
        {
            // Closing the sockets cancels a pending Accept or Receive; DoWork then reports it.
            isReceiving = false;
            receivelistenSocket?.Close();
            receiveServerSocket?.Close();
        }
    }
}
