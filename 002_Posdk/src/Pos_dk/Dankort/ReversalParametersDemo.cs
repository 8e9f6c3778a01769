/*
 * Builds the parameters for reversing an earlier transaction from its ECR and terminal transaction
 * ids, the original terminal id and the amount, combined with the register's EcrId from
 * GlobalInfo.
 */
using Pos_dk.Helper;
using System;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Parameters;

namespace Pos_dk.Dankort
{
    public class ReversalParametersDemo
    {
        /// <summary>
        /// Returns null instead of throwing when the reversal builder rejects an argument with an
        /// ArgumentException, so the caller must check for null before starting the reversal.
        /// </summary>
        public TransactionParameters CreateReversalParameters(TransactionId lastEcrTransactionId, String orgTerminalId, TransactionId lastTerminalTransactionId, decimal lastTransactionAmount)
        {
            TransactionParameters returnReversalParameters;
                try
                {
                    returnReversalParameters = new TransactionParameters.ReversalBuilder()
                                                     .EcrId(GlobalInfo.EcrId)
                                                     .EcrTransactionId(lastEcrTransactionId)
                                                     .TerminalId(orgTerminalId)
                                                     .TerminalTransactionId(lastTerminalTransactionId)
                                                     .Amount(lastTransactionAmount)
                                                     .Build();
                    return returnReversalParameters;

                }
                catch (ArgumentException)
                {
                    return null;
                }      
        }

    }
}
