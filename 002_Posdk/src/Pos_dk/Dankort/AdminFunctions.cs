/*
 * Runs an administrative operation on the payment terminal through the Verifone VIM API and acts
 * as the listener for its outcome. StartAdmin passes this same instance to the API, so success,
 * failure, display, input, print and timeout callbacks all come back into its methods. Print
 * requests are passed on to the rest of the app and to the local printer.
 */
using Pos_dk.Services.Print;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Common.TransactionTotals;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Parameters;
using Pos_dk.Helper;

namespace Pos_dk.Dankort
{
    public class AdminFunctions : IAdminResultListener 
    {
        /// <summary>
        /// Created once per instance and reused for every print request the terminal sends during
        /// the admin operation.
        /// </summary>
        private readonly PrintServices _printServices;
        public AdminFunctions()
        {
            _printServices = new PrintServices();
        }
        public void StartAdmin(IVimApi terminalApi, AdminParameters adminParameters)
        {
            terminalApi.StartAdmin(adminParameters, this);
        }

        public void OnSuccess(AdminResult adminResult)
        { 
        }

        public void OnFailure(AdminFailureResult result)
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
            // The request is first published through Messenger and then printed. TerminalPrint
            // gets only the request data, with its first two arguments null.
            Messenger.Send(requestData);
            _printServices.TerminalPrint(null, null,requestData);
        }

        public void OnTimeout(TimeoutReason timeoutReason)
        {
        }
    }
}
