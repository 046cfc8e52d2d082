/*
 * Connects the form to ServerModel: command-line options and user actions become model calls, and
 * model events become view updates. StartReceiving disables the start controls and runs the model
 * on a new thread. Errors and a finished Once run both come back through StopReceiving, which
 * restores the controls and closes the sockets. Initialize has to run before DoAfterViewLoad for
 * the auto-start option to take effect.
 */
using System;
using System.IO;
using System.Threading;

namespace NetworkReceiveServer
{
    /// <summary>
    /// Once stops after one successful transfer; Multiple listens again after each one.
    /// </summary>
    internal enum LoopReceiving { Once, Multiple }

    internal class ServerPresenter
    {
        const string STOPPED = "Stopped";
        const string RUNNING = "Running...";

        private LoopReceiving receivingParams;
        private IServerView view;
        private ServerModel model;
        /// <summary>
        /// Set only by the -startreceiving option.
        /// </summary>
        private bool _needToStart = false;
        
        /// <summary>
        /// Defaults to Multiple; Initialize may switch it to Once.
        /// </summary>
        public ServerPresenter(IServerView view)
        {
            this.view = view;
            receivingParams = LoopReceiving.Multiple;
            model = new ServerModel();
            model.OnReceivingServerError += model_OnReceivingServerError;
            model.OnReceivingStatusChanged += WriteReceivingDataToDebugOutput;
            model.OnReceivingFinished += model_OnReceivingWorkFinished;
            ResetView();
        }

        /// <summary>
        /// Model events arrive on the receiving thread, so these handlers update the view from that
        /// thread. An error resets the controls and then shows the message.
        /// </summary>
        private void model_OnReceivingServerError(object sender, string e)
        {
            StopReceiving();
            view.ReceiveDebugOutput = e;
        }

        /// <summary>
        /// A finished Once run resets the controls and then closes the view.
        /// </summary>
        private void model_OnReceivingWorkFinished(object sender, EventArgs e)
        {
            StopReceiving();
            view.Close();
        }

        private void WriteReceivingDataToDebugOutput(object sender, string e)
        {
            view.ReceiveDebugOutput = e;
        }

        private void ResetView()
        {
            view.ReceiveStartEnabled = true;
            view.ReceiveStopEnabled = false;
            view.ReceiveServerStatus = ServerPresenter.STOPPED;
            view.RemoveFileIfExistsEnabled = true;
            view.RemoveFileIfExists = false;
        }

        /// <summary>
        /// The target name goes to the model before the thread starts, and the save-file control is
        /// disabled for the run.
        /// </summary>
        public void StartReceiving()
        {
            view.ReceiveStartEnabled = false;
            view.ReceiveStopEnabled = true;
            view.SaveFileEnabled = false;
            view.ReceiveServerStatus = ServerPresenter.RUNNING;
            view.RemoveFileIfExistsEnabled = false;
            model.FileToReceive = view.FileToSaveName;
            Thread receiveThread = new Thread(StartModel);
            receiveThread.Start();
        }

        /// <summary>
        /// Blocks the receiving thread until the model's cycle ends; the remove-file choice is read
        /// from the view only now.
        /// </summary>
        private void StartModel()
        {
            model.StartReceivingListening(receivingParams, view.RemoveFileIfExists);
        }

        /// <summary>
        /// Also reached from the model's error and finished handlers, so it can run on the
        /// receiving thread. The controls and status are reset before the model's sockets are
        /// closed.
        /// </summary>
        public void StopReceiving()
        {
            view.ReceiveStartEnabled = true;
            view.ReceiveStopEnabled = false;
            view.SaveFileEnabled = true;
            view.ReceiveServerStatus = ServerPresenter.STOPPED;
            view.RemoveFileIfExistsEnabled = true;
            model.StopReceiving();
        }

        public void DoAfterViewLoad()
        {
            if (_needToStart) StartReceiving();
        }

        /// <summary>
        /// The first element is the executable path and is skipped. Options match
        /// case-insensitively, and only the first -receivingfile: counts. For example,
        /// -ReceivingFile:out.bin sets both model and view to out.bin and deletes any existing
        /// out.bin at once.
        /// </summary>
        public void Initialize(string[] args)
        {
            bool skipFirstElement = false;
            foreach (var CommandLineArg in args)
                if (skipFirstElement == false) skipFirstElement = true;
                else
                    if (CommandLineArg.ToLower().StartsWith("-receivingfile:"))
                    {
                        string argValue = CommandLineArg.Substring("-receivingfile:".Length);
                        if (File.Exists(argValue)) File.Delete(argValue);
                        model.FileToReceive = argValue;
                        view.FileToSaveName = argValue;
                        view.ReceiveStartEnabled = true;
                        view.ReceiveStopEnabled = false;
                        view.RemoveFileIfExistsEnabled = false;
                        break;
                    }
            foreach (var CommandLineArg in args)
                if (CommandLineArg.ToLower() == "-once")
                {
                    receivingParams = LoopReceiving.Once;
                    break;
                }
            // -startreceiving also forces Once, so an auto-started run closes the view after its
            // first transfer.
            foreach (var CommandLineArg in args)
                if (CommandLineArg.ToLower() == "-startreceiving")
                {
                    receivingParams = LoopReceiving.Once;
                    _needToStart = true;
                    break;
                }
        }
    }

    /// <summary>
    /// The presenter pushes display state through the write-only members and reads FileToSaveName
    /// and RemoveFileIfExists back when a run starts.
    /// </summary>
    internal interface IServerView
    {
        string FileToSaveName                           { get; set; }
        string ReceiveDebugOutput                       { set; }
        bool ReceiveStartEnabled                        { set; }
        bool ReceiveStopEnabled                         { set; }
        bool SaveFileEnabled                            { set; }
        string ReceiveServerStatus                      { set; }
        bool RemoveFileIfExistsEnabled                  { set; }
        bool RemoveFileIfExists                         { get; set; }
        void Close();
    }
}
