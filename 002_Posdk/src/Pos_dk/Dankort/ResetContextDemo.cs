/*
 * Resets the terminal's context through the Verifone VIM API, with this instance as the listener
 * for the result. ResetContext hands the caller's parameters to the API. A successful result
 * carries the ECR id, terminal id and service id, and a failure carries an error with an
 * additional reason. Display, input, print and timeout callbacks raised during the reset also
 * arrive in this instance.
 */
using Verifone.Vim.Api;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Parameters;
using Pos_dk.Helper;

namespace Pos_dk.Dankort
{
    public class ResetContextDemo : IResetContextResultListener
    {
        public void ResetContext(IVimApi terminalApi, ResetContextParameters resetContextParameters)
        {

            terminalApi.ResetContext(resetContextParameters, this);
        }

        public void OnSuccess(ResetContextResult result)
        {     
            var ecrId = result.EcrId;
            var terminalId = result.TerminalId;
            var serviceId = result.ServiceId;        
        }

        public void OnFailure(ResetContextFailureResult result)
        {        
            var error = result.Error;
            var reason = result.AdditionalReason;     
        }

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
         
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
        }
    }
}
