/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves. No terminal is attached: this file plays one. Each request is answered on a
 * worker thread, one request after another as a terminal works them, through the listener the
 * caller handed in, with an answer computed from the request:
 * - login/logout: the register's ECR is logged in or out (the login gives the receipts' line length).
 * - payment/refund: shows the amount, waits a moment for the card (an abort with the same ECR id
 *   cancels it then), approves the amount asked and gives a receipt text built from the request,
 *   printed to the line length given at login. The card read is a Visa test card.
 * - reversal: reverses an approved transaction of the open batch, found by its terminal id.
 * - reconciliation, and the ZREPORT admin function: close the batch and answer its totals
 *   (the ZREPORT prints them); other admin functions, reset context: answer success.
 * The batch and the transaction counter belong to the one terminal, shared by every VimApi.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Content;
using Verifone.Vim.Api.Common.TransactionTotals;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using Receipt = Verifone.Vim.Api.Common.Receipt.Receipt;
using ReceiptContent = Verifone.Vim.Api.Common.Receipt.ReceiptContent;
using ReceiptDocumentType = Verifone.Vim.Api.Common.Receipt.ReceiptDocumentType;
using ReceiptFormatType = Verifone.Vim.Api.Common.Receipt.ReceiptFormatType;

namespace Verifone.Vim.Api
{
    public interface IVimApi
    {
        void Login(LoginParameters loginParameters, ILoginResultListener listener);
        void Logout(LogoutParameters logoutParameters, ILogoutResultListener listener);
        void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener listener);
        void Abort(AbortParameters abortParameters);
        void StartAdmin(AdminParameters adminParameters, IAdminResultListener listener);
        void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener listener);
        void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener listener);
    }

    public class VimApi : IVimApi
    {
        /// <summary>
        /// A fixed id and serial in this stub, where a real terminal reports its own; the reversal
        /// lookup in RunTransaction finds a transaction only when the register names this same id.
        /// </summary>
        private const string TerminalId = "P400-STANDIN";
        private const string CardBrand = "Visa";
        private const string CardAid = "010";
        private const int DefaultLineLength = 40;
        /// <summary>
        /// No card is read in this stub: if no abort arrives within this wait, the transaction is
        /// approved for the amount asked, whereas a real terminal goes on only once a card is
        /// presented.
        /// </summary>
        private static readonly TimeSpan CardWait = TimeSpan.FromSeconds(2);

        private static readonly object Gate = new object();
        private static Task _queue = Task.FromResult(0);
        private static int _sequence;
        private static int _batchNumber;
        private static readonly List<BatchEntry> Batch = new List<BatchEntry>();

        private readonly List<PendingTransaction> _pending = new List<PendingTransaction>();
        private LoginParameters _login;

        private class BatchEntry
        {
            public TransactionType Type;
            public string TerminalTransactionId;
            public decimal Amount;
            public CurrencyType Currency;
            public string Brand;
        }

        private class PendingTransaction
        {
            public string EcrId;
            public CancellationTokenSource Abort = new CancellationTokenSource();
        }

        public void Login(LoginParameters loginParameters, ILoginResultListener listener)
        {
            Enqueue(() =>
            {
                _login = loginParameters;
                // Every login succeeds here with fixed values, whatever ids or credentials it
                // carries; this stub never calls OnFailure or OnTimeout of a login listener,
                // though the interface has both.
                listener.OnSuccess(new LoginResult
                {
                    TerminalSoftwareManufacturer = "Stand-in",
                    TerminalSoftwareName = "P400 terminal stand-in",
                    TerminalSoftwareVersion = typeof(VimApi).Assembly.GetName().Version.ToString(),
                    TerminalSerialNumber = TerminalId,
                    TerminalCapabilities = new List<string> { "Payment", "Refund", "Reversal", "Reconciliation", "Administration" },
                    TerminalGlobalStatus = "OK"
                });
            });
        }

        public void Logout(LogoutParameters logoutParameters, ILogoutResultListener listener)
        {
            Enqueue(() =>
            {
                _login = null;
                listener.OnSuccess(new LogoutResult());
            });
        }

        public void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener listener)
        {
            var pending = new PendingTransaction { EcrId = transactionParameters.EcrId };
            lock (_pending)
                _pending.Add(pending);
            Enqueue(() =>
            {
                try
                {
                    RunTransaction(transactionParameters, listener, pending.Abort.Token);
                }
                finally
                {
                    lock (_pending)
                        _pending.Remove(pending);
                }
            });
        }

        public void Abort(AbortParameters abortParameters)
        {
            lock (_pending)
            {
                foreach (var pending in _pending.Where(x => x.EcrId == abortParameters.EcrId))
                    pending.Abort.Cancel();
            }
        }

        public void StartAdmin(AdminParameters adminParameters, IAdminResultListener listener)
        {
            Enqueue(() =>
            {
                var service = adminParameters.ServiceIdentification.GetValueOrDefault();
                listener.OnDisplayRequest(new DisplayRequestData(service.ToString()));
                if (service == ServiceIdentificationType.ZREPORT)
                {
                    string batchNumber;
                    var totals = CloseBatch(out batchNumber);
                    listener.OnPrintRequest(new PrintRequestData(ReportText(batchNumber, totals)), null);
                }
                listener.OnSuccess(new AdminResult());
            });
        }

        public void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener listener)
        {
            Enqueue(() =>
            {
                string batchNumber;
                listener.OnSuccess(new ReconciliationResult
                {
                    ReconciliationType = ReconciliationType.SaleReconciliation,
                    TransactionTotals = CloseBatch(out batchNumber)
                });
            });
        }

        public void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener listener)
        {
            Enqueue(() =>
            {
                listener.OnSuccess(new ResetContextResult
                {
                    EcrId = resetContextParameters.EcrId,
                    TerminalId = TerminalId,
                    ServiceId = NextNumber()
                });
            });
        }

        private static void Enqueue(Action work)
        {
            lock (Gate)
                _queue = _queue.ContinueWith(_ => work(), TaskScheduler.Default);
        }

        private static string NextNumber()
        {
            lock (Gate)
                return (++_sequence).ToString("D6", CultureInfo.InvariantCulture);
        }

        private void RunTransaction(TransactionParameters parameters, ITransactionResultListener listener, CancellationToken abort)
        {
            var type = parameters.TransactionType;
            decimal amount = parameters.Amount;
            CurrencyType currency = parameters.Currency.GetValueOrDefault();
            BatchEntry original = null;
            if (type == TransactionType.Reversal)
            {
                lock (Gate)
                    original = Batch.FirstOrDefault(x => x.Type != TransactionType.Reversal && parameters.TerminalId == TerminalId && x.TerminalTransactionId == parameters.TerminalTransactionId.Id);
                if (original == null || original.Amount != amount)
                {
                    listener.OnDisplayRequest(new DisplayRequestData("Declined"));
                    listener.OnFailure(new TransactionFailureResult
                    {
                        TransactionType = type,
                        Error = ErrorType.Declined,
                        AdditionalReason = original == null
                            ? "No transaction " + parameters.TerminalTransactionId.Id + " of terminal " + parameters.TerminalId + " in the open batch"
                            : "The amount differs from the transaction to reverse",
                        Receipts = new List<Receipt>()
                    });
                    return;
                }
                currency = original.Currency;
            }

            listener.OnDisplayRequest(new DisplayRequestData(Title(type) + " " + Money(amount, currency) + (type == TransactionType.Reversal ? "" : " - present card")));
            if (abort.WaitHandle.WaitOne(CardWait))
            {
                listener.OnDisplayRequest(new DisplayRequestData("Transaction cancelled"));
                listener.OnFailure(new TransactionFailureResult
                {
                    TransactionType = type,
                    Error = ErrorType.Aborted,
                    AdditionalReason = "Aborted by the register",
                    Receipts = new List<Receipt> { MakeReceipt(ReceiptText(parameters, amount, currency, null, "CANCELLED")) }
                });
                return;
            }

            var terminalTransactionId = new TransactionId(NextNumber(), DateTime.Now);
            lock (Gate)
            {
                if (original != null)
                    Batch.Remove(original);
                else
                    Batch.Add(new BatchEntry { Type = type, TerminalTransactionId = terminalTransactionId.Id, Amount = amount, Currency = currency, Brand = CardBrand });
            }

            listener.OnDisplayRequest(new DisplayRequestData("Approved"));
            listener.OnSuccess(new TransactionResult
            {
                TransactionType = type,
                TransactionData = new TransactionData
                {
                    Card = new Card { AID = CardAid },
                    AmountDetails = new AmountDetails()
                },
                PaymentInstrumentData = new PaymentInstrumentData { CardData = new CardData { PaymentBrand = CardBrand } },
                TerminalTransactionId = terminalTransactionId,
                Receipts = new List<Receipt> { MakeReceipt(ReceiptText(parameters, amount, currency, terminalTransactionId, "APPROVED")) }
            });
        }

        /// <summary>Totals of the open batch per brand and currency; the batch is then closed.</summary>
        private static List<TransactionTotal> CloseBatch(out string batchNumber)
        {
            lock (Gate)
            {
                batchNumber = (++_batchNumber).ToString(CultureInfo.InvariantCulture);
                string hostReconciliationId = batchNumber;
                var totals = Batch
                    .GroupBy(x => new { x.Brand, x.Currency })
                    .Select(g => new TransactionTotal
                    {
                        PaymentInstrumentType = PaymentInstrumentType.Card,
                        HostReconciliationId = hostReconciliationId,
                        CardBrand = g.Key.Brand,
                        PaymentCurrency = g.Key.Currency,
                        PaymentTotals = g.GroupBy(x => x.Type == TransactionType.Refund ? TransactionTotalType.Credit : TransactionTotalType.Debit)
                            .Select(t => new PaymentTotal { TransactionTotalType = t.Key, TransactionCount = t.Count(), TransactionAmount = t.Sum(x => x.Amount) })
                            .ToList()
                    })
                    .ToList();
                Batch.Clear();
                return totals;
            }
        }

        private string ReportText(string batchNumber, List<TransactionTotal> totals)
        {
            var text = new StringBuilder();
            Center(text, "Z REPORT");
            Pair(text, "Terminal", TerminalId);
            Pair(text, "Batch", batchNumber);
            Pair(text, "Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            if (totals.Count == 0)
                text.AppendLine("No transactions");
            foreach (var total in totals)
            {
                text.AppendLine();
                text.AppendLine(total.CardBrand + " " + total.PaymentCurrency);
                foreach (var paymentTotal in total.PaymentTotals)
                {
                    string label = (paymentTotal.TransactionTotalType == TransactionTotalType.Debit ? "Purchases" : "Refunds") + " (" + paymentTotal.TransactionCount + ")";
                    Pair(text, label, Money(paymentTotal.TransactionAmount, total.PaymentCurrency));
                }
            }
            return text.ToString();
        }

        private string ReceiptText(TransactionParameters parameters, decimal amount, CurrencyType currency, TransactionId terminalTransactionId, string outcome)
        {
            var text = new StringBuilder();
            Center(text, Title(parameters.TransactionType).ToUpperInvariant());
            Pair(text, "Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            Pair(text, "Terminal", TerminalId);
            Pair(text, "ECR", parameters.EcrId);
            Pair(text, "ECR ref.", parameters.EcrTransactionId.Id + " " + parameters.EcrTransactionId.TimeStamp.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            if (parameters.TransactionType == TransactionType.Reversal)
                Pair(text, "Reverses", parameters.TerminalTransactionId.Id);
            if (terminalTransactionId != null)
            {
                Pair(text, "Terminal ref.", terminalTransactionId.Id);
                Pair(text, "Card", CardBrand);
            }
            Pair(text, "Amount", Money(amount, currency));
            text.AppendLine();
            Center(text, outcome);
            return text.ToString();
        }

        private static Receipt MakeReceipt(string text)
        {
            return new Receipt
            {
                DocumentType = ReceiptDocumentType.Customer,
                SignatureRequired = false,
                Content = new ReceiptContent { Format = ReceiptFormatType.Plain, Text = new ContentText(text) }
            };
        }

        private int LineLength
        {
            get { return _login != null && _login.EcrPrinterLineLength > 0 ? _login.EcrPrinterLineLength : DefaultLineLength; }
        }

        private void Center(StringBuilder text, string line)
        {
            text.AppendLine(line.PadLeft((LineLength + line.Length) / 2));
        }

        private void Pair(StringBuilder text, string label, string value)
        {
            if (label.Length + 1 + value.Length > LineLength)
            {
                text.AppendLine(label);
                text.AppendLine(value.PadLeft(LineLength));
            }
            else
                text.AppendLine(label + value.PadLeft(LineLength - label.Length));
        }

        private static string Title(TransactionType type)
        {
            return type == TransactionType.Payment ? "Purchase" : type.ToString();
        }

        private static string Money(decimal amount, CurrencyType currency)
        {
            return currency + " " + amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
