/*
 * Reviews and edits one register's end-of-day cash count. On construction it builds an input box
 * for each coin, note and revenue payment type, then searches counts for the date in
 * textBoxDateFrom, restricted to GlobalInfo.ComputerId. A single match is loaded straight away by
 * ShowKasseAfstemningDetalis; several matches fill a list, and picking a row loads that count.
 * Typing into the boxes updates moneyList, and Beregne recomputes the totals and the difference
 * from moneyList, uLValutae, kasseTotale and startBelobe. Saving writes the counts back through
 * UpdateData and may post a voucher to the accounting integration. Both print paths save first,
 * and ResetAll clears the shared fields between loads.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.E_conomic;
using Pos_dk.Services.Print;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DailyReportEditView.xaml
    /// </summary>
    public partial class DailyReportEditView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Brush for a zero difference in TextBoxDifIAlt_Changed. It is read once from application
        /// resources when the view is created.
        /// </summary>
        private readonly Brush primaryHueMidBrush =
                         (Brush)Application.Current.Resources["PrimaryHueMidBrush"];

        /// <summary>
        /// Brush for a positive difference. A negative difference is drawn with a red brush
        /// instead.
        /// </summary>
        private readonly Brush secondaryHueMidBrush =
                         (Brush)Application.Current.Resources["SecondaryHueMidBrush"];

        /// <summary>
        /// Used only by BtnZbonPrint_Click to print the Z receipt for globalKasseAfstemninId.
        /// </summary>
        private readonly PrintServices _printServices;

        private AddData _addData;
        private GetData _getData;
        private UpdateData _updateData;
        /// <summary>
        /// One entry per coin or note, with PaymentId 0 and Amount = Qty * Value. One entry per
        /// revenue payment, with PaymentId set to the payment id, Qty 1 and Amount typed directly.
        /// Beregne and SaveData take every total from this list.
        /// </summary>
        private List<MoneyModel> moneyList = new();
        private List<DailyReportStartAmountModel> StartAmounts { get; set; } = new();
        /// <summary>
        /// Id of the counting record behind the loaded report. It is 0 when nothing is loaded, and
        /// SaveData then writes nothing and returns true.
        /// </summary>
        private int pengOptalingId;
        /// <summary>
        /// Totals written by Beregne. totale covers everything counted (cash, foreign currency and
        /// digital); kontante covers cash plus foreign currency only.
        /// </summary>
        private decimal totale = 0;
        private decimal kontante = 0;
        private decimal uLValutae = 0;
        /// <summary>
        /// System sales total plus the start amount, set when a report is loaded. Beregne subtracts
        /// it from totale to get the difference.
        /// </summary>
        private decimal kasseTotale = 0;
        private decimal dife = 0;
        private decimal totalMontere = 0;
        private decimal kontantTotale = 0;
        /// <summary>
        /// Holds the start amount negated, so adding it removes the float from the counted total.
        /// Example: start 500 and counted 2500 display 2000 in textBoxTotale.
        /// </summary>
        private decimal startBelobe = 0;
        /// <summary>
        /// Report id used when saving cash, bank and tips figures and when printing the Z receipt.
        /// ResetAll sets it back to 0.
        /// </summary>
        private int globalKasseAfstemninId;
        /// <summary>
        /// Translated texts keyed by message code. Until the language load below completes, this is
        /// the empty dictionary from the initializer.
        /// </summary>
        private Dictionary<string, string> messageName = new();
        /// <summary>
        /// The money box that last received focus, which is where the on-screen keypad types. It is
        /// null once that box loses focus.
        /// </summary>
        private System.Windows.Controls.TextBox focusedControl;

        public DailyReportEditView()
        {
            // Must run first, because the rest of the constructor uses named controls from the
            // XAML.
            InitializeComponent();

            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();

            // The worker thread immediately marshals back onto the UI dispatcher, so the language
            // load itself runs on the UI thread. The constructor does not wait for it.
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "KasseAfstemning", "");
                });
            });
            thread.Start();

            textBoxDateFrom.Text = DateTime.Today.ToString() ?? "";

            // Started but not awaited here, so event wiring continues while denominations are
            // fetched. LoadMoneyThenSearch awaits it before searching, so that moneyList and the
            // named boxes exist first.
            Task moneyTask = CreateMoneyTextBoxs();

            btnPrintOne.Click += Buttun_Print_Click;
            textBoxUdenLandskValutae.TextChanged += Texte_TextChanged;
            textBoxValutaTypee.TextChanged += Texte_TextChanged;
            textBoxKommontare.TextChanged += Texte_TextChanged;
            // Recolours the difference each time Beregne or report loading writes it.
            textBoxDifIAlte.TextChanged += TextBoxDifIAlt_Changed;
            textBoxUdenLandskValutae.PreviewTextInput += TextBox_Textinput;

            // The credit payment area is shown only when the company's function list contains an
            // entry named "CreditSale".
            if (GlobalInfo.FunctionsList.Where(x => x.Name == "CreditSale").Count() > 0)
            {
                gridCreditPayment.Visibility = Visibility.Visible;
            }

            // Short date format. SearchFunc parses this text as the search date.
            textBoxDateFrom.Text = DateTime.Today.ToShortDateString();
            textBoxDateFrom.Focus();

            // An async void call, so the constructor returns before the boxes are built and the
            // first search runs.
            LoadMoneyThenSearch(moneyTask);

            // Any exception here, such as missing company info, is swallowed and leaves the name
            // and CVR blank.
            try
            {
                tbCompanyName.Text = GlobalInfo.CompanyInfo.Navn;
                tbCompanyCvr.Text = GlobalInfo.CompanyInfo.CVR;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Awaits the box creation started in the constructor. On failure it logs and shows the
        /// error, then still runs the search, so the report list appears even without money boxes.
        /// </summary>
        private async void LoadMoneyThenSearch(Task moneyTask)
        {
            try
            {
                await moneyTask;
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("CreateMoneyTextBoxs", "DailyReportEditView", exe.Message);
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            SearchFunc();
        }

        /// <summary>
        /// Colours the difference by the sign of its parsed value: greater than zero uses the
        /// secondary brush, less than zero uses red, and anything else uses the primary brush.
        /// </summary>
        private void TextBoxDifIAlt_Changed(object sender, TextChangedEventArgs e)
        {
            if (TryParse.Return2DecimalFromText(textBoxDifIAlte.Text) > 0)
            {
                textBoxDifIAlte.Foreground = secondaryHueMidBrush;
            }
            else if (TryParse.Return2DecimalFromText(textBoxDifIAlte.Text) < 0)
            {
                textBoxDifIAlte.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                textBoxDifIAlte.Foreground = primaryHueMidBrush;
            }
        }

        /// <summary>
        /// SelectAll is queued at Input priority so it runs after the click that gave focus has
        /// finished placing the caret. Otherwise the click would clear the selection.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate ()
                {
                    textBox.SelectAll();
                }));
        }

        /// <summary>
        /// isFocusable shows or hides the input grid and the save/print buttons. isReset also
        /// empties the boxes. Removing the GotFocus handler before adding it keeps exactly one
        /// subscription per box, however often this runs.
        /// </summary>
        private void ResetMoneyTextBoxs(bool isFocusable, bool isReset = false)
        {
            gridInputs.Visibility = isFocusable ? Visibility.Visible : Visibility.Collapsed;
            BtnsSaveAndPrint.Visibility = isFocusable ? Visibility.Visible : Visibility.Collapsed;

            foreach (var child in gridCoins.Children)
            {
                if (child is TextBox)
                {
                    ((TextBox)child).GotFocus -= TextBox_GotFocus;
                    ((TextBox)child).GotFocus += TextBox_GotFocus;
                    // Emptying a money box raises TextChanged, so Texte_TextChanged sets that
                    // entry in moneyList to zero and reruns Beregne.
                    if (isReset)
                    {
                        ((TextBox)child).Text = "";
                    }
                    ((TextBox)child).SetValue(MaterialDesignThemes.Wpf.TextFieldAssist.SuffixTextProperty, "");
                }
            }
            foreach (var child in gridBankNotes.Children)
            {
                if (child is TextBox)
                {
                    ((TextBox)child).GotFocus -= TextBox_GotFocus;
                    ((TextBox)child).GotFocus += TextBox_GotFocus;
                    if (isReset)
                    {
                        ((TextBox)child).Text = "";
                    }
                }
                if (child is TextBlock && isReset)
                {
                    ((TextBox)child).SetValue(MaterialDesignThemes.Wpf.TextFieldAssist.SuffixTextProperty, "");
                }
            }

            foreach (var child in gridDigital.Children)
            {
                if (child is TextBox)
                {
                    ((TextBox)child).GotFocus -= TextBox_GotFocus;
                    ((TextBox)child).GotFocus += TextBox_GotFocus;
                    if (isReset)
                    {
                        ((TextBox)child).Text = "";
                    }
                }

                if (child is TextBlock && isReset)
                {
                    ((TextBox)child).SetValue(MaterialDesignThemes.Wpf.TextFieldAssist.SuffixTextProperty, "");
                }
            }

            // The read-only system values are touched only on reset; they are filled again when a
            // report loads.
            foreach (var child in gridDigitalReadedFromDB.Children)
            {
                if (child is TextBox && isReset)
                {
                    ((TextBox)child).Text = "";
                }
            }

            foreach (var child in gridDigitalReadedFromDBNotRevenue.Children)
            {
                if (child is TextBox && isReset)
                {
                    ((TextBox)child).Text = "";
                }
            }
        }

        /// <summary>
        /// PreviewTextInput filter: setting Handled to true rejects the typed text, so only digits
        /// or a lone decimal separator reach the box.
        /// </summary>
        private void TextBox_Textinput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbol(e.Text);

            base.OnPreviewTextInput(e);
        }

        private void TextBox_TextinputNigativ(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbolAndNigative(e.Text);

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns true when the text equals the current culture's percent decimal separator or
        /// consists only of digits. An empty string also passes, because the loop never runs.
        /// Example: "7" passes and "-" fails; in a culture whose separator is ",", a single ","
        /// passes.
        /// </summary>
        private static bool AreAllValidNumericCharsAndSymbol(string str)
        {
            bool isNumber = true;

            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator)
            {
                return isNumber;
            }

            for (int i = 0, len = str.Length; i < len; i++)
            {
                var c = str[i];
                isNumber &= Char.IsDigit(c);
            }

            return isNumber;
        }

        /// <summary>
        /// Same rule as AreAllValidNumericCharsAndSymbol, but a lone culture negative sign is also
        /// accepted.
        /// </summary>
        private static bool AreAllValidNumericCharsAndSymbolAndNigative(string str)
        {
            bool isNumber = true;

            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return isNumber;
            }

            for (int i = 0, len = str.Length; i < len; i++)
            {
                var c = str[i];
                isNumber &= Char.IsDigit(c);
            }

            return isNumber;
        }

        /// <summary>
        /// Dispatches on the box name. TextBoxDigital_{id} sets that payment's amount directly,
        /// textBoxUdenLandskValutae sets the foreign currency value, and TextBox_{name} sets Qty
        /// and Amount = Qty * Value. Other boxes, such as the comment box, only trigger Beregne.
        /// Any exception is swallowed so that partial input never interrupts typing.
        /// </summary>
        private void Texte_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox? tb = sender as TextBox;

                if (tb.Name.StartsWith("TextBoxDigital_"))
                {
                    // The id is the suffix of the box name given in CreateMoneyTextBoxs. The new
                    // amount is applied to each entry with that PaymentId.
                    moneyList.Where(x => x.PaymentId == TryParse.ReturnIntFromText(tb.Name.Replace("TextBoxDigital_", "")))
                        .Update(x => x.Amount = TryParse.ReturnDecimalFromText(tb.Text));
                }
                else if (tb.Name.StartsWith("textBoxUdenLandskValutae"))
                {
                    uLValutae = TryParse.Return2DecimalFromText(textBoxUdenLandskValutae.Text);
                }
                else if (tb.Name.StartsWith("TextBox_"))
                {
                    // The suffix matches the space- and dot-stripped Name stored in moneyList.
                    // Example: box TextBox_50kr holding "3", with Value 50, gives Amount 150 and
                    // Qty 3.
                    moneyList.Where(x => x.Name == tb.Name.Replace("TextBox_", ""))
                       .Update(x => x.Amount = (decimal)TryParse.ReturnIntFromText(tb.Text) * x.Value);

                    moneyList.Where(x => x.Name == tb.Name.Replace("TextBox_", "")).Update(x => x.Qty = TryParse.ReturnIntFromText(tb.Text));
                }
                Beregne();
            }
            catch { }
        }

        /// <summary>
        /// Sets Qty and Amount for the named denomination, then writes Qty into its box. Writing
        /// the box raises Texte_TextChanged, which recomputes the same values and reruns Beregne.
        /// </summary>
        private void UpdateMoneyList(string name, int qty)
        {
            //Find value
            moneyList.Where(x => x.Name == name)
                .Update(x => x.Amount = (decimal)qty * x.Value);

            //Add qty
            moneyList.Where(x => x.Name == name).Update(x => x.Qty = qty);

            // Returns before the box lookup when the name is null or starts with "textbox" in any
            // letter case. A null name comes from a stored MoneyId that is no longer in moneyList.
            if (name == null || name.ToLower().StartsWith("textbox"))
                return;

            //Find Target textbox
            var am = moneyList.Where(x => x.Name == name).FirstOrDefault().Amount
                                                            .ToString("0.00");
            // FindName resolves the names registered by RegisterName in CreateMoneyTextBoxs, and
            // returns null when no such box exists.
            TextBox? tb = (TextBox?)FindName("TextBox_" + name);
            if (tb != null)
            {
                tb.Text = qty.ToString();
            }
            //end Find Target textbox
        }

        /// <summary>
        /// Sets the amount for one revenue payment in moneyList and shows it formatted in its
        /// editable box.
        /// </summary>
        private void UpdateDegitalMoneyList(int paymentId, decimal amount)
        {
            moneyList.Where(x => x.PaymentId == paymentId).Update(x => x.Amount = amount);

            //Find Target textbox
            TextBox? tb = (TextBox?)FindName("TextBoxDigital_" + paymentId.ToString());
            if (tb != null)
            {
                // An amount of zero or less shows an empty box rather than a formatted zero.
                tb.Text = amount > 0 ? TryParse.NumberFormat(amount).ToString() : "";
            }
        }

        /// <summary>
        /// Fills the read-only box that shows the system's recorded amount for a payment. Zero or
        /// less is shown as empty.
        /// </summary>
        private void UpdateDegitalReadedValueFromDBTextboxs(int paymentId, decimal amount)
        {
            //Find Target textbox
            TextBox? tb = (TextBox?)FindName("TextBoxDigitalReadedFromSystem_" + paymentId.ToString());
            if (tb != null)
            {
                tb.Text = amount > 0 ? TryParse.NumberFormat(amount).ToString() : "";
            }
        }

        /// <summary>
        /// Every grid gets a star column plus a fixed gap column per slot, and boxes go into the
        /// even columns 0, 2, 4 and so on. The coin, note and digital grids share one slot count so
        /// their columns line up. Example: 8 coins, 9 notes, 3 revenue and 2 non-revenue payments
        /// give 18 columns in each of those three grids and 6 in each read-only grid.
        /// </summary>
        private async Task CreateMoneyTextBoxs()
        {
            List<MoneyModel> lines = await _getData.MoneyByCountryIdAsync();
            // moneyList is rebuilt from the fetched denominations. The revenue payments are
            // appended further down.
            moneyList.Clear();
            int lineCount = lines.Where(x => x.IsCoin == true).Count();
            int lineCountNote = lines.Where(x => x.IsCoin == false).Count();
            int lineCountPayment = GlobalInfo.ActivePayments.Where(x => x.IsRevenue == true).Count();
            int lineCountPaymentNotRevenue = GlobalInfo.ActivePayments.Where(x => x.IsRevenue == false).Count();
            // lineCountPayment is reused as the larger of the two payment counts, so both
            // read-only grids get the same number of slots.
            lineCountPayment = lineCountPayment > lineCountPaymentNotRevenue ? lineCountPayment : lineCountPaymentNotRevenue;
            // mainLineCout is the largest of the coin count, the note count and the payment slot
            // count.
            int mainLineCout = lineCount > lineCountNote ? lineCount : lineCountNote;
            mainLineCout = mainLineCout > lineCountPayment ? mainLineCout : lineCountPayment;

            for (int i = 0; i < lineCountPayment; i++)
            {
                gridDigitalReadedFromDBNotRevenue.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                gridDigitalReadedFromDBNotRevenue.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(5),
                });
                gridDigitalReadedFromDB.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                gridDigitalReadedFromDB.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(5),
                });
            }

            for (int i = 0; i < mainLineCout; i++)
            {
                gridCoins.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                gridCoins.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(4),
                });

                gridBankNotes.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                gridBankNotes.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(4),
                });

                gridDigital.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                gridDigital.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(4),
                });
            }

            // The counters restart at 0 and now hold the next free column index in the coin and
            // note grids.
            lineCount = 0;
            lineCountNote = 0;

            foreach (var line in lines)
            {
                // The Name has spaces and dots removed so it is a valid element name and matches
                // the TextBox_ box name. Names must stay distinct after this removal, because
                // RegisterName rejects a name that is already registered in the scope.
                moneyList.Add(new MoneyModel()
                {
                    Id = line.Id,
                    Name = line.Name.Replace(" ", "").Replace(".", ""),
                    Value = line.Value,
                    IsCoin = line.IsCoin,
                    PaymentId = 0
                });

                TextBox tbxMoneyValue = new()
                {
                    Style = (System.Windows.Style)FindResource("TextBoxInput150"),
                };
                MaterialDesignThemes.Wpf.HintAssist.SetHint(tbxMoneyValue, line.Name);
                tbxMoneyValue.Name = "TextBox_" + line.Name.Replace(" ", "").Replace(".", "");
                RegisterName("TextBox_" + line.Name.Replace(" ", "").Replace(".", ""), tbxMoneyValue);
                tbxMoneyValue.TextChanged += Texte_TextChanged;
                tbxMoneyValue.PreviewTextInput += TextBox_Textinput;
                tbxMoneyValue.GotFocus += Tb_GotFocus;
                tbxMoneyValue.LostFocus += Tb_LostFocus;

                // Coins and notes go into separate grids, each with its own column counter
                // stepping by 2.
                if (line.IsCoin)
                {
                    Grid.SetColumn(tbxMoneyValue, lineCount);
                    gridCoins.Children.Add(tbxMoneyValue);
                    lineCount += 2;
                }
                else
                {
                    Grid.SetColumn(tbxMoneyValue, lineCountNote);
                    gridBankNotes.Children.Add(tbxMoneyValue);
                    lineCountNote += 2;
                }
            }

            lineCount = 0;
            // Each revenue payment gets an editable amount box and a moneyList entry with Qty 1.
            // Its PaymentId lets Beregne separate digital amounts (PaymentId > 0) from cash
            // (PaymentId 0).
            foreach (var line in GlobalInfo.ActivePayments.Where(x => x.IsRevenue == true))
            {
                moneyList.Add(new MoneyModel()
                {
                    Qty = 1,
                    Name = line.Name.Replace(" ", "").Replace(".", ""),
                    PaymentId = line.Id
                });

                TextBox tbxMoneyValue = new()
                {
                    Style = (System.Windows.Style)FindResource("TextBoxInput150"),
                };
                MaterialDesignThemes.Wpf.HintAssist.SetHint(tbxMoneyValue, line.Name);
                tbxMoneyValue.Name = "TextBoxDigital_" + line.Id.ToString();
                RegisterName("TextBoxDigital_" + line.Id.ToString(), tbxMoneyValue);
                tbxMoneyValue.TextChanged += Texte_TextChanged;
                tbxMoneyValue.PreviewTextInput += TextBox_Textinput;
                tbxMoneyValue.GotFocus += Tb_GotFocus;
                tbxMoneyValue.LostFocus += Tb_LostFocus;

                Grid.SetColumn(tbxMoneyValue, lineCount);
                gridDigital.Children.Add(tbxMoneyValue);
                lineCount += 2;
            }

            lineCountPayment = 0;
            // Non-revenue payments get only read-only boxes and no moneyList entry, so they never
            // enter the counted totals. Their system total is shown separately in
            // TextBlockNotRevenueTotale.
            foreach (var line in GlobalInfo.ActivePayments.Where(x => x.IsRevenue == false))
            {
                TextBox tbxMoneyValueRead = new()
                {
                    Style = (System.Windows.Style)FindResource("TextBoxInputReadOnly"),
                };
                MaterialDesignThemes.Wpf.HintAssist.SetHint(tbxMoneyValueRead, line.Name);
                tbxMoneyValueRead.Name = "TextBoxDigitalReadedFromSystem_" + line.Id.ToString();
                RegisterName("TextBoxDigitalReadedFromSystem_" + line.Id.ToString(), tbxMoneyValueRead);

                Grid.SetColumn(tbxMoneyValueRead, lineCountPayment);

                gridDigitalReadedFromDBNotRevenue.Children.Add(tbxMoneyValueRead);

                lineCountPayment += 2;
            }

            lineCountPayment = 0;
            // Revenue payments also get a read-only box for the system's recorded amount, placed
            // under the matching editable row. Both read-only sets share one name prefix and are
            // told apart by payment id.
            foreach (var line in GlobalInfo.ActivePayments.Where(x => x.IsRevenue == true))
            {
                TextBox tbxMoneyValueRead = new()
                {
                    Style = (System.Windows.Style)FindResource("TextBoxInputReadOnly"),
                };

                MaterialDesignThemes.Wpf.HintAssist.SetHint(tbxMoneyValueRead, line.Name);
                tbxMoneyValueRead.Name = "TextBoxDigitalReadedFromSystem_" + line.Id.ToString();
                RegisterName("TextBoxDigitalReadedFromSystem_" + line.Id.ToString(), tbxMoneyValueRead);
                Grid.SetColumn(tbxMoneyValueRead, lineCountPayment);

                gridDigitalReadedFromDB.Children.Add(tbxMoneyValueRead);

                lineCountPayment += 2;
            }
        }

        /// <summary>
        /// Recomputes all totals from moneyList. Example: coins 200, notes 1800, no foreign
        /// currency and digital 3000 give totale 5000 and kontante 2000. With kasseTotale 4500 and
        /// no credit payments, the difference is 500. With a start amount of 500, startBelobe is
        /// -500 and textBoxTotale shows 4500.
        /// </summary>
        private void Beregne()
        {
            totale = moneyList.Sum(x => x.Amount) + uLValutae;
            kontante = moneyList.Where(x => x.PaymentId == 0).Sum(x => x.Amount) + uLValutae;
            totalMontere = moneyList.Where(x => x.IsCoin == true && x.PaymentId == 0).Sum(x => x.Amount);
            // Credit payment totals are read back from the displayed text of
            // TextBlockBetalKreditTotal, so the difference depends on that block being filled
            // first.
            dife = totale - kasseTotale - TryParse.Return2DecimalFromText(TextBlockBetalKreditTotal.Text);
            kontantTotale = startBelobe + kontante;
            textBoxTotale.Text = TryParse.NumberFormat(totale + startBelobe).ToString();

            textBoxDifIAlte.Text = TryParse.NumberFormat(dife);
            textBoxTotalConis.Text = TryParse.NumberFormat(totalMontere);
            textBoxTotalBankNote.Text = TryParse.NumberFormat(moneyList.Where(x => x.IsCoin == false && x.PaymentId == 0).Sum(x => x.Amount));
            textBoxTotalDigitalPayment.Text = TryParse.NumberFormat(moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount));
            // Overwritten with the digital sum on every recompute. ShowKasseAfstemningDetalis
            // writes the stored report value after its own Beregne call.
            tbDegitalToBank.Text = TryParse.NumberFormat(moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount));
            textBoxTotalCash.Text = TryParse.NumberFormat(totalMontere + moneyList.Where(x => x.IsCoin == false && x.PaymentId == 0).Sum(x => x.Amount));
        }

        /// <summary>
        /// Loads one report. It resets the view, reads the stored report, reads the system's sales
        /// for the report's open–close period, restores the counted denominations or the stored
        /// counted total, then shows payments, recomputes and fills the start amounts. As an async
        /// void method, callers do not wait for it, and errors are logged and shown here.
        /// </summary>
        private async void ShowKasseAfstemningDetalis(int kasseAfstemningId, int computerId)
        {
            // Reset first so values from a previously shown report cannot mix in. This also zeroes
            // pengOptalingId, so if no report is found, saving writes nothing.
            ResetAll();

            globalKasseAfstemninId = kasseAfstemningId;

            decimal kontantOptalt = 0m;
            decimal Kreditoptalt;

            string optaltAfNavn = "";
            string OpenAfNavn = "";
            int ComputerId = 0;
            try
            {
                // When data is null, the controls stay disabled and cleared; only Beregne and the
                // start amount load below still run.
                DailyReportModel data = await _getData.DailyReportAsync(kasseAfstemningId);

                if (data != null)
                {
                    grid2e.IsEnabled = true;
                    BtnsSaveAndPrint.IsEnabled = true;
                    pengOptalingId = data.PengOptalingId;
                    TextBlockStartBelobe.Text = TryParse.NumberFormat(data.StartAmount).ToString();
                    // Counted cash starts at minus the start amount, so the float is excluded from
                    // what was taken in.
                    kontantOptalt -= data.StartAmount;
                    OpenAfNavn = data.OpenName;
                    optaltAfNavn = data.CloseName;
                    ComputerId = data.ComputerId;

                    tbWithdrawCash.Text = TryParse.NumberFormat(data.WithdrawCash)?.ToString();
                    tbCashToBank.Text = TryParse.NumberFormat(data.CashToBank)?.ToString();

                    // System totals for the register between the report's open and close dates.
                    // The lookup uses the computerId argument rather than data.ComputerId.
                    MoneyInBoxModel result = await _getData.MoneyInBoxAsync(data.OpenDate, data.CloseDate, computerId);

                    if (result != null)
                    {
                        TextBlockKAsseKontante.Text = TryParse.NumberFormat(result.Kontant).ToString();
                        TextBlockDankortKreditBetalt.Text = TryParse.NumberFormat(result.kreditbetalingdankort).ToString();
                        TextBlockKontanttKreditBetalt.Text = TryParse.NumberFormat(result.kreditbetalingkontant).ToString();
                        TextBlockKAsseTotale.Text = TryParse.NumberFormat(result.TotalDagensSalg).ToString();
                        textBoxCredit.Text = TryParse.NumberFormat(result.Kredit).ToString();
                        TextBlockBetalKreditTotal.Text = TryParse.NumberFormat(result.TotalKreditBetaling).ToString();
                        TextBlockDangsOmsatningValue.Text = TryParse.NumberFormat(result.TotalDagensSalg).ToString();
                    }

                    // Takes the first 16 characters of the culture's DateTime string, the date
                    // plus hours and minutes in formats like dd-MM-yyyy HH:mm:ss. A shorter string
                    // throws and is caught below.
                    TextBlockDatoTile.Text = data.CloseDate.ToString().Substring(0, 16) ?? "";
                    TextBlockDatoFrae.Text = data.OpenDate.ToString().Substring(0, 16) ?? "";
                    textBoxKommontare.Text = data.Comment ?? "";

                    // A stored CountedCash of 0 means the count was saved per denomination. Those
                    // lines are loaded back into the boxes and editing is enabled. Otherwise only
                    // the stored total is used, and the inputs stay hidden.
                    if (data.CountedCash == 0)
                    {
                        foreach (var item in await _getData.PengOptalingMoneyAsync(data.PengOptalingId))
                        {
                            if (item.PaymentId == 0)
                            {
                                // Maps the stored MoneyId to the denomination name. The result is
                                // null if that denomination is no longer in moneyList.
                                string resultItem = moneyList.Where(x => x.Id == item.MoneyId).FirstOrDefault()?.Name;

                                UpdateMoneyList(resultItem, item.Qty);
                            }
                            else if (item.PaymentId > 0)
                            {
                                UpdateDegitalMoneyList(item.PaymentId, item.Amount);
                            }
                        }

                        if (data.UdenlandskeValutaValue > 0)
                        {
                            textBoxUdenLandskValutae.Text = data.UdenlandskeValutaValue.ToString();
                            kontantOptalt += (decimal)data.UdenlandskeValutaValue;
                        }

                        // Example: start 500, foreign currency 100 and coins plus notes 2000 give
                        // kontantOptalt = -500 + 100 + 2000 = 1600.
                        kontantOptalt += moneyList.Where(x => x.PaymentId == 0).Sum(x => x.Amount);
                        ResetMoneyTextBoxs(true);
                    }
                    else
                    {
                        ResetMoneyTextBoxs(false);
                        kontantOptalt = data.CountedCash;
                    }
                    Kreditoptalt = data.CountedDankort;

                    decimal dagens;
                    if (GlobalInfo.CompanyInfo.KasseAfstemningMedKredit)
                    {
                        dagens = TryParse.Return2DecimalFromDecimal(Kreditoptalt + kontantOptalt);
                    }
                    else
                    {
                        dagens = TryParse.Return2DecimalFromDecimal(Kreditoptalt + kontantOptalt);
                    }

                    // Stored negated so Beregne can add it to remove the float. See the field
                    // comment.
                    startBelobe = -1 * data.StartAmount;

                    textBoxTotale.Text = TryParse.NumberFormat(dagens);
                    TextBlockOptaltAfNavne.Text = optaltAfNavn;
                    TextBlockOpentAfNavne.Text = OpenAfNavn;

                    textBoxTotalConis.Text = TryParse.NumberFormat(moneyList.Where(x => x.IsCoin == true && x.PaymentId == 0).Sum(x => x.Amount));
                    textBoxTotalBankNote.Text = TryParse.NumberFormat(moneyList.Where(x => x.IsCoin == false && x.PaymentId == 0).Sum(x => x.Amount));

                    TextBlockComputerIdNavne.Text = ComputerId.ToString() ?? "";
                    textBoxValutaTypee.Text = data.UdenlandskeValutaType;

                    // Parsed from the two blocks just filled: the day's sales plus the start
                    // amount.
                    kasseTotale = TryParse.Return2DecimalFromText(TextBlockKAsseTotale.Text) + TryParse.Return2DecimalFromText(TextBlockStartBelobe.Text);

                    // Initial difference: counted total minus sales minus credit payments, with
                    // missing system totals taken as 0. Beregne below recomputes and overwrites
                    // this box from moneyList.
                    textBoxDifIAlte.Text = TryParse.NumberFormat(dagens - (result?.TotalDagensSalg ?? 0) - (result?.TotalKreditBetaling ?? 0));
                    // Each active payment shows the system amount recorded for this report, or 0
                    // when none is recorded. Non-revenue amounts are also summed for their total.
                    var readedPaymentList = await _getData.KasseAfstemningPaymentAsync(kasseAfstemningId, computerId);
                    decimal notRevenue = 0;
                    foreach (var payment in GlobalInfo.ActivePayments)
                    {
                        decimal amount = readedPaymentList
                                        .FirstOrDefault(x => x.Id == payment.Id)?.Amount ??
                                        0m;
                        UpdateDegitalReadedValueFromDBTextboxs(payment.Id, amount);

                        if (!payment.IsRevenue)
                        {
                            notRevenue += readedPaymentList
                                        .FirstOrDefault(x => x.Id == payment.Id)?.Amount ??
                                        0m;
                        }
                    }

                    TextBlockNotRevenueTotale.Text = TryParse.NumberFormat(notRevenue);

                    TbVoucherNumber.Text = data.BogforingId.ToString();
                }

                // Runs even when no report was found, in which case it writes totals from the
                // zeroed moneyList.
                Beregne();

                // Done after Beregne, so the stored report figures replace the digital-to-bank
                // value that Beregne just computed.
                if (data != null)
                {
                    tbDegitalToBank.Text = TryParse.NumberFormat(data.DegitalToBank)?.ToString();
                    tbCashTips.Text = TryParse.NumberFormat(data.CashTips)?.ToString();
                    tbDigitalTips.Text = TryParse.NumberFormat(data.DigitalTips)?.ToString();
                    tbSurcharge.Text = TryParse.NumberFormat(data.Surcharge)?.ToString();
                }

                // Loads this report's start amounts for the register and shows them ordered by Id.
                Dispatcher.Invoke(async () =>
                {
                    var kr = await _getData.DailyReportStartAmountAsync(computerId, kasseAfstemningId);
                    gridStartAmounts.ItemsSource = kr.OrderBy(x => x.Id).ToList();
                });
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("ShowKasseAfstemningDetalis", "DailyReportEditView", exe.Message);
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// The view is reset only when saving succeeded, so a failed save keeps the entered values
        /// on screen.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (await SaveData())
            {
                ResetAll();
            }
        }

        /// <summary>
        /// Writes the loaded count back in this order: the duplicate voucher check, the counting
        /// record, its cash and digital lines, the report's cash, bank and tip figures, and then
        /// the accounting post. On an exception it logs, shows the message and returns false, while
        /// any writes already done stay in place. With nothing loaded it only refocuses and returns
        /// true.
        /// </summary>
        private async Task<bool> SaveData()
        {
            try
            {
                if (pengOptalingId > 0)
                {

                    // The duplicate check runs only when accountant option 3 is selected, the
                    // voucher number is above 0, a journal number is set and an agreement grant
                    // token exists.
                    if (GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected == true && x.Id == 3) &&
                        TryParse.ReturnIntFromText(TbVoucherNumber.Text) > 0 &&
                         (GlobalInfo.CompanyInfo?.AccountingIntegration?.Junalnr ?? 0) > 0 &&
                         !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.AccountingIntegration?.AgreementGrantToken))
                    {
                        // Parses the displayed open date with the current culture. The key is the
                        // year, a hyphen and the voucher number, for example year Y with voucher
                        // 17 gives "Y-17".
                        var dateFrom = DateTime.Parse(TextBlockDatoFrae.Text);

                        // If the voucher already exists, saving stops before any data is written.
                        if (await new EconomicApi().GetAccountingDaily(dateFrom.Date.Year + "-" + TbVoucherNumber.Text))
                        {
                            new MessageBoxCustom("Changes not saved.\r\nVoucher #123 already exists in e-conomic. Please ask your accountant to delete it and try again."
                                , MessageType.Error
                                , MessageButtons.Ok).ShowDialog();

                            return false;
                        }
                    }

                    //update pengoptaling
                    await _updateData.PengOptalingAsync(pengOptalingId,
                                                        moneyList.Sum(x => x.Amount),
                                                        textBoxValutaTypee.Text,
                                                        TryParse.Return2DecimalFromText(textBoxUdenLandskValutae.Text),
                                                        moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount),
                                                        textBoxKommontare.Text);

                    //update money inbox
                    List<PengOptalingMoneyModel> pengOptalingMoney = await _getData.PengOptalingMoneyAsync(pengOptalingId);
                    // Only stored cash lines (PaymentId 0 with a MoneyId) are updated, matched to
                    // moneyList by Id. Lines whose denomination is no longer listed are skipped.
                    foreach (var item in pengOptalingMoney.Where(x => x.PaymentId == 0 && x.MoneyId > 0))
                    {
                        MoneyModel? money = moneyList.Where(x => x.Id == item.MoneyId).FirstOrDefault();
                        if (money == null)
                            continue;

                        await _updateData.PengOptalingMoneyAsync(item.Id, money.Qty, money.Amount);
                    }

                    // Stored digital lines are matched by PaymentId and saved with quantity 1.
                    // This loop updates existing lines only; a payment without a stored line is
                    // not added here.
                    foreach (var item in pengOptalingMoney.Where(x => x.PaymentId > 0))
                    {
                        MoneyModel? money = moneyList.Where(x => x.PaymentId == item.PaymentId).FirstOrDefault();
                        if (money == null)
                            continue;

                        await _updateData.PengOptalingMoneyAsync(item.Id, 1, money.Amount);
                    }
                    //end update money inbox

                    //update kasserapport
                    await _updateData.DailyReportCashBankTipsAsync(globalKasseAfstemninId,
                                                                        TryParse.Return2DecimalFromText(tbWithdrawCash.Text),
                                                                        TryParse.Return2DecimalFromText(tbCashToBank.Text),
                                                                        TryParse.Return2DecimalFromText(tbDegitalToBank.Text),
                                                                        TryParse.Return2DecimalFromText(tbCashTips.Text),
                                                                        TryParse.Return2DecimalFromText(tbDigitalTips.Text),
                                                                        TryParse.Return2DecimalFromText(tbSurcharge.Text));

                    // Same conditions as the duplicate check except the accountant option, so
                    // posting can happen even when the check did not run.
                    if ( TryParse.ReturnIntFromText(TbVoucherNumber.Text) > 0 &&
                         (GlobalInfo.CompanyInfo?.AccountingIntegration?.Junalnr ?? 0) > 0 &&
                         !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.AccountingIntegration?.AgreementGrantToken))
                    {
                        await new EconomicApi().AddAccountingDaily(DateTime.Parse(TextBlockDatoFrae.Text).Date, TryParse.ReturnIntFromText(TbVoucherNumber.Text));
                    }
                }

                // Focus returns to the date box, ready for the next search.
                textBoxDateFrom.Focus();
                return true;
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "DailyReportEditView", exe.Message);
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return false;
        }

        /// <summary>
        /// Prints even when saving failed; the view is reset only if the save succeeded.
        /// </summary>
        private async void Buttun_Print_Click(object sender, RoutedEventArgs e)
        {
            var isSaved = await SaveData();

            PrintA4();

            if (isSaved)
            {
                ResetAll();
            }
        }

        /// <summary>
        /// The A4 print goes to the default queue, because PrintDialog is used without showing it.
        /// The company's A4 printer is therefore made the Windows default whenever the current
        /// default differs.
        /// </summary>
        private void PrintA4()
        {
            PrinterSettings settings = new PrinterSettings();
            if (settings.PrinterName != GlobalInfo.CompanyInfo.PrinterNameA4)
            {
                SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4); //Here we set the priter name
            }

            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();

            // The job title is the counting id plus the first 10 characters of the date text. If
            // the text is shorter than that, the title falls back to "kasseafstemning".
            var title = "kasseafstemning";
            try
            { title = pengOptalingId.ToString() + " " + textBoxDateFrom.Text.Substring(0, 10); }
            catch (Exception) { title = "kasseafstemning"; }

            // The grid is narrowed to 750 with a 20 left margin only for printing, and its width,
            // margin and alignment are restored afterwards.
            double oldWidth = printGrid.Width;
            var oldMargin = printGrid.Margin;
            printGrid.Width = 750;
            printGrid.Margin = new Thickness(20, 0, 0, 0);
            printGrid.HorizontalAlignment = HorizontalAlignment.Left;
            printDialog.PrintVisual(printGrid, title);
            printGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            printGrid.Width = oldWidth;
            printGrid.Margin = oldMargin;
        }

        /// <summary>
        /// Win32 call from winspool.drv that changes the system default printer. It returns false
        /// on failure, and SetLastError lets the error code be read through Marshal.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        /// <summary>
        /// Releases a COM object's runtime wrapper. If that fails, it shows message m19, and a full
        /// garbage collection runs either way.
        /// </summary>
        private void ReleaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception)
            {
                obj = null;
                new MessageBoxCustom(messageName["m19"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                GC.Collect();
            }
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchFunc();
        }

        /// <summary>
        /// Searches reports for the entered date on this register. One match is loaded directly;
        /// several fill the selection list. The SelectionChanged handler is detached while the list
        /// is rebuilt, so that clearing and filling it does not load a report.
        /// </summary>
        private async void SearchFunc()
        {
            try
            {
                listboxList.SelectionChanged -= listboxList_SelectionChanged;

                // The date text is captured before the reset and written back, so the search uses
                // what the user entered.
                string kasseAfstemningDate = textBoxDateFrom.Text;
                ResetAll();
                textBoxDateFrom.Text = kasseAfstemningDate;
                DataContext = null;

                var fromdate = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text);

                var lines = await _getData.KasseAfstemningSearchAsync(fromdate);

                // Only reports made on this computer are kept.
                lines = lines.Where(x => x.ComputerId == GlobalInfo.ComputerId).ToList();

                List<string> items = new();

                // With exactly one match, it is loaded only if it has a report id and belongs to
                // this register; otherwise nothing is shown.
                if (lines.Count() == 1)
                {
                    foreach (var line in lines)
                    {
                        var kasseAfstemningResult = await _getData.KasseAfstemningTableByIdAsync(line.KasseAfstemningId);

                        if (kasseAfstemningResult.KasserapportId > 0 && GlobalInfo.ComputerId == kasseAfstemningResult.Kasenr)
                        {
                            try
                            {
                                if (lines.Count() == 1)
                                {
                                    ShowKasseAfstemningDetalis(kasseAfstemningResult.KasserapportId, kasseAfstemningResult.Kasenr);
                                    return;
                                }
                            }
                            catch (Exception exe)
                            {
                                GlobalInfo.WriteLog("SearchFunc", "DailyReportEditView", exe.Message);
                                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                    }
                    return;
                }
                else if (lines.Count() > 0)
                {
                    foreach (var result in lines)
                    {
                        var kasseAfstemningResult = await _getData.KasseAfstemningTableByIdAsync(result.KasseAfstemningId);
                        if (kasseAfstemningResult.KasserapportId > 0)
                        {
                            try
                            {
                                if (lines.Count() == 1)
                                {
                                    ShowKasseAfstemningDetalis(kasseAfstemningResult.KasserapportId, kasseAfstemningResult.Kasenr);
                                    return;
                                }
                                else
                                {
                                    var kasseReport = await _getData.DailyReportAsync(kasseAfstemningResult.KasserapportId);
                                    // Row layout: name | open | close | report id | register, with
                                    // the dates cut to 16 characters. Splitting on '|' gives five
                                    // cells, indexed 0 to 4.
                                    items.Add(result.Name + "  |  " + kasseReport.OpenDate.ToString().Substring(0, 16) +
                                              "  |  " + kasseReport.CloseDate.ToString().Substring(0, 16) + "  |  " +
                                              kasseAfstemningResult.KasserapportId.ToString() + "  |  " + kasseAfstemningResult.Kasenr.ToString());
                                }
                            }
                            catch (Exception exe)
                            {
                                GlobalInfo.WriteLog("SearchFunc", "DailyReportEditView", exe.Message);
                                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                    }

                    GridlistboxList.Visibility = Visibility.Visible;
                    listboxList.ItemsSource = items;
                    listboxList.SelectedItem = null;
                }
                else
                {
                    // No match: the view is reset, leaving it empty and disabled.
                    ResetAll();
                }
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("SearchFunc", "DailyReportEditView", exe.Message);
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            // The handler is attached again here, so the user's pick in the list loads a report.
            listboxList.SelectionChanged += listboxList_SelectionChanged;
        }

        /// <summary>
        /// Typing "d" and pressing Enter replaces it with the first 10 characters of today's date
        /// string.
        /// </summary>
        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (textBoxDateFrom.Text == "d" && e.Key == Key.Return)
            {
                textBoxDateFrom.Text = DateTime.Today.ToString().Substring(0, 10);
            }
        }

        /// <summary>
        /// Clears the loaded report. The moneyList entries are kept with Qty and Amount set to 0,
        /// ids are zeroed and editing is disabled. Clearing the money, foreign currency and comment
        /// boxes raises Texte_TextChanged, which reruns Beregne and writes totals from the zeroed
        /// list.
        /// </summary>
        private void ResetAll()
        {
            moneyList.Update(x => x.Qty = 0);
            moneyList.Update(x => x.Amount = 0);

            GridlistboxList.Visibility = Visibility.Hidden;
            listboxList.ItemsSource = null;
            globalKasseAfstemninId = 0;

            grid2e.IsEnabled = false;
            BtnsSaveAndPrint.IsEnabled = false;

            pengOptalingId = 0;

            TextBlockBetalKreditTotal.Text = "";
            textBoxCredit.Text = "";
            TextBlockDatoFrae.Text = "";
            TextBlockDatoTile.Text = "";
            TextBlockKAsseKontante.Text = "";
            TextBlockDankortKreditBetalt.Text = "";
            TextBlockKontanttKreditBetalt.Text = "";
            TextBlockKAsseTotale.Text = "";
            textBoxTotale.Text = "";
            ResetMoneyTextBoxs(false, true);
            textBoxTotalConis.Text = "";
            textBoxTotalBankNote.Text = "";
            textBoxTotalDigitalPayment.Text = "";
            textBoxValutaTypee.Text = "";
            textBoxUdenLandskValutae.Text = "";
            textBoxKommontare.Text = "";
            TextBlockOptaltAfNavne.Text = "";
            TextBlockOpentAfNavne.Text = "";
            TextBlockComputerIdNavne.Text = "";
            TextBlockDangsOmsatningValue.Text = "";
            textBoxDifIAlte.Text = "";
            TextBlockStartBelobe.Text = "";
            textBoxTotale.Text = "";
            TextBlockNotRevenueTotale.Text = "";

            tbWithdrawCash.Text = "";
            tbCashToBank.Text = "";
            tbDegitalToBank.Text = "";
            TbVoucherNumber.Text = "";
            tbCashTips.Text = "";
            tbDigitalTips.Text = "";
            tbSurcharge.Text = "";
        }

        /// <summary>
        /// Ctrl+L opens the language editor for this view's texts.
        /// </summary>
        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var window = new LanguageView("KasseAfstemning", "DailyReportEditView");
                    window.Show();
                }
            }
        }

        /// <summary>
        /// Escape closes the report list without loading anything and returns focus to the date
        /// box.
        /// </summary>
        private void ListboxList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    GridlistboxList.Visibility = Visibility.Hidden;
                    listboxList.ItemsSource = null;
                    textBoxDateFrom.Focus();
                }
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("ListboxList_KeyDown", "DailyReportEditView", exe.Message);
            }
        }

        /// <summary>
        /// Loads the double-clicked row using cell 3 as the report id and cell 4 as the register. A
        /// row with too few cells throws, and the error is only logged.
        /// </summary>
        private void ListboxList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string? row = listboxList.SelectedItem?.ToString() ?? "";
                string[] cells = row.Split('|');

                ShowKasseAfstemningDetalis(TryParse.ReturnIntFromText(cells[3]), TryParse.ReturnIntFromText(cells[4]));

                GridlistboxList.Visibility = Visibility.Hidden;
                listboxList.ItemsSource = null;
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("ListboxList_MouseDoubleClick", "DailyReportEditView", exe.Message);
            }
        }

        /// <summary>
        /// Shows or hides the on-screen number pad.
        /// </summary>
        private void BtKeyBoard_Clicke(object sender, RoutedEventArgs e)
        {
            if (gridNumberse.Visibility == Visibility.Visible)
            {
                gridNumberse.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridNumberse.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only money boxes created in CreateMoneyTextBoxs subscribe to this, so the keypad types
        /// only into those boxes.
        /// </summary>
        private void Tb_GotFocus(object sender, RoutedEventArgs e)
        {
            focusedControl = (System.Windows.Controls.TextBox)sender;
        }

        private void Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            focusedControl = null;
        }

        /// <summary>
        /// Appends the pressed key to focusedControl. A lone "0" is cleared first, so the next key
        /// replaces it. The digit is appended by string concatenation, "c" and "ce" clear the box,
        /// and the comma keys append ",". Each change raises TextChanged and reruns Beregne.
        /// Example: "0" then 5 gives "5"; "12" then comma gives "12,".
        /// </summary>
        private void BtNumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var clickedButton = sender as System.Windows.Controls.Button;

                if (focusedControl?.Text == "0")
                {
                    focusedControl.Text = "";
                }

                switch (clickedButton.Name)
                {
                    case "btnNumber0":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 0);
                        break;

                    case "btnNumber1":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 1);
                        break;

                    case "btnNumber2":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 2);
                        break;

                    case "btnNumber3":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 3);
                        break;

                    case "btnNumber4":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 4);
                        break;

                    case "btnNumber5":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 5);
                        break;

                    case "btnNumber6":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 6);
                        break;

                    case "btnNumber7":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 7);
                        break;

                    case "btnNumber8":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 8);
                        break;

                    case "btnNumber9":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 9);
                        break;
                    // The keys ending in "e" behave the same as the plain ones; they belong to a
                    // second set of keypad buttons.
                    case "btnNumber0e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 0);
                        break;

                    case "btnNumber1e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 1);
                        break;

                    case "btnNumber2e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 2);
                        break;

                    case "btnNumber3e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 3);
                        break;

                    case "btnNumber4e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 4);
                        break;

                    case "btnNumber5e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 5);
                        break;

                    case "btnNumber6e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 6);
                        break;

                    case "btnNumber7e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 7);
                        break;

                    case "btnNumber8e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 8);
                        break;

                    case "btnNumber9e":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + 9);
                        break;

                    case "btnc":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, "");
                        break;

                    case "btnNumberComma":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + ",");
                        break;

                    case "btnce":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, "");
                        break;

                    case "btnNumberCommae":
                        focusedControl?.SetValue(System.Windows.Controls.TextBox.TextProperty, focusedControl.Text + ",");
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("BtNumber_Click", "DailyReportEditView", exe.Message);
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Moves the search date back one day and searches again.
        /// </summary>
        private void BtnPreviews_Click(object sender, RoutedEventArgs e)
        {
            textBoxDateFrom.Text = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text).AddDays(-1).ToShortDateString();

            SearchFunc();
        }

        /// <summary>
        /// Moves the search date forward one day and searches again.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            textBoxDateFrom.Text = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text).AddDays(1).ToShortDateString();

            SearchFunc();
        }

        /// <summary>
        /// Saves, then prints the Z receipt for globalKasseAfstemninId, which SaveData leaves
        /// unchanged. The view is reset only after a successful save.
        /// </summary>
        private async void BtnZbonPrint_Click(object sender, RoutedEventArgs e)
        {
            bool isSaced = await SaveData();

            await _printServices.Print_Z(globalKasseAfstemninId);

            if (isSaced)
            {
                ResetAll();
            }
        }

        /// <summary>
        /// Toggles the same keypad between visible and collapsed.
        /// </summary>
        private void BtnShowKeyboard_Click(object sender, RoutedEventArgs e)
        {
            gridNumberse.Visibility = gridNumberse.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            GridlistboxList.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Loads the selected row. Clearing ItemsSource also raises this event with no selection,
        /// and the empty-row check returns early for it.
        /// </summary>
        private void listboxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string row = listboxList.SelectedItem?.ToString() ?? "";

                if (string.IsNullOrWhiteSpace(row))
                {
                    return;
                }

                string[] cells = row.Split('|');

                ShowKasseAfstemningDetalis(TryParse.ReturnIntFromText(cells[3]), TryParse.ReturnIntFromText(cells[4]));

                GridlistboxList.Visibility = Visibility.Hidden;
                listboxList.ItemsSource = null;
            }
            catch (Exception exe)
            {
                GlobalInfo.WriteLog("listboxList_SelectionChanged", "DailyReportEditView", exe.Message);
            }
        }

        /// <summary>
        /// Sends a fixed control sequence, turned into an ASCII string, to the small printer
        /// through RawPrinterHelper; errors are shown but not logged.
        /// </summary>
        private async void ButtonOpenCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                byte[] CashDrwOpen = { 27, 112, 48, 55, 121 };
                await RawPrinterHelper.OpenCashDrawer(GlobalInfo.CompanyInfo.PrinterNameSmall,
                                        System.Text.Encoding.ASCII.GetString(CashDrwOpen));
            }
            catch (Exception exe)
            {
                new MessageBoxCustom(exe.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Marking boundary feedback handled stops the window from moving when touch scrolling
        /// reaches the end of the content.
        /// </summary>
        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
