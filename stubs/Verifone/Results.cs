/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves: the answers the terminal gives through the listeners. The stand-in terminal
 * that fills them is in VimApi.cs.
 */
using System.Collections.Generic;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.TransactionTotals;
using ReceiptDocument = Verifone.Vim.Api.Common.Receipt.Receipt;

namespace Verifone.Vim.Api.Results
{
    public abstract class FailureResult
    {
        public ErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }
    }

    public class LoginResult
    {
        public string TerminalSoftwareManufacturer { get; internal set; }
        public string TerminalSoftwareName { get; internal set; }
        public string TerminalSoftwareVersion { get; internal set; }
        public string TerminalSerialNumber { get; internal set; }
        public List<string> TerminalCapabilities { get; internal set; }
        public string TerminalGlobalStatus { get; internal set; }
    }

    public class LoginFailureResult : FailureResult
    {
    }

    public class LogoutResult
    {
    }

    public class LogoutFailureResult : FailureResult
    {
    }

    public class AdminResult
    {
    }

    public class AdminFailureResult : FailureResult
    {
    }

    public class ReconciliationResult
    {
        public ReconciliationType ReconciliationType { get; internal set; }
        public List<TransactionTotal> TransactionTotals { get; internal set; }
    }

    public class ReconciliationFailureResult : FailureResult
    {
    }

    public class ResetContextResult
    {
        public string EcrId { get; internal set; }
        public string TerminalId { get; internal set; }
        public string ServiceId { get; internal set; }
    }

    public class ResetContextFailureResult : FailureResult
    {
    }

    public class TransactionResult
    {
        public TransactionType TransactionType { get; internal set; }
        public TransactionData TransactionData { get; internal set; }
        public PaymentInstrumentData PaymentInstrumentData { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public List<ReceiptDocument> Receipts { get; internal set; }
    }

    public class TransactionFailureResult : FailureResult
    {
        public TransactionType TransactionType { get; internal set; }
        public List<ReceiptDocument> Receipts { get; internal set; }
    }
}
