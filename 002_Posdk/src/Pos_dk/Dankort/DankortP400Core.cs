using System;
using Pos_dk.Helper;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

namespace Pos_dk.Dankort
{
    /// <summary>
    /// The register's core for the Verifone P400 card terminal. InitialiseVim sets up the VIM API and
    /// logs the register in; the views then send their terminal requests through Messenger
    /// (TransactionParameters for payments, refunds and reversals, AbortParameters, AdminParameters)
    /// and get the answers back the same way (TransactionResult, TransactionFailureResult and the
    /// terminal's DisplayRequestData). There is one terminal, so every core works the same API
    /// instance and the Messenger handlers stand once, however many cores are made.
    /// </summary>
    public class DankortP400Core : ITransactionResultListener
    {
        private static IVimApi _terminalApi;
        private static DankortP400Core _listener;

        public void InitialiseVim()
        {
            UnInitialiseVim();
            _terminalApi = new VimApi();
            _listener = this;
            new LoginDemo().Login(_terminalApi);
            RegisterMessengerHandlers();
        }

        public void RegisterMessengerHandlers()
        {
            Messenger.Register<TransactionParameters>(this, StartTransaction);
            Messenger.Register<AbortParameters>(this, Abort);
            Messenger.Register<AdminParameters>(this, StartAdmin);
        }

        public void UnInitialiseVim()
        {
            if (_terminalApi == null)
                return;
            try
            {
                new LogoutDemo().Logout(_terminalApi, new LogoutParameters.Builder().EcrId(GlobalInfo.EcrId).Build());
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UnInitialiseVim", "DankortP400Core", ex.Message);
            }
            _terminalApi = null;
        }

        private static void StartTransaction(TransactionParameters transactionParameters)
        {
            try
            {
                _terminalApi?.StartTransaction(transactionParameters, _listener);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartTransaction", "DankortP400Core", ex.Message);
            }
        }

        private static void Abort(AbortParameters abortParameters)
        {
            try
            {
                _terminalApi?.Abort(abortParameters);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Abort", "DankortP400Core", ex.Message);
            }
        }

        private static void StartAdmin(AdminParameters adminParameters)
        {
            try
            {
                if (_terminalApi != null)
                    new AdminFunctions().StartAdmin(_terminalApi, adminParameters);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("StartAdmin", "DankortP400Core", ex.Message);
            }
        }

        public void OnSuccess(TransactionResult result)
        {
            Messenger.Send(result);
        }

        public void OnFailure(TransactionFailureResult result)
        {
            Messenger.Send(result);
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            Messenger.Send(requestData);
        }

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
        }

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            GlobalInfo.WriteLog("OnTimeout", "DankortP400Core", timeoutReason.ToString());
        }
    }
}
