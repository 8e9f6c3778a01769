/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves: the listeners through which the terminal answers each request. The stand-in
 * terminal itself is in VimApi.cs.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Results;

namespace Verifone.Vim.Api.Listeners
{
    /// <summary>What the terminal asks of the register while a request runs.</summary>
    public interface IDeviceRequestListener
    {
        void OnDisplayRequest(DisplayRequestData requestData);
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);
        void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData);
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }

    public interface ILoginResultListener
    {
        void OnSuccess(LoginResult result);
        void OnFailure(LoginFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ILogoutResultListener
    {
        void OnSuccess(LogoutResult result);
        void OnFailure(LogoutFailureResult result);
        void OnTimeout(TimeoutReason reason);
    }

    public interface ITransactionResultListener : IDeviceRequestListener
    {
        void OnSuccess(TransactionResult result);
        void OnFailure(TransactionFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IAdminResultListener : IDeviceRequestListener
    {
        void OnSuccess(AdminResult adminResult);
        void OnFailure(AdminFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IReconciliationResultListener : IDeviceRequestListener
    {
        void OnSuccess(ReconciliationResult result);
        void OnFailure(ReconciliationFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IResetContextResultListener : IDeviceRequestListener
    {
        void OnSuccess(ResetContextResult result);
        void OnFailure(ResetContextFailureResult result);
        void OnTimeout(TimeoutReason timeoutReason);
    }
}
