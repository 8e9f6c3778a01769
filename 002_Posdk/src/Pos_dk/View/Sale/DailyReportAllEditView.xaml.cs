/*
 * Lets a user review and correct a saved cash-register closing (daily report) for a chosen date.
 * The constructor builds the denomination and payment input boxes from stored data and then runs a
 * search. A search either opens one closing directly or lists several to choose from, and
 * ShowKasseAfstemningDetalis loads the chosen report into the screen and into moneyList. Typing in
 * the count boxes updates moneyList through Texte_TextChanged, and Beregne recomputes the totals
 * and the difference from that list. SaveData writes the edited counts, the cash, bank and tip
 * figures, and possibly an accounting voucher; the print buttons save first, then print, and reset
 * only when the save succeeded.
 */
using Caliburn.Micro;
using Dapper;
using DocumentFormat.OpenXml.EMMA;
using MaterialDesignThemes.Wpf;
using Notifications.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.View;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZXing;
using static Pos_dk.Helper.GlobalInfo;

namespace Pos_dk.View.Sale
{
    public partial class DailyReportAllEditView : UserControl
    {
        /// <summary>
        /// Win32 call that changes the Windows default printer. PrintA4 uses it so the PrintDialog,
        /// which is never shown, prints to the A4 printer from the company settings.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        private readonly PrintServices _printServices;
        private AddData _addData;
        private GetData _getData;
        private UpdateData _updateData;
        /// <summary>
        /// Id of the counted-money record behind the loaded report. It stays 0 while no report is
        /// loaded, and SaveData does nothing while it is 0.
        /// </summary>
        private int pengOptalingId;
        private decimal totale;
        private decimal kontante;
        private decimal uLValutae;
        /// <summary>
        /// Expected drawer total: the day's sales plus the start amount, both read back from their
        /// text blocks in ShowKasseAfstemningDetalis. Beregne subtracts it to get the difference.
        /// </summary>
        private decimal kasseTotale;
        private decimal dife;
        private decimal totalMontere;
        private decimal kontantTotale;
        /// <summary>
        /// Holds the start amount negated (set to -StartAmount on load), so adding it in Beregne
        /// takes the float out of the displayed total.
        /// </summary>
        private decimal startBelobe;
        /// <summary>
        /// Id of the loaded closing. The cash/bank/tips update and the Z-receipt print use it, and
        /// ResetAll sets it back to 0.
        /// </summary>
        private int globalKasseAfstemninId;
        /// <summary>
        /// The money or payment box that last got focus. The on-screen number pad types into it,
        /// and it is null after that box loses focus.
        /// </summary>
        private TextBox focusedControl;

        /// <summary>
        /// Theme brushes from application resources, used to colour the difference field: secondary
        /// for a surplus, primary for zero.
        /// </summary>
        private readonly System.Windows.Media.Brush primaryHueMidBrush = (System.Windows.Media.Brush)Application.Current.Resources["PrimaryHueMidBrush"];
        private readonly System.Windows.Media.Brush secondaryHueMidBrush = (System.Windows.Media.Brush)Application.Current.Resources["SecondaryHueMidBrush"];
        /// <summary>
        /// Working model of the count. It has one entry per denomination (PaymentId 0, Amount = Qty
        /// × Value) and one per revenue payment type (PaymentId &gt; 0, Qty 1, Amount typed
        /// directly). Names have spaces and dots removed so they match the generated TextBox names.
        /// </summary>
        private List<MoneyModel> moneyList = new List<MoneyModel>();
        private List<DailyReportStartAmountModel> StartAmounts { get; set; } = new List<DailyReportStartAmountModel>();
        /// <summary>
        /// Translated UI texts keyed by message id. It stays empty until the asynchronous language
        /// lookup started in the constructor completes.
        /// </summary>
        private Dictionary<string, string> messageName = new Dictionary<string, string>();

        public DailyReportAllEditView()
        {
            InitializeComponent();
            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();

            // The thread only marshals back to the UI thread with Dispatcher.Invoke. Because the
            // delegate is an async lambda, Invoke returns at its first await, so messageName is
            // filled in later without blocking construction.
            System.Threading.Thread languageThread = new System.Threading.Thread(() =>
            {
                Dispatcher.Invoke(new System.Action(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "KasseAfstemning", "");
                }));
            });
            languageThread.Start();

            textBoxDateFrom.Text = DateTime.Today.ToString();
            // The constructor cannot await, so the box-building task is started here and handed to
            // LoadMoneyThenSearch. That way the search only runs once moneyList and the named
            // boxes exist.
            Task moneyTask = CreateMoneyTextBoxs();
            btnPrintOne.Click += Buttun_Print_Click;
            textBoxUdenLandskValutae.TextChanged += Texte_TextChanged;
            textBoxValutaTypee.TextChanged += Texte_TextChanged;
            textBoxKommontare.TextChanged += Texte_TextChanged;
            textBoxDifIAlte.TextChanged += TextBoxDifIAlt_Changed;
            textBoxUdenLandskValutae.PreviewTextInput += TextBox_Textinput;

            // The credit-payment section is shown only when the enabled function list contains an
            // entry named "CreditSale".
            if (GlobalInfo.FunctionsList.Where(x => x.Name == "CreditSale").Count() > 0)
            {
                gridCreditPayment.Visibility = Visibility.Visible;
            }

