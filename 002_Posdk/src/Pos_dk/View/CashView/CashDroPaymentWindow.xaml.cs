/*
 * Runs one CashDro cash transaction inside a WPF window, either a sale that collects cash for a
 * fixed amount or a refund that pays it out, depending on the mode given to the constructor. On
 * load the window starts the matching flow. Each flow opens a CashDroClientService, starts an
 * operation and acknowledges it, then polls its status about once a second and copies the inserted
 * and returned totals into the text fields. Outcomes go into PaymentResult, and for closes made
 * from code also into DialogResult, after _isClosingByCode is set so that OnClosing lets the close
 * through. The shared _cts blocks a second start while one exists, and the cancel, card and retry
 * paths cancel it to stop the polling loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Pos_dk.Models.CashDro;
using Pos_dk.Repository;
using Pos_dk.Services.CashDro;

namespace Pos_dk.View.CashView
{
    public partial class CashDroPaymentWindow : Window
    {
        /// <summary>
        /// Sale runs StartPaymentAsync on load; Refund runs RefundWithCashDroAsync and hides the
        /// card button.
        /// </summary>
        public enum CashDroMode
        {
            Sale = 0,
            Refund = 1,
        }

        /// <summary>
        /// The amount to collect in a sale or pay out in a refund, and the target every completion
        /// check compares against.
        /// </summary>
        private readonly decimal _amount;
        private readonly string _invoiceId;
        private readonly GetData _getData;

        /// <summary>
        /// Non-null from the start of a sale onward; StartPaymentAsync returns at once while it is
        /// set, so retry clears it before starting again.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Id the machine returned for the current operation; 0 means none was started, and
        /// CancelCashPaymentAsync then looks the id up instead.
        /// </summary>
        private long _operationId;

        /// <summary>
        /// Set just before any Close from code so that OnClosing does not veto the close while
        /// BtnClose is disabled.
        /// </summary>
        private bool _isClosingByCode;
        public CashDroPaymentResultModel PaymentResult { get; private set; }
        /// <summary>
        /// Assigned by each flow's using block, so it is disposed when that flow leaves the block.
        /// </summary>
        private CashDroClientService _client;
        /// <summary>
        /// Latest polled status, read by the card button to record how much cash went in before the
        /// switch to card.
        /// </summary>
        private CashDroOperationStatus _lastStatus;
        private readonly CashDroMode _mode;

        /// <summary>
        /// Passes a null invoice id.
        /// </summary>
        public CashDroPaymentWindow(decimal amount, CashDroMode mode) : this(amount, null, mode)
        {
        }

        public CashDroPaymentWindow(decimal amount, string invoiceId, CashDroMode mode)
        {
            InitializeComponent();

            _amount = amount;
            _mode = mode;
            _invoiceId = invoiceId;
            _getData = new GetData();

            // Two decimals in the current culture, e.g. 12.5 shows as 12.50 under a culture that
            // uses a dot.
            TxtAmountDue.Text = _amount.ToString("0.00");
            TxtInserted.Text = "0.00";
            TxtReturned.Text = "0.00";

            if (_mode == CashDroMode.Sale)
                TxtStatus.Text = "Starting...";
            else if (_mode == CashDroMode.Refund)
                TxtStatus.Text = "Preparing refund...";


            // Hide card rest for refund mode
            if (_mode == CashDroMode.Refund)
                BtnCardRest.Visibility = Visibility.Collapsed;

            // Created up front so every handler can set fields without a null check; the values
            // stay at their defaults until a flow or button fills them.
            PaymentResult = new CashDroPaymentResultModel();
        }

        /// <summary>
        /// async void so the WPF event can await; both flows catch exceptions inside their own try
        /// blocks.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mode == CashDroMode.Sale)
                await StartPaymentAsync();
            else
                await RefundWithCashDroAsync();
        }

        /// <summary>
        /// Polls until the machine reports Finished, then marks the operation imported and fills
        /// PaymentResult; unlike StartPaymentAsync it does not stop early once enough cash is in,
        /// and it disposes the client in finally.
        /// </summary>
        private async Task StartPaymentAsyncOLd1()
        {
            if (_cts != null)
                return;

            _cts = new CancellationTokenSource();

            try
            {
                BtnCancel.IsEnabled = true;
                BtnClose.IsEnabled = false;
                BtnCardRest.IsEnabled = true;

                _client = new CashDroClientService();

                _operationId = await _client.StartSaleAsync(_amount, null, _cts.Token);

                TxtStatus.Text = "Waiting for customer...";

                await _client.AcknowledgeOperationAsync(_operationId, _cts.Token);

                CashDroOperationStatus status;

                do
                {
                    _cts.Token.ThrowIfCancellationRequested();

                    status = await _client.AskOperationAsync(_operationId, _cts.Token);

                    _lastStatus = status;
                    TxtStatus.Text = status.State.ToString();

                    TxtInserted.Text = status.TotalIn.ToString("0.00");
                    TxtReturned.Text = status.TotalOut.ToString("0.00");

                    // The delay observes the token, so a cancel during the wait ends the loop at
                    // once with OperationCanceledException.
                    await Task.Delay(1000, _cts.Token);
                }
                while (status.State != CashDroOperationState.Finished);


                // The operation is marked imported only after Finished, so a cancelled or failed
                // run is never marked here.
                await _client.SetOperationImportedAsync(_operationId, _cts.Token);

                PaymentResult.Success = true;
                PaymentResult.Cancelled = false;
                PaymentResult.OperationId = _operationId;
                PaymentResult.Inserted = status.TotalIn;
                PaymentResult.Returned = status.TotalOut;

                TxtStatus.Text = "Finished";
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;
            }
            catch (OperationCanceledException)
            {
                PaymentResult.Success = false;
                PaymentResult.Cancelled = true;
                PaymentResult.OperationId = _operationId;

                TxtStatus.Text = "Cancelled";
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;
            }
            catch (CashDroException ex)
            {
                PaymentResult.Success = false;
                PaymentResult.Cancelled = false;
                PaymentResult.ErrorMessage = ex.Code + " - " + ex.CashDroErrorMessage;

                TxtStatus.Text = "Error: " + PaymentResult.ErrorMessage;
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;
            }
            catch (Exception ex)
            {
                PaymentResult.Success = false;
                PaymentResult.Cancelled = false;
                PaymentResult.ErrorMessage = ex.Message;

                TxtStatus.Text = "Error: " + ex.Message;
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;
            }
            finally
            {
                _client?.Dispose();
                _client = null;              
            }
        }

        /// <summary>
        /// Main sale flow: starts a sale, retrying while the machine is busy, then polls every
        /// second and closes the window with DialogResult true as soon as the inserted cash reaches
        /// the amount.
        /// </summary>
        private async Task StartPaymentAsync()
        {
            if (_cts != null)
            {
                return;
            }

            _cts = new CancellationTokenSource();

            try
            {
                BtnCancel.IsEnabled = true;
                BtnCardRest.IsEnabled = true;
                // BtnClose stays enabled during the sale, so OnClosing does not block a user
                // close; the close button itself runs the cancel path.
                BtnClose.IsEnabled = true;
                MyProgressBar.Visibility = Visibility.Visible;

                TxtStatus.Text = "Starting...";

                using (_client = new CashDroClientService())
                {
                    // This retries while CashDro is busy
                    _operationId = await StartSaleWhenReadyAsync(_cts.Token);

                    await _client.AcknowledgeOperationAsync(_operationId, _cts.Token);

                    if (_mode == CashDroMode.Sale)
                        TxtStatus.Text = "Waiting for customer to insert cash...";
                    else
                        TxtStatus.Text = "Dispensing cash...";

                    // A null status or a Finished state breaks out without filling PaymentResult,
                    // which leaves the window open with its buttons as they were.
                    while (!_cts.Token.IsCancellationRequested)
                    {
                        var status = await _client.AskOperationAsync(_operationId, _cts.Token);
                        _lastStatus = status;

                        if (status == null)
                        {
                            break;
                        }
                        TxtInserted.Text = status.TotalIn.ToString("0.00");
                        TxtReturned.Text = status.TotalOut.ToString("0.00");

                        // Executing gets a friendly message; any other state shows its enum name.
                        TxtStatus.Text =
                            status.State == CashDroOperationState.Executing
                                ? "Processing cash payment..."
                                : status.State.ToString();

                        // Completion is judged on the cash inserted, not on the machine state:
                        // with an amount of 100.00 and TotalIn of 120.00 the sale succeeds at
                        // once, and Returned holds whatever TotalOut the machine has reported by
                        // then.
                        if (status.TotalIn >= _amount)
                        {
                            BtnCancel.IsEnabled = false;
                            BtnClose.IsEnabled = false;
                            BtnCardRest.IsEnabled = false;

                            PaymentResult.Success = true;

                            PaymentResult.OperationId = _operationId;
                            PaymentResult.Inserted = status.TotalIn;
                            PaymentResult.Returned = status.TotalOut;

                            TxtStatus.Text = "Cash payment complete";
                            TxtStatus.Foreground = Brushes.Green;

                            // Must come before Close, because BtnClose was just disabled and
                            // OnClosing would otherwise cancel the close.
                            _isClosingByCode = true;
                            // Reports success to the caller of ShowDialog.
                            this.DialogResult = PaymentResult.Success;

                            MyProgressBar.Visibility = Visibility.Collapsed;
                            Close();
                            return;
                        }

                        if (status.State == CashDroOperationState.Finished)
                        {
                            break;
                        }

                        await Task.Delay(1000, _cts.Token);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation lands here, whether it comes from the card, cancel or retry button
                // or from a token-aware delay; the retry button is shown so the sale can be
                // started again.
                BtnRetry.Visibility = Visibility.Visible;
                
                BtnRetry.IsEnabled = true;
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;

                TxtStatus.Text = "Timeout Cancelled: " + ex.Message;
                TxtStatus.Foreground = Brushes.Red;
                MyProgressBar.Visibility = Visibility.Collapsed;
            }
            catch (CashDroException cashDroEx)
            {
                // Other machine errors show their code and message and offer a retry;
                // PaymentResult is left unchanged.
                BtnRetry.Visibility = Visibility.Visible;
                BtnRetry.IsEnabled = true;
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;

                TxtStatus.Text =
                    $"Error: {cashDroEx.Code} - {cashDroEx.CashDroErrorMessage}";

                TxtStatus.Foreground = Brushes.Red;
                MyProgressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                BtnRetry.Visibility = Visibility.Visible;
                BtnRetry.IsEnabled = true;
                BtnCancel.IsEnabled = false;
                BtnCardRest.IsEnabled = false;
                BtnClose.IsEnabled = true;

                TxtStatus.Text = "Error: " + ex.Message;
                TxtStatus.Foreground = Brushes.Red;
                MyProgressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switches the rest of the payment to card: waits two seconds, stops polling, records the
        /// cash inserted so far as a successful partial cash result and closes with DialogResult
        /// true. With an amount of 100.00 and a last polled TotalIn of 40.00, Inserted is 40.00 and
        /// Returned is 0.
        /// </summary>
        private async void BtnCardRest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnCardRest.IsEnabled = false;
                BtnCancel.IsEnabled = false;

                // give CashDro 2 seconds to finish if operation is still running
                await Task.Delay(2000);

                // Cancelling the token also makes StartPaymentAsync's pending await end with
                // OperationCanceledException.
                _cts?.Cancel();

                // Falls back to 0 when no status was ever polled.
                decimal inserted = _lastStatus?.TotalIn ?? 0m;

                PaymentResult.Success = true;
                PaymentResult.Cancelled = false;
                PaymentResult.OperationId = _operationId;
                PaymentResult.Inserted = inserted;
                PaymentResult.Returned = 0m;

                TxtStatus.Text = "Continuing with card...";

                // If setting DialogResult throws, as WPF does when the window was not opened with
                // ShowDialog, the method returns without calling Close.
                try
                {
                    _isClosingByCode = true;
                    this.DialogResult = true;
                    Close();
                }
                catch (Exception)
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                TxtStatus.Text = "Error: " + ex.Message;
                BtnClose.IsEnabled = true;
            }
        }


        /// <summary>
        /// Waits half a second and returns true for any amount.
        /// </summary>
        private async Task<bool> PayRemainingByCardAsync(decimal amount)
        {
            await Task.Delay(500);
            return true;
        }

        /// <summary>
        /// The Cancel and Close buttons share one path: both try to cancel the current operation on
        /// the machine before the window may close.
        /// </summary>
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            await CancelCashPaymentAsync(_operationId);
        }

        private async void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            await CancelCashPaymentAsync(_operationId);
        }

        /// <summary>
        /// Blocks user closes, such as from the title bar, while BtnClose is disabled, which covers
        /// a payment that is completing and a cancel in progress; code sets _isClosingByCode to
        /// bypass this.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!_isClosingByCode && !BtnClose.IsEnabled)
            {
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Asks the machine to finalize the current operation, polls every second until it reports
        /// Finished, marks it imported and copies the totals into PaymentResult. It takes no token,
        /// so the loop runs until Finished or an exception, and it relies on _operationId from an
        /// earlier start.
        /// </summary>
        public async Task FinalizeCashPaymentAsync()
        {
            using (_client = new CashDroClientService())
            {
                await _client.FinalizeOperationAsync(_operationId);

                CashDroOperationStatus status;

                do
                {
                    status = await _client.AskOperationAsync(_operationId);

                    // The delay comes after the check, so even an immediate Finished costs one
                    // extra second.
                    await Task.Delay(1000);

                }
                while (status.State != CashDroOperationState.Finished);

                await _client.SetOperationImportedAsync(_operationId);

                PaymentResult.Success = true;
                PaymentResult.Inserted = status.TotalIn;
                PaymentResult.Returned = status.TotalOut;
            }
           
        }



        /// <summary>
        /// Cancellation of a cash payment.
        /// </summary>
        public async Task CancelCashPaymentAsync(long operationId)
        {
            // All buttons are disabled first so a second click cannot start a parallel cancel;
            // with BtnClose disabled, OnClosing also refuses user closes in the meantime.
            BtnRetry.IsEnabled = false;
            BtnCancel.IsEnabled = false;
            BtnCardRest.IsEnabled = false;
            BtnClose.IsEnabled = false;
            TxtStatus.Text = "Cancelling...";

            // The field takes precedence over the argument; the buttons pass the field anyway, so
            // the argument only counts when a caller passes its own id.
            long localOperationId = _operationId > 0 ? _operationId : operationId;
  
            // Fallback: look up the stored cash machine operation for this computer
            if (localOperationId < 1)
            {
                var activeOp = await _getData.SaleHeaderCashMachineByComputerIdAsync();
                // A missing record leaves the id at 0, which skips the retry loop below.
                localOperationId = activeOp?.OperationId ?? 0;
            }

            // Try cancelling the operation up to 20 times
            bool cancelConfirmed = false;
            try
            {
                // Each attempt uses a fresh client and stops at the first non-null reply; an
                // exception is not retried but ends all attempts in the catch. With a known id of
                // 0 the loop does not run.
                for (int attempt = 0; attempt < 20 && localOperationId > 0; attempt++)
                {
                    using (var client = new CashDroClientService())
                    {
                        var result = await client.CancelOperationAsync(localOperationId);
                        if (result != null)
                        {
                            cancelConfirmed = true;
                            break; // success — exit retry loop
                        }

                    }
                }

                if (!cancelConfirmed)
                    TxtStatus.Text = "Cancel was not confirmed";
            }
            catch (Exception ex)
            {
                TxtStatus.Text = "Error: " + ex.Message;
            }

            // The window stays open with its buttons re-enabled only when a real operation id is
            // held and the cancel went unconfirmed; an unconfirmed cancel with _operationId 0, for
            // example after a lookup that found nothing, still falls through and closes as
            // cancelled.
            if (!cancelConfirmed && _operationId > 0)
            {
                BtnCancel.IsEnabled = true;
                BtnCardRest.IsEnabled = true;
                BtnClose.IsEnabled = true;
                return;
            }

            // Marks the result cancelled before closing; Inserted and Returned keep their earlier
            // values.
            PaymentResult.Success = false;
            PaymentResult.Cancelled = true;
            PaymentResult.OperationId = _operationId;

            // Stops any polling loop that is still running; the window closes either way.
            _cts?.Cancel();

            try
            {
                _isClosingByCode = true;
                this.DialogResult = false;
                Close();
            }
            catch (Exception)
            {
                return;
            }

        }

        /// <summary>
        /// Restarts the sale from scratch: cancels the old token and clears the id and last status
        /// so that a later cancel or card switch does not use the failed operation, resets the
        /// totals and calls StartPaymentAsync.
        /// </summary>
        private async void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnRetry.IsEnabled = false;
                TxtStatus.Text = "Retrying...";

                _cts?.Cancel();

                // Must be null, or StartPaymentAsync's guard returns without starting.
                _cts = null;
                _operationId = 0;
                _lastStatus = null;

                TxtInserted.Text = "0.00";
                TxtReturned.Text = "0.00";

                await StartPaymentAsync();
            }
            catch (Exception ex)
            {
                TxtStatus.Text = "Retry failed: " + ex.Message;
                BtnRetry.IsEnabled = true;
            }
        }

        /// <summary>
        /// Refund flow: asks the machine to pay out the amount, polls every second until Finished,
        /// then checks that the full amount went out. Only a full payout is marked imported and
        /// closes the window; a short payout leaves the window open with Close enabled and Success
        /// false.
        /// </summary>
        public async Task RefundWithCashDroAsync()
        {
            try
            {
                TxtStatus.Text = "Dispensing cash...";

                using (_client = new CashDroClientService())
                {
                    long payOperationId = await _client.StartPaymentAsync(_amount, null);
                    _operationId = payOperationId;

                    await _client.AcknowledgeOperationAsync(_operationId);

                    CashDroOperationStatus status;

                    do
                    {
                        // The delay comes before each query, so the first status is read one
                        // second after the acknowledgement.
                        await Task.Delay(1000);

                        status = await _client.AskOperationAsync(_operationId);

                        TxtInserted.Text = status.TotalIn.ToString("0.00");
                        // Math.Abs shows the paid-out total, and compares it, regardless of its
                        // sign.
                        TxtReturned.Text = Math.Abs(status.TotalOut).ToString("0.00");

                        TxtStatus.Text = status.State.ToString();
                    }
                    while (status.State != CashDroOperationState.Finished);

                    decimal dispensedReturn = Math.Abs(status.TotalOut);
                    decimal notAvailable = status.AmountChangeNotAvailable;

                    PaymentResult.OperationId = _operationId;

                    MyProgressBar.Visibility = Visibility.Collapsed;

                    // Example: a refund of 50.00 with TotalOut of -30.00 gives dispensedReturn
                    // 30.00, which falls short, so the refund fails; any positive
                    // AmountChangeNotAvailable also fails it, even when the total matches.
                    if (notAvailable > 0 || dispensedReturn < _amount)
                    {
                        TxtStatus.Text = "CashDro could not pay full refund";

                        TxtStatus.Foreground = Brushes.Red;

                        PaymentResult.Success = false;

                        BtnCancel.IsEnabled = false;
                        BtnClose.IsEnabled = true;

                        return;
                    }



                    // Only a full refund is marked imported; a short one is left unmarked.
                    await _client.SetOperationImportedAsync(_operationId);


                    TxtStatus.Text = "Refund completed";
                    TxtStatus.Foreground = Brushes.Green;

                    BtnCancel.IsEnabled = false;

                    PaymentResult.Returned = Math.Abs(status.TotalOut);
                    PaymentResult.Success = true;

                    // Close is called without setting DialogResult; PaymentResult.Success carries
                    // the outcome.
                    _isClosingByCode = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure lands here, including one before an operation id exists;
                // PaymentResult.Success keeps its prior value.
                TxtStatus.Text = "Error: " + ex.Message;
                TxtStatus.Foreground = Brushes.Red;
                BtnRetry.IsEnabled = true;
            }
        }

        /// <summary>
        /// Keeps trying to start a sale until the machine returns a non-zero id. A 0 id costs two
        /// seconds per round, one before and one after the busy message, and a busy exception as
        /// judged by CashDroBusyHelper costs one second. Any other exception propagates to
        /// StartPaymentAsync, and the token ends the loop with OperationCanceledException.
        /// </summary>
        private async Task<long> StartSaleWhenReadyAsync(CancellationToken token)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();

                try
                {
                    TxtStatus.Text = "Sending payment to cash machine...";
                    TxtStatus.Foreground = Brushes.Black;

                    long operationId = await _client.StartSaleAsync(_amount, null, token);

                    // 0 means no operation was started.
                    if (operationId == 0)
                    {
                        await Task.Delay(1000, token);
                        TxtStatus.Text = "Cash machine is busy. Waiting...";
                        TxtStatus.Foreground = Brushes.DarkOrange;
                        await Task.Delay(1000, token);
                        continue;
                    }

                    return operationId;
                }
                catch (Exception ex) when (CashDroBusyHelper.IsBusyException(ex))
                {
                    await Task.Delay(1000, token);
                }
            }
        }

        /// <summary>
        /// Same retry pattern for a payout, but only busy exceptions trigger a retry; whatever id
        /// the start returns, 0 included, is passed back.
        /// </summary>
        private async Task<long> StartRefundWhenReadyAsync(CancellationToken token)
        {
            while (true)
            {
                token.ThrowIfCancellationRequested();

                try
                {
                    TxtStatus.Text = "Sending refund to cash machine...";
                    TxtStatus.Foreground = Brushes.Black;

                    return await _client.StartPaymentAsync(_amount, null, token);
                }
                catch (Exception ex) when (CashDroBusyHelper.IsBusyException(ex))
                {
                    TxtStatus.Text = "Cash machine is busy. Waiting...";
                    TxtStatus.Foreground = Brushes.DarkOrange;
                    await Task.Delay(1000, token);
                }
            }
        }
    }

    public static class CashDroBusyHelper
    {
        /// <summary>
        /// Only a CashDroException whose Code is one of the four listed values counts as busy; any
        /// other exception, or null, yields false, so the caller's filter lets it propagate.
        /// </summary>
        public static bool IsBusyException(Exception ex)
        {
            var cashDro = ex as CashDroException;
            if (cashDro != null)
            {
                return cashDro.Code == -2
                    || cashDro.Code == -1900
                    || cashDro.Code == -998
                    || cashDro.Code == -999;
            }

            return false;
        }
    }
}
