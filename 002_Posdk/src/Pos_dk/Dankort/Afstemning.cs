/*
 * Starts a terminal reconciliation through the Verifone VIM API and acts as the listener for its
 * result. StartReconciliation hands this instance to the API, which then calls OnSuccess with the
 * totals, OnFailure with an error and reason, or the device-request and timeout methods. On
 * success the totals are walked on two levels. Each TransactionTotal carries an instrument type,
 * host reconciliation id, card brand and currency, and holds its own list of PaymentTotal entries.
 */
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.TransactionTotals;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Parameters;
using Pos_dk.Helper;

namespace Pos_dk.Dankort
{
    public class Afstemning : IReconciliationResultListener
    {
        /// <summary>
        /// The listener passed is this instance, so callbacks for this reconciliation land in the
        /// methods below.
        /// </summary>
        public void StartReconciliation(IVimApi terminalApi, ReconciliationParameters reconciliationParameters)
        {

            terminalApi.StartReconciliation(reconciliationParameters, this);
        }

        public void OnSuccess(ReconciliationResult result)
        {            
            var reconciliationType = result.ReconciliationType;
            var transactionTotals = result.TransactionTotals;                    
            // Outer loop: one pass per TransactionTotal. An empty collection gives no passes and
            // reads nothing.
            foreach (TransactionTotal transactionTotal in transactionTotals)
            {
                var instrumentType = transactionTotal.PaymentInstrumentType;
                var hostReconciliationId = transactionTotal.HostReconciliationId;
                var brand = transactionTotal.CardBrand;
                var currency = transactionTotal.PaymentCurrency;              
                var paymentTotals = transactionTotal.PaymentTotals;
                // Inner loop over the current total's PaymentTotal entries, each giving a total
                // type with its transaction count and amount.
                foreach (PaymentTotal paymentTotal in paymentTotals)
                {
                    var type = paymentTotal.TransactionTotalType;
                    var transactionCount = paymentTotal.TransactionCount;
                    var transactionAmount = paymentTotal.TransactionAmount;                            
                }
            }
          
        }

        /// <summary>
        /// The failure result carries an error value plus an additional reason describing it.
        /// </summary>
        public void OnFailure(ReconciliationFailureResult result)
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