            textBoxDateFrom.Text = DateTime.Today.ToShortDateString();
            textBoxDateFrom.Focus();
            LoadMoneyThenSearch(moneyTask);
            // If company info cannot be read, the exception is swallowed and the name and CVR
            // labels keep their XAML values.
            try
            {
                tbCompanyName.Text = GlobalInfo.CompanyInfo.Navn;
                tbCompanyCvr.Text = GlobalInfo.CompanyInfo.CVR;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Awaits the box-building task and reports any failure, then searches regardless. Passing
        /// GlobalInfo.ComputerId makes SearchFunc open the day's closing directly when there is
        /// exactly one and it belongs to this computer.
        /// </summary>
        private async void LoadMoneyThenSearch(Task moneyTask)
        {
            try
            {
                await moneyTask;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateMoneyTextBoxs", "DailyReportAllEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            SearchFunc(GlobalInfo.ComputerId);
        }

        /// <summary>
        /// Colours the difference: above zero uses the secondary brush, below zero red, and exactly
        /// zero (or whatever the parser returns 0 for) the primary brush.
        /// </summary>
        private void TextBoxDifIAlt_Changed(object sender, TextChangedEventArgs e)
        {
            if (TryParse.Return2DecimalFromText(textBoxDifIAlte.Text) > 0)
            {
                textBoxDifIAlte.Foreground = secondaryHueMidBrush;
                return;
            }
            if (TryParse.Return2DecimalFromText(textBoxDifIAlte.Text) < 0)
            {
                textBoxDifIAlte.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }
            textBoxDifIAlte.Foreground = primaryHueMidBrush;
        }

        /// <summary>
        /// Selection is posted at Input priority so that it runs after the focus-giving mouse click
        /// is processed. A direct SelectAll here would be undone when the click places the caret.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() =>
            {
                textBox.SelectAll();
            }));
        }

        /// <summary>
        /// isFocusable shows or hides the input area together with the save/print buttons, and
        /// isReset also blanks every count and read-back box. ShowKasseAfstemningDetalis passes
        /// false when the stored report already has a counted cash total, so it cannot be
        /// re-entered.
        /// </summary>
        private void ResetMoneyTextBoxs(bool isFocusable, bool isReset = false)
        {
            gridInputs.Visibility = isFocusable ? Visibility.Visible : Visibility.Collapsed;
            BtnsSaveAndPrint.Visibility = isFocusable ? Visibility.Visible : Visibility.Collapsed;

            foreach (object coin in gridCoins.Children)
            {
                if (coin is TextBox)
                {
                    ((TextBox)coin).GotFocus -= TextBox_GotFocus;
                    ((TextBox)coin).GotFocus += TextBox_GotFocus;
                    if (isReset)
                    {
                        ((TextBox)coin).Text = "";
                    }
                    TextFieldAssist.SetSuffixText((TextBox)coin, "");
                }
            }

            foreach (object note in gridBankNotes.Children)
            {
                if (note is TextBox)
                {
                    ((TextBox)note).GotFocus -= TextBox_GotFocus;
                    ((TextBox)note).GotFocus += TextBox_GotFocus;
                    if (isReset)
                    {
                        ((TextBox)note).Text = "";
                    }
                }
                if (note is TextBlock & isReset)
                {
                    TextFieldAssist.SetSuffixText((TextBox)note, "");
                }
            }

            foreach (object digital in gridDigital.Children)
            {
                if (digital is TextBox)
                {
                    ((TextBox)digital).GotFocus -= TextBox_GotFocus;
                    ((TextBox)digital).GotFocus += TextBox_GotFocus;
                    if (isReset)
                    {
                        ((TextBox)digital).Text = "";
                    }
                }
                if (digital is TextBlock & isReset)
                {
                    TextFieldAssist.SetSuffixText((TextBox)digital, "");
                }
            }

            foreach (object readed in gridDigitalReadedFromDB.Children)
            {
                if (readed is TextBox & isReset)
                {
                    ((TextBox)readed).Text = "";
                }
            }

            foreach (object notRevenue in gridDigitalReadedFromDBNotRevenue.Children)
            {
                if (notRevenue is TextBox & isReset)
                {
                    ((TextBox)notRevenue).Text = "";
                }
            }
        }

        /// <summary>
        /// Rejects typed text unless it is all digits or exactly the culture's decimal separator.
        /// Setting e.Handled stops the TextBox from inserting the text.
        /// </summary>
        private void TextBox_Textinput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbol(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Same filter as TextBox_Textinput, except that a lone culture minus sign is also
        /// accepted.
        /// </summary>
        private void TextBox_TextinputNigativ(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbolAndNigative(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns true for input equal to the current culture's PercentDecimalSeparator, and
        /// otherwise only when every character is a digit. For example, "7" and "42" pass and "4a"
        /// fails. An empty string passes because the loop never runs.
        /// </summary>
        private static bool AreAllValidNumericCharsAndSymbol(string str)
        {
            bool ret = true;
            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator)
            {
                return ret;
            }
            int length = str.Length;
            for (int i = 0; i < length; i++)
            {
                char ch = str[i];
                ret &= char.IsDigit(ch);
            }
            return ret;
        }

        private static bool AreAllValidNumericCharsAndSymbolAndNigative(string str)
        {
            bool ret = true;
            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator | str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return ret;
            }
            int length = str.Length;
            for (int i = 0; i < length; i++)
            {
                char ch = str[i];
                ret &= char.IsDigit(ch);
            }
            return ret;
        }

        /// <summary>
        /// Routes an edit by the sender's name prefix. "TextBoxDigital_&lt;paymentId&gt;" stores
        /// the typed decimal as that payment's Amount. The foreign-currency box updates uLValutae.
        /// "TextBox_&lt;name&gt;" stores Qty and Amount = Qty × Value, so "3" in TextBox_20kr with
        /// Value 20 gives Qty 3 and Amount 60. Any other sender, such as the comment or
        /// currency-type box, only triggers the recalculation. Exceptions are silently dropped.
        /// </summary>
        private void Texte_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                if (tb.Name.StartsWith("TextBoxDigital_"))
                {
                    // The payment id is taken from the box name, so "TextBoxDigital_4" updates the
                    // moneyList entry with PaymentId 4.
                    LinqUpdates.Update(moneyList.Where(x => x.PaymentId == TryParse.ReturnIntFromText(tb.Name.Replace("TextBoxDigital_", ""))), x => x.Amount = TryParse.ReturnDecimalFromText(tb.Text));
                }
                else if (tb.Name.StartsWith("textBoxUdenLandskValutae"))
                {
                    uLValutae = TryParse.Return2DecimalFromText(textBoxUdenLandskValutae.Text);
                }
                else if (tb.Name.StartsWith("TextBox_"))
                {
                    LinqUpdates.Update(moneyList.Where(x => x.Name == tb.Name.Replace("TextBox_", "")), x => x.Amount = TryParse.ReturnIntFromText(tb.Text) * x.Value);
                    LinqUpdates.Update(moneyList.Where(x => x.Name == tb.Name.Replace("TextBox_", "")), x => x.Qty = TryParse.ReturnIntFromText(tb.Text));
                }
                Beregne();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets a denomination's count in moneyList and mirrors it into its TextBox. Setting Text
        /// raises Texte_TextChanged, which recomputes the same Qty and Amount and runs Beregne.
        /// </summary>
        private void UpdateMoneyList(string name, int qty)
        {
            LinqUpdates.Update(moneyList.Where(x => x.Name == name), x => x.Amount = qty * x.Value);
            LinqUpdates.Update(moneyList.Where(x => x.Name == name), x => x.Qty = qty);

            // A null name comes from a stored money line whose MoneyId matches no loaded
            // denomination. Names starting with "textbox" are also not looked up as boxes.
            if (name == null || name.ToLower().StartsWith("textbox"))
            {
                return;
            }

            TextBox textBox = (TextBox)FindName("TextBox_" + name);
            if (textBox != null)
            {
                textBox.Text = qty.ToString();
            }
        }

        /// <summary>
        /// Writes a payment amount into moneyList and its input box. Zero or negative amounts leave
        /// the box blank instead of showing a number.
        /// </summary>
        private void UpdateDegitalMoneyList(int paymentId, decimal amount)
        {
            LinqUpdates.Update(moneyList.Where(x => x.PaymentId == paymentId), x => x.Amount = amount);

            TextBox textBox = (TextBox)FindName("TextBoxDigital_" + paymentId.ToString());
            if (textBox != null)
            {
                textBox.Text = amount > 0 ? TryParse.NumberFormat(amount) : "";
            }
        }

        /// <summary>
        /// Fills the read-only box that shows the amount the system recorded for a payment type,
        /// blank when zero or less. This box is only displayed and not part of moneyList.
        /// </summary>
        private void UpdateDegitalReadedValueFromDBTextboxs(int paymentId, decimal amount)
        {
            TextBox textBox = (TextBox)FindName("TextBoxDigitalReadedFromSystem_" + paymentId.ToString());
            if (textBox != null)
            {
                textBox.Text = amount > 0 ? TryParse.NumberFormat(amount) : "";
            }
        }

        /// <summary>
        /// Called once, from the constructor. It builds moneyList and creates one named, registered
        /// TextBox per denomination, per revenue payment (editable), and per payment type for the
        /// read-only system figures. RegisterName is needed so that FindName can locate the boxes
        /// later by "TextBox_", "TextBoxDigital_" and "TextBoxDigitalReadedFromSystem_" plus the
        /// key.
        /// </summary>
        private async Task CreateMoneyTextBoxs()
        {
            List<MoneyModel> moneys = await _getData.MoneyByCountryIdAsync();
            moneyList.Clear();

            int coinCount = moneys.Where(x => x.IsCoin).Count();
            int noteCount = moneys.Where(x => !x.IsCoin).Count();
            int digitalColumn = GlobalInfo.ActivePayments.Where(x => x.IsRevenue).Count();
            int notRevenueCount = GlobalInfo.ActivePayments.Where(x => !x.IsRevenue).Count();
            // All input grids share one column count: the largest of coins, notes, and the larger
            // of revenue and non-revenue payment counts. For example, 6 coins, 4 notes, 3 revenue
            // and 2 non-revenue types give 6 columns. The read-back grids get 3.
            digitalColumn = digitalColumn > notRevenueCount ? digitalColumn : notRevenueCount;
            int columnCount = coinCount > noteCount ? coinCount : noteCount;
            columnCount = columnCount > digitalColumn ? columnCount : digitalColumn;

            // Each logical column is a star column followed by a fixed gap column, so the n-th box
            // is placed in grid column 2n (0, 2, 4, ...). That is why the column counters below
            // step by 2.
            for (int i = 0; i < digitalColumn; i++)
            {
                gridDigitalReadedFromDBNotRevenue.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridDigitalReadedFromDBNotRevenue.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                gridDigitalReadedFromDB.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridDigitalReadedFromDB.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
            }

            for (int i = 0; i < columnCount; i++)
            {
                gridCoins.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridCoins.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
                gridBankNotes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridBankNotes.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
                gridDigital.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridDigital.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            }

            int coinColumn = 0;
            int noteColumn = 0;
            foreach (MoneyModel money in moneys)
            {
                // Spaces and dots are stripped from the display name so the entry name matches the
                // TextBox name, which must be a valid element name; for example "0.50 kr" becomes
                // "050kr".
                moneyList.Add(new MoneyModel { Id = money.Id, Name = money.Name.Replace(" ", "").Replace(".", ""), Value = money.Value, IsCoin = money.IsCoin, PaymentId = 0 });

                TextBox textBox = new TextBox();
                textBox.Style = (Style)FindResource("TextBoxInput150");
                HintAssist.SetHint(textBox, money.Name);
                textBox.Name = "TextBox_" + money.Name.Replace(" ", "").Replace(".", "");
                RegisterName("TextBox_" + money.Name.Replace(" ", "").Replace(".", ""), textBox);
                textBox.TextChanged += Texte_TextChanged;
                textBox.PreviewTextInput += TextBox_Textinput;
                textBox.GotFocus += Tb_GotFocus;
                textBox.LostFocus += Tb_LostFocus;

                if (money.IsCoin)
                {
                    Grid.SetColumn(textBox, coinColumn);
                    gridCoins.Children.Add(textBox);
                    coinColumn += 2;
                }
                else
                {
                    Grid.SetColumn(textBox, noteColumn);
                    gridBankNotes.Children.Add(textBox);
                    noteColumn += 2;
                }
            }

            int column = 0;
            foreach (PaymentModel payment in GlobalInfo.ActivePayments.Where(x => x.IsRevenue))
            {
                // Revenue payment types join moneyList with Qty 1 and no Value. Their Amount is
                // typed in directly and counts toward the digital total in Beregne.
                moneyList.Add(new MoneyModel { Qty = 1, Name = payment.Name.Replace(" ", "").Replace(".", ""), PaymentId = payment.Id });

                TextBox textBox = new TextBox();
                textBox.Style = (Style)FindResource("TextBoxInput150");
                HintAssist.SetHint(textBox, payment.Name);
                textBox.Name = "TextBoxDigital_" + payment.Id.ToString();
                RegisterName("TextBoxDigital_" + payment.Id.ToString(), textBox);
                textBox.TextChanged += Texte_TextChanged;
                textBox.PreviewTextInput += TextBox_Textinput;
                textBox.GotFocus += Tb_GotFocus;
                textBox.LostFocus += Tb_LostFocus;
                Grid.SetColumn(textBox, column);
                gridDigital.Children.Add(textBox);
                column += 2;
            }

            digitalColumn = 0;
            // Non-revenue payment types get only a read-only system-figure box and no entry in
            // moneyList, so they never enter the counted totals.
            foreach (PaymentModel payment in GlobalInfo.ActivePayments.Where(x => !x.IsRevenue))
            {
                TextBox textBox = new TextBox();
                textBox.Style = (Style)FindResource("TextBoxInputReadOnly");
                HintAssist.SetHint(textBox, payment.Name);
                textBox.Name = "TextBoxDigitalReadedFromSystem_" + payment.Id.ToString();
                RegisterName("TextBoxDigitalReadedFromSystem_" + payment.Id.ToString(), textBox);
                Grid.SetColumn(textBox, digitalColumn);
                gridDigitalReadedFromDBNotRevenue.Children.Add(textBox);
                digitalColumn += 2;
            }

            digitalColumn = 0;
            foreach (PaymentModel payment in GlobalInfo.ActivePayments.Where(x => x.IsRevenue))
            {
                TextBox textBox = new TextBox();
                textBox.Style = (Style)FindResource("TextBoxInputReadOnly");
                HintAssist.SetHint(textBox, payment.Name);
                textBox.Name = "TextBoxDigitalReadedFromSystem_" + payment.Id.ToString();
                RegisterName("TextBoxDigitalReadedFromSystem_" + payment.Id.ToString(), textBox);
                Grid.SetColumn(textBox, digitalColumn);
                gridDigitalReadedFromDB.Children.Add(textBox);
                digitalColumn += 2;
            }
        }

        /// <summary>
        /// Recalculates all displayed totals from moneyList and the foreign-currency value. The
        /// difference is counted total minus (sales + start amount) minus credit payments. For
        /// example, counted 6,500, sales 5,000, start 1,000 and credit payments 200 give a
        /// difference of 300. The displayed grand total adds startBelobe, which is negative, so a
        /// count of 6,500 with a 1,000 float shows 5,500.
        /// </summary>
        private void Beregne()
        {
            totale = moneyList.Sum(x => x.Amount) + uLValutae;
            // Cash means denomination lines (PaymentId 0) plus foreign currency; digital payment
            // lines are excluded.
            kontante = moneyList.Where(x => x.PaymentId == 0).Sum(x => x.Amount) + uLValutae;
            totalMontere = moneyList.Where(x => x.IsCoin && x.PaymentId == 0).Sum(x => x.Amount);
            dife = totale - kasseTotale - TryParse.Return2DecimalFromText(TextBlockBetalKreditTotal.Text);
            kontantTotale = startBelobe + kontante;

            textBoxTotale.Text = TryParse.NumberFormat(totale + startBelobe);
            textBoxDifIAlte.Text = TryParse.NumberFormat(dife);
            textBoxTotalConis.Text = TryParse.NumberFormat(totalMontere);
            textBoxTotalBankNote.Text = TryParse.NumberFormat(moneyList.Where(x => !x.IsCoin && x.PaymentId == 0).Sum(x => x.Amount));
            textBoxTotalDigitalPayment.Text = TryParse.NumberFormat(moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount));
            tbDegitalToBank.Text = TryParse.NumberFormat(moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount));
            textBoxTotalCash.Text = TryParse.NumberFormat(totalMontere + moneyList.Where(x => !x.IsCoin && x.PaymentId == 0).Sum(x => x.Amount));
        }

        /// <summary>
        /// Loads one closing: the report header, the sales figures for its open-close period, the
        /// stored counts (if cash was not pre-totalled), the system-recorded payment amounts and
        /// the start-amount rows. ResetAll runs first so that no values from the previous report
        /// remain. Errors are logged and shown.
        /// </summary>
        private async void ShowKasseAfstemningDetalis(int kasseAfstemningId, int computerId)
        {
            ResetAll();
            globalKasseAfstemninId = kasseAfstemningId;
            // Counted cash starts at minus the start amount and then gets the foreign currency and
            // the denomination sum added. For example, float 1,000 with 5,000 counted gives 4,000.
            decimal kontantOptalt = 0;
            decimal countedDankort = 0;
            string optaltAfNavn = "";
            string OpenAfNavn = "";
            int ComputerId = 0;

            try
            {
                DailyReportModel data = await _getData.DailyReportAsync(kasseAfstemningId);
                if (data != null)
                {
                    grid2e.IsEnabled = true;
                    BtnsSaveAndPrint.IsEnabled = true;
                    pengOptalingId = data.PengOptalingId;
                    TextBlockStartBelobe.Text = TryParse.NumberFormat(data.StartAmount);
                    kontantOptalt -= data.StartAmount;
                    OpenAfNavn = data.OpenName;
                    optaltAfNavn = data.CloseName;
                    ComputerId = data.ComputerId;
                    tbWithdrawCash.Text = TryParse.NumberFormat(data.WithdrawCash);
                    tbCashToBank.Text = TryParse.NumberFormat(data.CashToBank);

                    MoneyInBoxModel salg = await _getData.MoneyInBoxAsync(data.OpenDate, data.CloseDate, computerId);
                    if (salg != null)
                    {
                        TextBlockKAsseKontante.Text = TryParse.NumberFormat(salg.Kontant);
                        TextBlockDankortKreditBetalt.Text = TryParse.NumberFormat(salg.kreditbetalingdankort);
                        TextBlockKontanttKreditBetalt.Text = TryParse.NumberFormat(salg.kreditbetalingkontant);
                        TextBlockKAsseTotale.Text = TryParse.NumberFormat(salg.TotalDagensSalg);
                        textBoxCredit.Text = TryParse.NumberFormat(salg.Kredit);
                        TextBlockBetalKreditTotal.Text = TryParse.NumberFormat(salg.TotalKreditBetaling);
                        TextBlockDangsOmsatningValue.Text = TryParse.NumberFormat(salg.TotalDagensSalg);
                    }

                    // Only the first 16 characters of the culture-formatted date and time are
                    // shown. SaveData later parses the "from" text back with DateTime.Parse.
                    TextBlockDatoTile.Text = data.CloseDate.ToString().Substring(0, 16);
                    TextBlockDatoFrae.Text = data.OpenDate.ToString().Substring(0, 16);
                    textBoxKommontare.Text = data.Comment;

                    // A CountedCash of 0 means the count is stored line by line, so the lines are
                    // loaded into the editable boxes. Otherwise only the stored cash total is used
                    // and the input area stays hidden.
                    if (data.CountedCash == 0)
                    {
                        foreach (PengOptalingMoneyModel item in await _getData.PengOptalingMoneyAsync(data.PengOptalingId))
                        {
                            if (item.PaymentId == 0)
                            {
                                string name = moneyList.Where(x => x.Id == item.MoneyId).FirstOrDefault()?.Name;
                                // Each stored denomination line is matched to moneyList by
                                // MoneyId, and its quantity is written through UpdateMoneyList so
                                // the box and the amount both reflect it.
                                UpdateMoneyList(name, item.Qty);
                            }
                            else if (item.PaymentId > 0)
                            {
                                UpdateDegitalMoneyList(item.PaymentId, item.Amount);
                            }
                        }

                        if (data.UdenlandskeValutaValue > 0)
                        {
                            textBoxUdenLandskValutae.Text = data.UdenlandskeValutaValue.ToString();
                            kontantOptalt += data.UdenlandskeValutaValue;
                        }

                        kontantOptalt += moneyList.Where(x => x.PaymentId == 0).Sum(x => x.Amount);
                        ResetMoneyTextBoxs(true, false);
                    }
                    else
                    {
                        ResetMoneyTextBoxs(false, false);
                        kontantOptalt = data.CountedCash;
                    }

                    countedDankort = data.CountedDankort;
                    decimal total;
                    // Both branches add the counted card amount to counted cash and round the
                    // result to two decimals.
                    if (GlobalInfo.CompanyInfo.KasseAfstemningMedKredit)
                    {
                        total = TryParse.Return2DecimalFromDecimal(countedDankort + kontantOptalt);
                    }
                    else
                    {
                        total = TryParse.Return2DecimalFromDecimal(countedDankort + kontantOptalt);
                    }

                    // Store the start amount negated for Beregne, which adds it to the displayed
                    // total and thereby subtracts the float.
                    startBelobe = -1 * data.StartAmount;
                    textBoxTotale.Text = TryParse.NumberFormat(total);
                    TextBlockOptaltAfNavne.Text = optaltAfNavn;
                    TextBlockOpentAfNavne.Text = OpenAfNavn;
                    textBoxTotalConis.Text = TryParse.NumberFormat(moneyList.Where(x => x.IsCoin && x.PaymentId == 0).Sum(x => x.Amount));
                    textBoxTotalBankNote.Text = TryParse.NumberFormat(moneyList.Where(x => !x.IsCoin && x.PaymentId == 0).Sum(x => x.Amount));
                    TextBlockComputerIdNavne.Text = ComputerId.ToString();
                    textBoxValutaTypee.Text = data.UdenlandskeValutaType;
                    // Rebuilt from the text blocks just filled, so it is the day's sales plus the
                    // start amount. If no sales data was returned, the sales text is empty and
                    // only the start amount counts.
                    kasseTotale = TryParse.Return2DecimalFromText(TextBlockKAsseTotale.Text) + TryParse.Return2DecimalFromText(TextBlockStartBelobe.Text);
                    textBoxDifIAlte.Text = TryParse.NumberFormat(total - (salg?.TotalDagensSalg ?? 0) - (salg?.TotalKreditBetaling ?? 0));

                    List<PaymentModel> payments = await _getData.KasseAfstemningPaymentAsync(kasseAfstemningId, computerId, null);
                    decimal notRevenueTotal = 0;
                    // Every active payment type gets its system-recorded amount, 0 if the closing
                    // has none. Only non-revenue types are summed into the separate non-revenue
                    // total.
                    foreach (PaymentModel payment in GlobalInfo.ActivePayments)
                    {
                        decimal amount = payments.FirstOrDefault(x => x.Id == payment.Id)?.Amount ?? 0;
                        UpdateDegitalReadedValueFromDBTextboxs(payment.Id, amount);
                        if (!payment.IsRevenue)
                        {
                            notRevenueTotal += payments.FirstOrDefault(x => x.Id == payment.Id)?.Amount ?? 0;
                        }
                    }
                    TextBlockNotRevenueTotale.Text = TryParse.NumberFormat(notRevenueTotal);
                    TbVoucherNumber.Text = data.BogforingId.ToString();
                }

                // Recomputes the totals and the difference from moneyList, replacing the total and
                // difference written above. It also runs when no report was found, which leaves
                // the totals computed from the just-reset list.
                Beregne();
                if (data != null)
                {
                    // Written after Beregne because Beregne sets the digital-to-bank field to the
                    // typed digital sum; here the value stored with the report takes precedence.
                    tbDegitalToBank.Text = TryParse.NumberFormat(data.DegitalToBank);
                    tbCashTips.Text = TryParse.NumberFormat(data.CashTips);
                    tbDigitalTips.Text = TryParse.NumberFormat(data.DigitalTips);
                    tbSurcharge.Text = TryParse.NumberFormat(data.Surcharge);
                }

                // The async delegate's task is not awaited, so the start-amount grid is filled
                // after the rest of this method has already finished.
                Dispatcher.Invoke(new Func<Task>(async () =>
                {
                    List<DailyReportStartAmountModel> startAmounts = await _getData.DailyReportStartAmountAsync(computerId, kasseAfstemningId);
                    gridStartAmounts.ItemsSource = startAmounts.OrderBy(x => x.Id).ToList();
                }));
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ShowKasseAfstemningDetalis", "DailyReportAllEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Clears the screen only when the save succeeded, so a failed save leaves the entered
        /// values for correction.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (await SaveData())
            {
                ResetAll();
            }
        }

        /// <summary>
        /// Returns false without doing anything while no report is loaded. Otherwise it updates the
        /// count header, rewrites each stored money line from moneyList, saves the cash/bank/tips
        /// figures and, when accounting integration is configured, posts the daily voucher. Any
        /// exception is logged, shown, and turned into a false result.
        /// </summary>
        private async Task<bool> SaveData()
        {
            try
            {
                if (pengOptalingId > 0)
                {
                    // Before anything is written, the accounting system is asked whether a daily
                    // entry keyed by the open-date year, a dash and the voucher number already
                    // exists. If it does, the save is refused. The check needs accountant option 3
                    // selected, a positive voucher, a journal number and a grant token.
                    if (GlobalInfo.AccountantDataOptions.Any(x => x.IsSelected && x.Id == 3)
                        && TryParse.ReturnIntFromText(TbVoucherNumber.Text) > 0
                        && GlobalInfo.CompanyInfo?.AccountingIntegration?.Junalnr > 0
                        && !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.AccountingIntegration?.AgreementGrantToken))
                    {
                        DateTime openDate = DateTime.Parse(TextBlockDatoFrae.Text);
                        Pos_dk.Services.E_conomic.EconomicApi economicApi = new Pos_dk.Services.E_conomic.EconomicApi();
                        if (await economicApi.GetAccountingDaily(openDate.Date.Year.ToString() + "-" + TbVoucherNumber.Text))
                        {
                            new MessageBoxCustom("Changes not saved.\r\nVoucher #123 already exists in e-conomic. Please ask your accountant to delete it and try again.", MessageType.Error, MessageButtons.Ok).ShowDialog();
                            return false;
                        }
                    }

                    // The header total is the sum of every moneyList amount, cash and digital
                    // alike. The digital sum is passed separately.
                    await _updateData.PengOptalingAsync(pengOptalingId, moneyList.Sum(x => x.Amount), textBoxValutaTypee.Text, TryParse.Return2DecimalFromText(textBoxUdenLandskValutae.Text), moneyList.Where(x => x.PaymentId > 0).Sum(x => x.Amount), textBoxKommontare.Text);

                    // Lines are re-read so that only records already stored for this count are
                    // updated. A denomination or payment with no stored line is not written.
                    List<PengOptalingMoneyModel> moneyLines = await _getData.PengOptalingMoneyAsync(pengOptalingId);

                    foreach (PengOptalingMoneyModel item in moneyLines.Where(x => x.PaymentId == 0 && x.MoneyId > 0))
                    {
                        MoneyModel money = moneyList.Where(x => x.Id == item.MoneyId).FirstOrDefault();
                        if (money != null)
                        {
                            await _updateData.PengOptalingMoneyAsync(item.Id, money.Qty, money.Amount);
                        }
                    }

                    // Payment lines are matched by PaymentId and always saved with quantity 1,
                    // because their amount is entered as a whole.
                    foreach (PengOptalingMoneyModel item in moneyLines.Where(x => x.PaymentId > 0))
                    {
                        MoneyModel money = moneyList.Where(x => x.PaymentId == item.PaymentId).FirstOrDefault();
                        if (money != null)
                        {
                            await _updateData.PengOptalingMoneyAsync(item.Id, 1, money.Amount);
                        }
                    }

                    await _updateData.DailyReportCashBankTipsAsync(globalKasseAfstemninId, TryParse.Return2DecimalFromText(tbWithdrawCash.Text), TryParse.Return2DecimalFromText(tbCashToBank.Text), TryParse.Return2DecimalFromText(tbDegitalToBank.Text), TryParse.Return2DecimalFromText(tbCashTips.Text), TryParse.Return2DecimalFromText(tbDigitalTips.Text), TryParse.Return2DecimalFromText(tbSurcharge.Text));

                    // Posts the voucher whenever a voucher number, journal number and token are
                    // present. Unlike the duplicate check above, this does not require accountant
                    // option 3.
                    if (TryParse.ReturnIntFromText(TbVoucherNumber.Text) > 0
                        && GlobalInfo.CompanyInfo?.AccountingIntegration?.Junalnr > 0
                        && !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.AccountingIntegration?.AgreementGrantToken))
                    {
                        DateTime openDate = DateTime.Parse(TextBlockDatoFrae.Text);
                        await new Pos_dk.Services.E_conomic.EconomicApi().AddAccountingDaily(openDate.Date, TryParse.ReturnIntFromText(TbVoucherNumber.Text));
                    }

                    textBoxDateFrom.Focus();
                    return true;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "DailyReportAllEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return false;
        }

        /// <summary>
        /// Saves, then prints whatever the fields show, even if the save failed. The reset comes
        /// after printing because ResetAll would blank the fields being printed.
        /// </summary>
        private async void Buttun_Print_Click(object sender, RoutedEventArgs e)
        {
            bool isSaved = await SaveData();
            PrintA4();
            if (isSaved)
            {
                ResetAll();
            }
        }

        /// <summary>
        /// Prints printGrid on the A4 printer by first making it the Windows default. It is
        /// narrowed to 750 units and left-aligned with a small margin for the page, and its width,
        /// margin and alignment are restored afterwards.
        /// </summary>
        private void PrintA4()
        {
            PrinterSettings printerSettings = new PrinterSettings();
            if (printerSettings.PrinterName != GlobalInfo.CompanyInfo.PrinterNameA4)
            {
                SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4);
            }

            PrintDialog printDialog = new PrintDialog();
            string description = "kasseafstemning";
            try
            {
                // The print job is named after the count id and the first 10 characters of the
                // search date. If the date text is shorter, Substring throws and the plain default
                // name is used.
                description = pengOptalingId.ToString() + " " + textBoxDateFrom.Text.Substring(0, 10);
            }
            catch (Exception)
            {
                description = "kasseafstemning";
            }

            double oldWidth = printGrid.Width;
            Thickness oldMargin = printGrid.Margin;
            printGrid.Width = 750;
            printGrid.Margin = new Thickness(20, 0, 0, 0);
            printGrid.HorizontalAlignment = HorizontalAlignment.Left;
            printDialog.PrintVisual(printGrid, description);
            printGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            printGrid.Width = oldWidth;
            printGrid.Margin = oldMargin;
        }

        /// <summary>
        /// Releases a COM object's runtime wrapper and forces a garbage collection. If the release
        /// throws, the translated message "m19" is shown.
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
            SearchFunc(0);
        }

        /// <summary>
        /// Searches closings for the date in the text box. With a positive computerId and exactly
        /// one closing for that date, that closing opens only if it belongs to that computer;
        /// otherwise nothing is shown. With computerId 0, one closing opens directly and several
        /// are listed for the user to pick.
        /// </summary>
        private async void SearchFunc(int computerId = 0)
        {
            try
            {
                // The selection handler is detached while the list is rebuilt, so resetting
                // ItemsSource and SelectedItem cannot open a report. It is re-attached at the
                // bottom of the method.
                listboxList.SelectionChanged -= listboxList_SelectionChanged;
                string searchDate = textBoxDateFrom.Text;
                ResetAll();
                textBoxDateFrom.Text = searchDate;
                DataContext = null;
                DateTime date = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text);
                List<KasseOpenCloseModel> lines = await _getData.KasseAfstemningSearchAsync(date);
                List<string> items = new List<string>();

                if (computerId > 0 && lines.Count() == 1)
                {
                    foreach (KasseOpenCloseModel line in lines)
                    {
                        KasseAfstemningTableModel kasseAfstemning = await _getData.KasseAfstemningTableByIdAsync(line.KasseAfstemningId);
                        if (kasseAfstemning.KasserapportId > 0 && computerId == kasseAfstemning.Kasenr)
                        {
                            try
                            {
                                if (lines.Count() == 1)
                                {
                                    ShowKasseAfstemningDetalis(kasseAfstemning.KasserapportId, kasseAfstemning.Kasenr);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog("SearchFunc", "DailyReportAllEditView", ex.Message);
                                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                    }
                    return;
                }

                if (lines.Count() > 0)
                {
                    foreach (KasseOpenCloseModel result in lines)
                    {
                        KasseAfstemningTableModel kasseAfstemningResult = await _getData.KasseAfstemningTableByIdAsync(result.KasseAfstemningId);
                        if (kasseAfstemningResult.KasserapportId > 0)
                        {
                            try
                            {
                                if (lines.Count() == 1)
                                {
                                    ShowKasseAfstemningDetalis(kasseAfstemningResult.KasserapportId, kasseAfstemningResult.Kasenr);
                                    return;
                                }
                                DailyReportModel report = await _getData.DailyReportAsync(kasseAfstemningResult.KasserapportId);
                                // Each list entry is "name | open | close | report id | register
                                // number". The selection handlers split on '|' and read parts 3
                                // and 4, so this field order must be kept.
                                items.Add(result.Name + "  |  " + report.OpenDate.ToString().Substring(0, 16) + "  |  " + report.CloseDate.ToString().Substring(0, 16) + "  |  " + kasseAfstemningResult.KasserapportId.ToString() + "  |  " + kasseAfstemningResult.Kasenr.ToString());
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog("SearchFunc", "DailyReportAllEditView", ex.Message);
                                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                    }
                    GridlistboxList.Visibility = Visibility.Visible;
                    listboxList.ItemsSource = items;
                    listboxList.SelectedItem = null;
                }
                else
                {
                    // No closings for the date: the screen is cleared and the list stays hidden.
                    ResetAll();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SearchFunc", "DailyReportAllEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            listboxList.SelectionChanged += listboxList_SelectionChanged;
        }

        /// <summary>
        /// Typing "d" and pressing Enter in the date box replaces it with the first 10 characters
        /// of today's date.
        /// </summary>
        private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (textBoxDateFrom.Text == "d" && e.Key == Key.Return)
            {
                textBoxDateFrom.Text = DateTime.Today.ToString().Substring(0, 10);
            }
        }

        /// <summary>
        /// Returns the screen to its empty, disabled state. moneyList keeps its entries, only with
        /// quantities and amounts zeroed, because the generated boxes stay bound to them by name.
        /// </summary>
        private void ResetAll()
        {
            LinqUpdates.Update(moneyList, x => x.Qty = 0);
            LinqUpdates.Update(moneyList, x => x.Amount = 0);
            GridlistboxList.Visibility = Visibility.Collapsed;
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
            // Clearing the boxes (and the currency and comment fields below) raises TextChanged,
            // which runs Beregne. Total fields cleared after those lines end up blank, while those
            // cleared earlier can be refilled with computed values.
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
        /// Ctrl+L opens the language editor for this screen's "KasseAfstemning" texts.
        /// </summary>
        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("KasseAfstemning", "DailyReportAllEditView");
                    languageView.Show();
                }
            }
        }

        /// <summary>
        /// Escape closes the result list without loading anything and returns focus to the date
        /// box.
        /// </summary>
        private void ListboxList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    GridlistboxList.Visibility = Visibility.Collapsed;
                    listboxList.ItemsSource = null;
                    textBoxDateFrom.Focus();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ListboxList_KeyDown", "DailyReportAllEditView", ex.Message);
            }
        }

        /// <summary>
        /// Opens the double-clicked list entry using the report id and register number from fields
        /// 3 and 4. An empty selection splits into a single part, so the indexing throws and the
        /// error is only logged.
        /// </summary>
        private void ListboxList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string selected = listboxList.SelectedItem?.ToString();
                if (selected == null)
                {
                    selected = "";
                }
                char separator = '|';
                string[] parts = selected.Split(separator);
                ShowKasseAfstemningDetalis(TryParse.ReturnIntFromText(parts[3]), TryParse.ReturnIntFromText(parts[4]));
                GridlistboxList.Visibility = Visibility.Collapsed;
                listboxList.ItemsSource = null;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ListboxList_MouseDoubleClick", "DailyReportAllEditView", ex.Message);
            }
        }

        /// <summary>
        /// Toggles the number pad between Visible and Hidden. When the pad is Collapsed, this
        /// button leaves it unchanged.
        /// </summary>
        private void BtKeyBoard_Clicke(object sender, RoutedEventArgs e)
        {
            if (gridNumberse.Visibility == Visibility.Visible)
            {
                gridNumberse.Visibility = Visibility.Hidden;
                return;
            }
            if (gridNumberse.Visibility == Visibility.Hidden)
            {
                gridNumberse.Visibility = Visibility.Visible;
            }
        }

        private void Tb_GotFocus(object sender, RoutedEventArgs e)
        {
            focusedControl = (TextBox)sender;
        }

        private void Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            focusedControl = null;
        }

        /// <summary>
        /// On-screen number pad: each digit has two buttons, with and without an "e" suffix, both
        /// appending to the focused box. A box holding just "0" is cleared first, so pressing 5
        /// gives "5" rather than "05". The comma key always appends "," whatever the culture, and
        /// "c" empties the box. Each change raises TextChanged, which recalculates the totals.
        /// </summary>
        private void BtNumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (focusedControl?.Text == "0")
                {
                    focusedControl.Text = "";
                }

                switch (button.Name)
                {
                    case "btnNumber0":
                    case "btnNumber0e":
                        if (focusedControl != null) focusedControl.Text += "0";
                        break;
                    case "btnNumber1":
                    case "btnNumber1e":
                        if (focusedControl != null) focusedControl.Text += "1";
                        break;
                    case "btnNumber2":
                    case "btnNumber2e":
                        if (focusedControl != null) focusedControl.Text += "2";
                        break;
                    case "btnNumber3":
                    case "btnNumber3e":
                        if (focusedControl != null) focusedControl.Text += "3";
                        break;
                    case "btnNumber4":
                    case "btnNumber4e":
                        if (focusedControl != null) focusedControl.Text += "4";
                        break;
                    case "btnNumber5":
                    case "btnNumber5e":
                        if (focusedControl != null) focusedControl.Text += "5";
                        break;
                    case "btnNumber6":
                    case "btnNumber6e":
                        if (focusedControl != null) focusedControl.Text += "6";
                        break;
                    case "btnNumber7":
                    case "btnNumber7e":
                        if (focusedControl != null) focusedControl.Text += "7";
                        break;
                    case "btnNumber8":
                    case "btnNumber8e":
                        if (focusedControl != null) focusedControl.Text += "8";
                        break;
                    case "btnNumber9":
                    case "btnNumber9e":
                        if (focusedControl != null) focusedControl.Text += "9";
                        break;
                    case "btnc":
                    case "btnce":
                        if (focusedControl != null) focusedControl.Text = "";
                        break;
                    case "btnNumberComma":
                    case "btnNumberCommae":
                        if (focusedControl != null) focusedControl.Text += ",";
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtNumber_Click", "DailyReportAllEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Moves the search date back one day and searches with computerId 0, so a single closing
        /// opens and several are listed.
        /// </summary>
        private void BtnPreviews_Click(object sender, RoutedEventArgs e)
        {
            DateTime date = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text);
            date = date.AddDays(-1);
            textBoxDateFrom.Text = date.ToShortDateString();
            SearchFunc(0);
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            DateTime date = TryParse.ReturnDateTimeFromText(textBoxDateFrom.Text);
            date = date.AddDays(1);
            textBoxDateFrom.Text = date.ToShortDateString();
            SearchFunc(0);
        }

        /// <summary>
        /// Saves, then prints the Z receipt for the loaded closing. The reset comes after printing
        /// because ResetAll zeroes globalKasseAfstemninId, which the print uses.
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
        /// Toggles the number pad between Collapsed and Visible, unlike BtKeyBoard_Clicke, which
        /// uses Hidden.
        /// </summary>
        private void BtnShowKeyboard_Click(object sender, RoutedEventArgs e)
        {
            gridNumberse.Visibility = gridNumberse.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            GridlistboxList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the selected list entry as soon as it is selected, using fields 3 and 4 as in the
        /// double-click handler. Empty selections, such as the one after the list is cleared, are
        /// ignored.
        /// </summary>
        private void listboxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selected = listboxList.SelectedItem?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(selected))
                {
                    return;
                }
                char separator = '|';
                string[] parts = selected.Split(separator);
                ShowKasseAfstemningDetalis(TryParse.ReturnIntFromText(parts[3]), TryParse.ReturnIntFromText(parts[4]));
                GridlistboxList.Visibility = Visibility.Collapsed;
                listboxList.ItemsSource = null;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("listboxList_SelectionChanged", "DailyReportAllEditView", ex.Message);
            }
        }

        private async void ButtonOpenCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the fixed byte sequence, converted to an ASCII string, straight to the
                // receipt printer named in the company settings, which opens the attached cash
                // drawer.
                await RawPrinterHelper.OpenCashDrawer(GlobalInfo.CompanyInfo.PrinterNameSmall, Encoding.ASCII.GetString(new byte[] { 27, 112, 48, 55, 121 }));
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Marking the event handled stops WPF from moving the window when touch scrolling reaches
        /// the end of the content.
        /// </summary>
        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
