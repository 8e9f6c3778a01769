/*
 * Polls the payment terminal API every half second, for up to 125 seconds, for the transaction
 * identified by uti. Progress is shown in vexelPayDialogBox.Status, and terminal log entries are
 * written at start, on empty responses, on exceptions and at completion. The result tuple has
 * three outcomes: a model with a null flag when status value 10 appears, a model with false when a
 * cardholder receipt comes with status 12, and no model with true when the API message mentions
 * "uti". Any other exit, including a blank uti, a timeout or repeated empty responses, returns no
 * model and false.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.VexelPay;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View.Terminals;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using Window = System.Windows.Window;

namespace Pos_dk.View.Sale;

/// <summary>
/// Interaction logic for DynamicSaleView.xaml
/// </summary>
public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// The third tuple element is nullable so the status-10 result (null) can be told apart from a
    /// receipt-complete result (false).
    /// </summary>
    private async Task<(DALVARIOResponseModel? transaction, bool? IsTransProblem)> GetTransaction(string uti, string? reference)
    {
        if (string.IsNullOrWhiteSpace(uti)) return (transaction: null, IsTransProblem: false);
        bool IsTransProblem = false;
        DALVARIOPaxTerminalApi dalvarioPaxTerminalApi = new DALVARIOPaxTerminalApi();
        (DALVARIOResponseModel? Item1, string? Item2) transaction = (new DALVARIOResponseModel(), string.Empty);
        DateTime startTime = DateTime.Now;
        // The deadline is checked only at the top of each pass, so a slow API call or the 1 s
        // exception pause can run past 125 s.
        TimeSpan timespan = TimeSpan.FromSeconds(125);
        await _addData.TerminalLogAsync(new()
        {
            Reference = reference,
            Uti = uti,
            Amount = 0M,
            Title = nameof(GetTransaction),
            Status = "Start"
        });
        // While CheckTerminalStatusAsync reports true, three empty responses (counter 0, 1 and 2)
        // are retried, and the fourth ends polling.
        int counter = 0;
        while ((DateTime.Now - startTime) < timespan)
        {
            await Task.Delay(500);
            try
            {
                transaction = await dalvarioPaxTerminalApi.GetTransactionAsync(uti);
                if (transaction.Item1 is null)
                {
                    vexelPayDialogBox.Status = transaction.Item2 ?? "Waite...";
                    bool isTerminalAndInternetAvailable = await CheckTerminalStatusAsync(startTime, timespan);

                    await _addData.TerminalLogAsync(new()
                    {
                        Reference = reference,
                        Uti = uti,
                        Amount = 0M,
                        Title = nameof(GetTransaction),
                        Description = $"isTerminalAndInternetAvailable: {isTerminalAndInternetAvailable}, {transaction.Item2}",
                        Status = "Object is null",
                    });
                    // An API message containing "uti", in any letter case, ends polling at once
                    // and flags the result as a transaction problem.
                    if (!string.IsNullOrWhiteSpace(transaction.Item2) && transaction.Item2.ToLower().Contains("uti"))
                    {
                        IsTransProblem = true;
                        break;

                    }


                    if (isTerminalAndInternetAvailable && counter <= 2)
                    {
                        counter++;
                        continue;
                    }


                    // Reached on an empty response when the terminal check is false or the retries
                    // are used up. Polling stops and the method returns no model and false.
                    break;
                }

                var model = transaction.Item1;
                vexelPayDialogBox.Status = model?.GetStatusesList()?.Where(x => x.statusValue != 12)?.LastOrDefault()?.statusDescription ?? "Please Wait...";
                if (!string.IsNullOrWhiteSpace(transaction.Item1?.Statuses))
                {
                    var receiptResult = transaction.Item1?.CardholderReceipt is not null;
                    var statusesList = transaction.Item1?.GetStatusesList();
                    var isCardReadRemoved = statusesList.Any(x => x.statusValue == 12);
                    // Status value 10 returns at once with a null flag, before the receipt check
                    // and without an End log entry.
                    if (statusesList.Any(x => x.statusValue == 10))
                    {
                        return (Item1: transaction.Item1, null);

                    }
                    // Completion needs both a cardholder receipt and a status 12 entry; with only
                    // one of them, polling continues. AmountTrans is logged divided by 100, so
                    // 12550 becomes 125.50.
                    if (receiptResult && isCardReadRemoved)
                    {
                        await _addData.TerminalLogAsync(new()
                        {
                            Reference = transaction.Item1!.MerchantReference,
                            Uti = uti,
                            Amount = (decimal)transaction.Item1.AmountTrans / 100M,
                            Title = nameof(GetTransaction),
                            Description = JsonConvert.SerializeObject(transaction.Item1),
                            Status = "End"
                        });

                        return (Item1: transaction.Item1, IsTransProblem);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception does not end polling. It is logged, the cancel button is hidden,
                // and an extra 1 s pause comes before the next try, all inside the same 125 s
                // window.
                GlobalInfo.WriteLog(nameof(GetTransaction), nameof(DynamicSaleView), exception.Message);
                vexelPayDialogBox.CancelButtonVisibility = Visibility.Collapsed;
                vexelPayDialogBox.Status = exception.Message + ", Try connecting again_";
                await _addData.TerminalLogAsync(new()
                {
                    Reference = reference,
                    Uti = uti,
                    Amount = 0M,
                    Title = nameof(GetTransaction),
                    Description = exception.Message,
                    Status = "Exception"
                });
                await Task.Delay(1000);
                continue;
            }
        }

        // Reached on timeout or after a break. IsTransProblem is true only after the "uti"
        // message.
        return (transaction: null, IsTransProblem: IsTransProblem);
    }
}
