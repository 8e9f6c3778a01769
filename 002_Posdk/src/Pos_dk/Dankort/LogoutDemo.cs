/*
 * Logs the register out of the payment terminal through the Verifone VIM API. Logout passes this
 * instance as the listener, so the result arrives in its OnSuccess, OnFailure or OnTimeout
 * methods.
 */
using Verifone.Vim.Api;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;

namespace Pos_dk.Dankort
{
    public class LogoutDemo : ILogoutResultListener
    {
        public void Logout(IVimApi terminalApi, LogoutParameters logoutParameters)
        {

            terminalApi.Logout(logoutParameters, this);
        }

        public void OnSuccess(LogoutResult result)
        {
        }

        public void OnFailure(LogoutFailureResult result)
        {
        }

        public void OnTimeout(TimeoutReason reason)
        {
        }

    }
}
