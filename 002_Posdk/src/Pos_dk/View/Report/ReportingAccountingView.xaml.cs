/*
 * Shows a bookkeeping report for a date range in a WPF grid and prints, exports or emails it. A
 * search loads account lines, groups consecutive lines with the same Id into one BugforingModel
 * row, adds one grid column per tax key and payment account found, then writes a total under each
 * header; ResetColumns undoes those columns before the next search. Printing uses paging fields
 * that the caller sets before printDocument.Print and that the PrintPage handler advances page by
 * page. CSV export reads the grid's rendered cells, and the email handler builds the files chosen
 * in the accountant options and sends them.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.Email;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Pos_dk.View.Report
{
    /// <summary>
    /// Interaction logic for ReportingAccountingView.xaml
    /// </summary>
    public partial class ReportingAccountingView : UserControl, INotifyPropertyChanged
    {
        #region Declaration
        /// <summary>
        /// Used by btPrint_Click; the constructor hooks printDocument1_PrintPage to it, and each
        /// Print call raises that handler once per page until HasMorePages is false.
        /// </summary>
        PrintDocument printDocument = new PrintDocument();
        private static AddData addData;
        private static GetData _getData;
        private readonly EmailService _emailService;
        /// <summary>
        /// Builds the accounting PDF and CSV files that btnSendEmail_Click attaches.
        /// </summary>
        private GlobalFunctions gf = new GlobalFunctions();

        /// <summary>
        /// Localized texts for the "Bogforing" group, read by key such as "m2" in btPrint_Click. It
        /// stays empty until LoadDataAsync's lookup completes.
        /// </summary>
        Dictionary<string, string> messageName;
        /// <summary>
        /// Backing list for the grid, one item per group of account lines sharing an Id.
        /// </summary>
        ObservableCollection<BugforingModel> accountingList;

        /// <summary>
        /// Every column inserted by the Generate methods, so ResetColumns can remove exactly those
        /// and leave the grid's other columns in place.
        /// </summary>
        List<DataGridColumn> _dynamicColumns = new List<DataGridColumn>();
        /// <summary>
        /// Keys that already have a column in the current search, so a key seen in many rows still
        /// gets one column. ResetColumns clears both lists.
        /// </summary>
        List<string> uniquePaymentKeys = new List<string>();
        List<string> uniqueTaxKeys = new List<string>();

        /// <summary>
        /// Report range; the constructor sets it to the first day of the current month through
        /// today.
        /// </summary>
        DateTime fromDate;
        DateTime toDate;

        /// <summary>
        /// Index of the next line on the current printed page. It is also the multiplier for each
        /// line's vertical position, so it must be 0 when a page starts; the page methods reset it
        /// at the end of every page.
        /// </summary>
        int linesPerPage;
        /// <summary>
        /// Pages still to print, set by the caller as rows / maxResultLinesPerPager + 1 and
        /// decremented after each page.
        /// </summary>
        int pageAntal;
        /// <summary>
        /// Number of the page being drawn; reset to 0 together with totalPages after the last page.
        /// </summary>
        int pageNumber;
        /// <summary>
        /// Page count shown in each page label as page(total).
        /// </summary>
        int totalPages;
        int maxHeadersLinesPerPager;
        int maxResultLinesPerPager;
        int maxLinesPerPager;
        /// <summary>
        /// Rows already printed. Skip(printedLines) makes each page continue where the previous one
        /// stopped.
        /// </summary>
        int printedLines;
        #endregion

        public ReportingAccountingView()
        {
            InitializeComponent();
            addData = new AddData();
            _getData = new GetData();
            _emailService = new EmailService();
            accountingList = new ObservableCollection<BugforingModel>();
            // The control is its own DataContext, so the view's bindings reach FromDate, ToDate
            // and AccountingList.
            this.DataContext = this;

            printDocument.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);

            fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ToDate = DateTime.Today;

            messageName = new Dictionary<string, string>();
            // Returns at once; messageName is replaced later, once the language lookup finishes on
            // the UI thread.
            LoadDataAsync();

            uniquePaymentKeys = new List<string>();
            uniqueTaxKeys = new List<string>();

            // A page stops when linesPerPage reaches the sum, 51. pageAntal is computed from the
            // 45-row part.
            maxHeadersLinesPerPager = 6;
            maxResultLinesPerPager = 45;
            maxLinesPerPager = maxHeadersLinesPerPager + maxResultLinesPerPager;
        }

        /// <summary>
        /// The setter raises a notification only when a different collection is assigned. In-place
        /// changes such as Clear and AddRange do not go through it.
        /// </summary>
        public ObservableCollection<BugforingModel> AccountingList
        {
            get
            {
                return accountingList;
            }
            set
            {
                if (accountingList != value)
                {
                    accountingList = value;
                    RaisePropertyChanged("AccountingList");
                }
            }
        }
        public DateTime FromDate
        {
            get
            {
                return fromDate;
            }
            set
            {
                fromDate = value;
                RaisePropertyChanged("FromDate");
            }
        }
        public DateTime ToDate
        {
            get
            {
                return toDate;
            }
            set
            {
                toDate = value;
                RaisePropertyChanged("ToDate");
            }
        }

        /// <summary>
        /// The order matters. ResetColumns must run before new rows arrive, so that old dynamic
        /// columns and header totals are gone. Columns are generated from the loaded rows. Totals
        /// run last because they find each column's name in its header. Tax columns are generated
        /// before payment columns, so the payment columns land after them.
        /// </summary>
        private async void btSearch_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            AccountingList.Clear();
            ResetColumns();

            // The checkbox chooses the reconciliation query over the as-is one.
            AccountingList.AddRange(await GetSalesDataForUi(fromDate, ToDate, checkBoxSaleReconciliation.IsChecked.Value));

            GenerateDynamicTaxColumns();
            GenerateDynamicPaymentColumns();
            DrowSumForStaticColumns();
            DrowSumForDynamicColumns();

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        /// <summary>
        /// Runs from the fourth column on. It takes each column's name from its header: the first
        /// TextBlock of a StackPanel, or a plain string. It uses a bound column's binding path as a
        /// property name, or else the header name. It then sums every row's public property of that
        /// name when the value parses as a double, and rebuilds the header as the name plus the
        /// total in N2. Columns where no row yields a number keep their header.
        /// </summary>
        private void DrowSumForDynamicColumns()
        {
            for (int i = 3; i < dataGrid.Columns.Count; i++)
            {
                DataGridColumn column = dataGrid.Columns[i];

                // ðŸŸ¢ 1. HÃ¤mta kolumnnamn istÃ¤llet fÃ¶r Header
                string columnName = null;

                // A) Om Header Ã¤r StackPanel med TextBlock (som du anvÃ¤nder nÃ¥gon annanstans)
                if (column.Header is StackPanel stack && stack.Children.Count > 0
                    && stack.Children[0] is TextBlock tb)
                {
                    columnName = tb.Text;
                }
                // B) Om Header Ã¤r vanlig strÃ¤ng
                else if (column.Header is string headerStr)
                {
                    columnName = headerStr;
                }

                // ðŸŸ¢ 2. Byt till verklig bindnings-path om den finns
                string secondaryHeaderText = null;

                if (column is DataGridBoundColumn bc && bc.Binding is Binding bind)
                {
                    if (!string.IsNullOrWhiteSpace(bind.Path?.Path))
                    {
                        secondaryHeaderText = bind.Path.Path;
                        // t.ex: "PaymentKeyValueDictionary[Cash]"
                    }
                }

                // om inget Path fanns (TaxKeyValueList)
                if (string.IsNullOrWhiteSpace(secondaryHeaderText))
                {
                    secondaryHeaderText = columnName;
                    // t.ex: ADISTBV
                }

                // ðŸŸ¢ 3. Summa
                double sum = 0;
                bool hasNumbers = false;

                foreach (var item in dataGrid.Items)
                {
                    // The grid's placeholder row for new items is not a data item, so it is
                    // skipped.
                    if (item == CollectionView.NewItemPlaceholder) continue;

                    // Rows whose type has no public property of exactly this name add nothing.
                    var prop = item.GetType().GetProperty(secondaryHeaderText);
                    if (prop == null) continue;

                    var value = prop.GetValue(item);
                    if (double.TryParse(value?.ToString(), out var number))
                    {
                        hasNumbers = true;
                        sum += number;
                    }
                }

                // ðŸŸ¢ 4. SÃ¤tt Header om numerisk kolumn
                if (hasNumbers)
                {
                    var panel = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    };

                    panel.Children.Add(new TextBlock
                    {
                        Text = columnName,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });

                    panel.Children.Add(new TextBlock
                    {
                        Text = sum.ToString("N2"),
                        Foreground = System.Windows.Media.Brushes.Gray,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });

                    column.Header = panel;
                }
            }
        }
        /// <summary>
        /// Reads the public property named propertyName from dataItem by reflection. It returns
        /// null for an empty name or when the type has no such property.
        /// </summary>
        private object GetCellValue(object dataItem, string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;

            return dataItem.GetType().GetProperty(propertyName)?.GetValue(dataItem);
        }
        /// <summary>
        /// Turns account lines into grid rows. Lines are taken in the order the query returns them,
        /// and a new row starts whenever a line's Id differs from the previous one, so lines of one
        /// Id must be adjacent. On any exception it logs the error, shows the message and returns
        /// an empty list, so the search then shows no rows.
        /// </summary>
        private async Task<List<BugforingModel>> GetSalesDataForUi(DateTime start, DateTime end, bool withSalesReconciliation)
        {
            try
            {
                List<BugforingModel> AccountingList = new List<BugforingModel>();
                BugforingModel bugforingClass = new BugforingModel();
                List<AccountCSVModel> accountList;

                if (withSalesReconciliation)
                    accountList = await _getData.AccountSalesWithReconciliationForUIAsync(start, end);
                else
                    accountList = await _getData.AccountSalesAsIsForUIAsync(start, end);

                // The row being built is appended only when the Id changes or after the last line
                // is handled.
                int id = 1;
                int accountListCount = accountList.Count;

                foreach (var line in accountList)
                {
                    // Counts down the lines still to handle; when it reaches 0 on the last line,
                    // the row in progress is flushed below. An empty result never enters the loop
                    // and yields no rows.
                    accountListCount--;

                    if (id != line.Id)
                    {
                        id = line.Id;
                        AccountingList.Add(bugforingClass);
                        bugforingClass = new BugforingModel();
                    }
                    // Only the first 10 characters of the text date are parsed, which drops any
                    // time part. Every line of a group overwrites Date and Description, so the row
                    // keeps the last line's values.
                    bugforingClass.Date = line.Date.Substring(0, 10).ReturnDateTimeFromText();
                    bugforingClass.Description = line.Description;

                    // A tax line adds two pairs and feeds both row totals. The first pair is the
                    // tax title with the line amount sign-flipped; the second is the tax name with
                    // the tax value. Example: Amount -200 and TaxValue 40 give (title, "200") and
                    // (name, "40"), and add 200 to Amount and 40 to TaxValue.
                    if (line.TaxId > 0)
                    {
                        decimal negatedValue = line.Amount * decimal.MinusOne;

                        bugforingClass.TaxKeyValueList.Add(new KeyValuePair<string, string>(line.TaxValueTitle, negatedValue.ToString()));
                        bugforingClass.TaxKeyValueList.Add(new KeyValuePair<string, string>(line.TaxName, line.TaxValue.ToString()));

                        bugforingClass.TaxValue += line.TaxValue;
                        bugforingClass.Amount += negatedValue;
                    }
                    else if (bugforingClass.Description == "DIF")
                    {
                        // Description was just set from this line, so a line described as DIF sets
                        // the row's difference to its sign-flipped amount. It replaces any earlier
                        // DIF in the same group.
                        bugforingClass.Dif = decimal.MinusOne * line.Amount;
                    }
                    else
                    {

                        // Any other line is a payment on its account. A repeated account is
                        // merged: the stored text is parsed, the pair is removed, and a new pair
                        // with the sum is added at the end of the list. Example: Cash 50 then Cash
                        // 30 leaves a single pair (Cash, "80").
                        if (bugforingClass.PaymentKeyValueList.Any(kv => kv.Key == line.Account))
                        {
                            decimal i = bugforingClass.PaymentKeyValueList.FirstOrDefault(kv => kv.Key == line.Account).Value.Return2DecimalFromText();
                            bugforingClass.PaymentKeyValueList.RemoveAll(kv => kv.Key == line.Account);
                            bugforingClass.PaymentKeyValueList.Add(new KeyValuePair<string, string>(line.Account, (line.Amount + i).ToString()));
                        }
                        else
                        {
                            bugforingClass.PaymentKeyValueList.Add(new KeyValuePair<string, string>(line.Account, line.Amount.ToString()));
                        }

                    }
                    // The last line has no following Id change to trigger the append, so the
                    // finished row is added here.
                    if (accountListCount == 0)
                    {
                        id = line.Id;
                        AccountingList.Add(bugforingClass);
                        bugforingClass = new BugforingModel();
                    }
                }
                return AccountingList;
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetSalesDataForUi", "ReportingAccountingView", e.Message);
                new MessageBoxCustom(e.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return new List<BugforingModel>();
            }
        }

        #region Default Sub
        /// <summary>
        /// Starts a thread that only hands the work back to the UI dispatcher. There
        /// GetUserLanguage runs, and messageName is replaced when it completes.
        /// </summary>
        public void LoadDataAsync()
        {
            Thread thr1 = new Thread(() => { this.Dispatcher.Invoke(async () => { messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "Bogforing", ""); }); });
            thr1.Start();
        }
        /// <summary>
        /// Ctrl+L, with either Ctrl key, opens the language editor for this view's "Bogforing"
        /// texts.
        /// </summary>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var l = new LanguageView("Bogforing", "ReportingAccountingView");
                    l.Show();
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills AccountingList directly from the dbo.AccountingHeader stored procedure, passing
        /// FromDate and ToDate with a 120-second timeout. Rows whose Cash and NonCash are both zero
        /// are skipped.
        /// </summary>
        private async void SearchOld()
        {
            try
            {
                string sqlConnection = GlobalInfo.ConnectionString;
                AccountingList.Clear();
                using (SqlConnection conn = new SqlConnection(sqlConnection))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand { Connection = conn, CommandType = System.Data.CommandType.StoredProcedure, CommandText = "dbo.AccountingHeader" })
                    {
                        cmd.Parameters.Add(new SqlParameter("@DatoFra", FromDate));
                        cmd.Parameters.Add(new SqlParameter("@DatoTil", ToDate));
                        cmd.CommandTimeout = 120;
                        SqlDataReader dr = null;

                        dr = await cmd.ExecuteReaderAsync();
                        BugforingModel bugforingClass;
                        string date = string.Empty;
                        while (dr.Read())
                        {
                            if (dr["Cash"].ToString().ReturnDecimalFromText() != decimal.Zero || dr["NonCash"].ToString().ReturnDecimalFromText() != decimal.Zero)
                            {
                                bugforingClass = new BugforingModel();
                                bugforingClass.Id = dr["Id"].ToString().ReturnIntFromText();
                                bugforingClass.Date = dr["date"].ToString().Substring(0, 10).ReturnDateTimeFromText();
                                bugforingClass.TaxName = dr["TaxName"].ToString();
                                bugforingClass.Description = dr["Description"].ToString();
                                bugforingClass.TaxValue = dr["TaxValue"].ToString().Return2DecimalFromText();

                                // Amounts are filled only for rows with Id above 0, or for the
                                // first kept row of a new date, compared with the previous kept
                                // row. Example: with two kept Id 0 rows on the same date, only the
                                // first gets Cash, NonCash and Amount.
                                if (bugforingClass.Id > 0 || date != dr["date"].ToString().Substring(0, 10))
                                {
                                    bugforingClass.Cash = dr["Cash"].ToString().Return2DecimalFromText();
                                    bugforingClass.NonCash = dr["NonCash"].ToString().Return2DecimalFromText();
                                    bugforingClass.Amount = bugforingClass.Cash + bugforingClass.NonCash;
                                }

                                date = dr["date"].ToString().Substring(0, 10);
                                AccountingList.Add(bugforingClass);
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Adds one template column for each distinct payment account across all rows, in
        /// first-seen order. Columns are inserted before the last two grid columns, and tax columns
        /// are already in place, so payment columns follow them. Example: with 6 columns plus 2 tax
        /// columns at indexes 4 and 5, Count is 8, so the first payment column goes to index 6.
        /// </summary>
        private void GenerateDynamicPaymentColumns()
        {
            if (AccountingList.Count == 0 || AccountingList[0].PaymentKeyValueList == null)
                return;

            int columnIndex = dataGrid.Columns.Count - 2;

            foreach (var p in AccountingList)
            {
                foreach (var kv in p.PaymentKeyValueList)
                {
                    // Endast lÃ¤gg till om nyckeln inte redan finns
                    if (!uniquePaymentKeys.Contains(kv.Key))
                    {
                        uniquePaymentKeys.Add(kv.Key);

                        // Indexer binding path, so each cell's text comes from that row's
                        // dictionary entry for this key.
                        var binding = new Binding($"PaymentKeyValueDictionary[{kv.Key}]");

                        var cellTemplate = new DataTemplate
                        {
                            VisualTree = new FrameworkElementFactory(typeof(TextBlock))
                        };
                        cellTemplate.VisualTree.SetBinding(
                            TextBlock.TextProperty,
                            binding
                        );

                        DataGridTemplateColumn dynamicColumn = new DataGridTemplateColumn
                        {
                            CellTemplate = cellTemplate,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                            Header = CreateHeaderWithTotal(kv.Key, decimal.Zero)
                        };

                        dataGrid.Columns.Insert(columnIndex++, dynamicColumn);

                        _dynamicColumns.Add(dynamicColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the grid to its state before a search. Headers that were turned into
        /// name-plus-total panels go back to the plain name. Every tracked dynamic column is
        /// removed. The key lists are cleared, so the next search adds columns for the same keys
        /// again.
        /// </summary>
        private void ResetColumns()
        {
            foreach (var column in dataGrid.Columns)
            {
                // Only panels with more than one child are total headers; their first TextBlock
                // holds the name.
                if (column.Header is StackPanel panel && panel.Children.Count > 1)
                {
                    if (panel.Children[0] is TextBlock textBlock)
                    {
                        column.Header = textBlock.Text;
                    }
                }
            }

            foreach (var col in _dynamicColumns)
            {
                dataGrid.Columns.Remove(col);
            }

            _dynamicColumns.Clear();

            uniqueTaxKeys.Clear();
            uniquePaymentKeys.Clear();
        }

        /// <summary>
        /// Inserts plain text columns bound to PaymentKeyValueDictionary[key], with the key as
        /// header, before the last two columns. It does not record them in _dynamicColumns.
        /// </summary>
        private void GenerateDynamicPaymentColumnsOld()
        {
            if (AccountingList.Count == 0 || AccountingList[0].PaymentKeyValueList == null)
                return;

            Dictionary<string, decimal> uniqueKeyWithTotal = new Dictionary<string, decimal>();
            int columnIndex = dataGrid.Columns.Count - 2;

            foreach (var p in AccountingList)
            {
                foreach (var kv in p.PaymentKeyValueList)
                {
                    // Endast lÃ¤gg till om nyckeln inte redan finns
                    if (!uniquePaymentKeys.Contains(kv.Key))
                    {
                        uniquePaymentKeys.Add(kv.Key);

                        var dynamicColumn = new DataGridTextColumn
                        {
                            Header = kv.Key,
                            Binding = new Binding($"PaymentKeyValueDictionary[{kv.Key}]"),
                            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                        };

                        dataGrid.Columns.Insert(columnIndex, dynamicColumn);
                        columnIndex++; // flytta index fÃ¶r nÃ¤sta kolumn
                    }

                    if (!uniqueKeyWithTotal.ContainsKey(kv.Key))
                    {
                        uniqueKeyWithTotal[kv.Key] = decimal.Zero;
                    }

                    uniqueKeyWithTotal[kv.Key] += kv.Value.Return2DecimalFromText();
                }
            }
        }



        /// <summary>
        /// Builds the two-line header used across this view: the name in bold, with the total in
        /// grey below it in N2 format (1234.5 shows as 1,234.50 in an English culture).
        /// ResetColumns and both sum methods rely on the name being the first child.
        /// </summary>
        private object CreateHeaderWithTotal(string headerText, decimal sum)
        {
            return new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        Text = headerText,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = sum.ToString("N2"),
                        Foreground = System.Windows.Media.Brushes.Gray,
                        HorizontalAlignment = HorizontalAlignment.Center
                    }
                }
            };
        }
        /// <summary>
        /// Follows the same scheme as GenerateDynamicPaymentColumns for tax keys, binding each
        /// column to TaxKeyValueDictionary[key]. A tax line puts both a title key and a name key in
        /// its row, so each distinct tax title and each distinct tax name gets its own column.
        /// </summary>
        private void GenerateDynamicTaxColumns()
        {
            if (AccountingList.Count == 0 || AccountingList[0].TaxKeyValueList == null)
                return;

            int columnIndex = dataGrid.Columns.Count - 2;

            foreach (var a in AccountingList)
            {
                foreach (var kv in a.TaxKeyValueList)
                {
                    if (!uniqueTaxKeys.Contains(kv.Key))
                    {
                        uniqueTaxKeys.Add(kv.Key);

                        var binding = new Binding($"TaxKeyValueDictionary[{kv.Key}]");

                        var cellTemplate = new DataTemplate
                        {
                            VisualTree = new FrameworkElementFactory(typeof(TextBlock))
                        };
                        cellTemplate.VisualTree.SetBinding(
                            TextBlock.TextProperty,
                            binding
                        );

                        DataGridTemplateColumn dynamicColumn = new DataGridTemplateColumn
                        {
                            CellTemplate = cellTemplate,
                            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                            Header = CreateHeaderWithTotal(kv.Key, decimal.Zero)
                        };

                        dataGrid.Columns.Insert(columnIndex++, dynamicColumn);

                        _dynamicColumns.Add(dynamicColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Totals columns by dictionary key rather than by property. For each column from the
        /// fourth on, the header name is looked up in each row's TaxKeyValueDictionary, then in
        /// PaymentKeyValueDictionary, and the values that parse are summed. Generated columns have
        /// their key as header, so this matches them. A key present in both dictionaries is read
        /// from the tax one.
        /// </summary>
        private void DrowSumForStaticColumns()
        {
            for (int i = 3; i < dataGrid.Columns.Count; i++)
            {
                DataGridColumn column = dataGrid.Columns[i];

                // === HÃ¤mta namn pÃ¥ kolumnen ===
                string columnName = null;

                // A) Header ligger i StackPanel
                if (column.Header is StackPanel stack &&
                    stack.Children.Count > 0 &&
                    stack.Children[0] is TextBlock tb)
                {
                    columnName = tb.Text;
                }
                // B) Header Ã¤r bara string
                else if (column.Header is string headerStr)
                {
                    columnName = headerStr;
                }

                // Skydda mot tomma namn
                if (string.IsNullOrWhiteSpace(columnName))
                    continue;

                // === BerÃ¤kna summa ===
                double sum = 0;
                bool hasAnyNumber = false;

                foreach (var item in AccountingList)
                {
                    object value = null;

                    // Finns i existerande TaxDictionary?
                    if (item.TaxKeyValueDictionary != null &&
                        item.TaxKeyValueDictionary.TryGetValue(columnName, out var taxStr))
                    {
                        value = taxStr;
                    }
                    else if (item.PaymentKeyValueDictionary != null &&
                        item.PaymentKeyValueDictionary.TryGetValue(columnName, out var paymentStr))
                    {
                        value = paymentStr;
                    }

                    // Values are stored as text. Entries that do not parse as a double are
                    // ignored, so they neither count in the total nor stop it.
                    if (value != null &&
                        double.TryParse(value.ToString(), out double number))
                    {
                        sum += number;
                        hasAnyNumber = true;
                    }
                }

                // === SÃ¤tt rubrik med summa (bara om kolumnen Ã¤r numerisk) ===
                if (hasAnyNumber)
                {
                    var headerPanel = new StackPanel
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };

                    headerPanel.Children.Add(new TextBlock
                    {
                        Text = columnName,
                        FontWeight = FontWeights.Bold,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });

                    headerPanel.Children.Add(new TextBlock
                    {
                        Text = sum.ToString("N2"),
                        Foreground = System.Windows.Media.Brushes.Gray,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });

                    column.Header = headerPanel;
                }
            }
        }

        /// <summary>
        /// Makes the A4 printer the default when needed, sets the paging state and prints.
        /// pageAntal is rows / 45 + 1 with integer division: 100 rows give 3 pages and 45 rows give
        /// 2. Print runs the PrintPage handler for every page before the event is logged. With no
        /// rows, the localized "m2" text is shown instead.
        /// </summary>
        private async void btPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AccountingList.Count() > 0)
                {
                    PrinterSettings settings = new PrinterSettings();
                    // A new PrinterSettings reports the current default printer, which is compared
                    // with the configured A4 printer name.
                    if (settings.PrinterName != GlobalInfo.CompanyInfo.PrinterNameA4)
                    {
                        SetDefaultPrinter(GlobalInfo.CompanyInfo.PrinterNameA4);
                    }
                    pageAntal = (AccountingList.Count() / maxResultLinesPerPager) + 1;
                    totalPages = pageAntal;
                    printedLines = 0;
                    printDocument.Print();
                    await AddEvent("Print bogforing A4");
                }
                else
                {
                    new MessageBoxCustom(messageName["m2"] ?? "", MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btPrint_Click", "ReportingAccountingView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Win32 SetDefaultPrinter from winspool.drv, which changes the current user's default
        /// printer.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        /// <summary>
        /// Draws one page: the company and date range, a line of totals, a column header row, then
        /// rows from printedLines onward. Each y position is startY + 20 × linesPerPage, so the
        /// header uses line indexes 0 to 5 and rows start at 6. The row loop stops when
        /// linesPerPage reaches 51, which gives 45 rows per page. Errors are logged and shown.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                String fontName = "Times New Roman";
                float fontSize = 10;
                int startX = 20;
                int startY = 50;
                int offset = 20;
                int column3 = 70;
                int column4 = 150;
                int column5 = 240;
                int column6 = 535;
                int column7 = 750;

                int marginRight = 740;
                int marginBottom = 1120;

                StringFormat StrFormat = new StringFormat();
                StrFormat.Alignment = StringAlignment.Far;

                Font printFont = new Font(fontName, fontSize);
                Pen printPen = new Pen(Brushes.Black, 1);

                var dateFrom = FromDate.ToShortDateString() + "   " + ToDate.ToShortDateString();

                e.Graphics.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + " " + GlobalInfo.CompanyInfo.CVR + ", " + GlobalInfo.CompanyInfo.Navn, printFont, Brushes.Black, startX, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["DateFrom"] + " " + dateFrom, printFont, Brushes.Black, column6, startY + offset * linesPerPage);
                linesPerPage++;

                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Turnover"], printFont, Brushes.Black, startX, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["SalesTax"], printFont, Brushes.Black, 190, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Purchase"], printFont, Brushes.Black, 330, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["PurchaseVat"], printFont, Brushes.Black, 450, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["TotalVat"], printFont, Brushes.Black, 645, startY + offset * linesPerPage);
                linesPerPage++;

                // Totals split rows by Id: rows above 0 give turnover and sales tax, rows equal to
                // 0 give purchase and purchase VAT. totalVat is the second VAT sum minus the
                // first, so 30 − 125 gives -95.00. Rows with a negative Id fall into neither
                // group.
                var turnover = string.Format("{0:0.00}", AccountingList.Where(x => x.Id > 0).Sum(x => x.Amount));
                var salesTax = string.Format("{0:0.00}", AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue));
                var purchase = string.Format("{0:0.00}", AccountingList.Where(x => x.Id == 0).Sum(x => x.Amount));
                var purchaseVat = string.Format("{0:0.00}", AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue));
                var totalVat = string.Format("{0:0.00}", ((AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue)) - AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue)));


                e.Graphics.DrawString(purchase, printFont, Brushes.Black, startX, startY + offset * linesPerPage);
                e.Graphics.DrawString(purchaseVat, printFont, Brushes.Black, 190, startY + offset * linesPerPage);
                e.Graphics.DrawString(turnover, printFont, Brushes.Black, 330, startY + offset * linesPerPage);
                e.Graphics.DrawString(salesTax, printFont, Brushes.Black, 450, startY + offset * linesPerPage);
                e.Graphics.DrawString(totalVat, printFont, Brushes.Black, 645, startY + offset * linesPerPage);
                linesPerPage++;

                // Two blank lines bring the header block to 6 lines, the value of
                // maxHeadersLinesPerPager.
                linesPerPage++;
                linesPerPage++;

                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Id"], printFont, Brushes.Black, startX, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Date"], printFont, Brushes.Black, column3, startY + offset * linesPerPage);
                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Description"], printFont, Brushes.Black, column4, startY + offset * linesPerPage);

                var numberOfMoms = 0;
                // Dynamic headers come from the row with the most tax entries and the row with the
                // most payment entries. They are placed 100 units apart starting at x 240. Rows
                // exist here because btPrint_Click prints only when the list is not empty.
                var maxMomsObject = AccountingList.OrderByDescending(m => m.TaxKeyValueList.Count).FirstOrDefault();
                foreach (var item in maxMomsObject.TaxKeyValueList)
                {
                    e.Graphics.DrawString(item.Key, printFont, Brushes.Black, column5 + numberOfMoms, startY + offset * linesPerPage);
                    numberOfMoms += 100;
                }

                var maxPaymentObject = AccountingList.OrderByDescending(m => m.PaymentKeyValueList.Count).FirstOrDefault();
                foreach (var item in maxPaymentObject.PaymentKeyValueList)
                {
                    e.Graphics.DrawString(item.Key, printFont, Brushes.Black, column5 + numberOfMoms, startY + offset * linesPerPage);
                    numberOfMoms += 100;
                }


                e.Graphics.DrawString(GlobalInfo.CountryLanguage["Amount"], printFont, Brushes.Black, column7, startY + offset * linesPerPage);
                linesPerPage++;

                e.Graphics.DrawLine(printPen, 20, startY + offset * linesPerPage, 800, startY + offset * linesPerPage);
                var countLines = 0;
                var numberOfMomsItemsInList = 0;
                // Each row's tax and payment values are placed by their position in that row's own
                // lists, 100 units apart from x 240, not by matching the header keys. The amount
                // is right-aligned at x 800.
                foreach (var item in AccountingList.Skip(printedLines))
                {
                    countLines++;
                    PointF point = new PointF(column7 + 50, startY + offset * linesPerPage);
                    e.Graphics.DrawString(item.Id.ToString(), printFont, Brushes.Black, startX, startY + offset * linesPerPage);
                    e.Graphics.DrawString(item.Date.ToString(GlobalInfo.DateOnlyFormat), printFont, Brushes.Black, column3, startY + offset * linesPerPage);
                    e.Graphics.DrawString(item.Description, printFont, Brushes.Black, column4, startY + offset * linesPerPage);
                    numberOfMomsItemsInList = 0;


                    foreach (var itemMoms in item.TaxKeyValueList)
                    {
                        e.Graphics.DrawString(itemMoms.Value, printFont, Brushes.Black, column5 + numberOfMomsItemsInList, startY + offset * linesPerPage);
                        numberOfMomsItemsInList += 100;
                    }

                    foreach (var itemExpense in item.PaymentKeyValueList)
                    {
                        e.Graphics.DrawString(itemExpense.Value, printFont, Brushes.Black, column5 + numberOfMomsItemsInList, startY + offset * linesPerPage);
                        numberOfMomsItemsInList += 100;
                    }
                    e.Graphics.DrawString(item.Amount.ToString(), printFont, Brushes.Black, point, StrFormat);
                    linesPerPage++;
                    // Stops the page at 51 lines. countLines then advances printedLines, so the
                    // next page skips these rows.
                    if (linesPerPage == maxLinesPerPager)
                        break;
                }
                printedLines += countLines;


                linesPerPage = 0;

                if (pageAntal > 0)
                {
                    pageNumber++;

                    // A page label such as 2(3) appears on every page after the first. On the
                    // first page it appears only when more pages follow, so a one-page report has
                    // none.
                    if (pageNumber == 1 && pageAntal > 1 || pageNumber > 1)
                        e.Graphics.DrawString(pageNumber.ToString() + "(" + totalPages + ")", printFont, Brushes.Black, marginRight, marginBottom);
                }

                // HasMorePages asks for another call while pages remain. After the last page,
                // pageNumber and totalPages are reset for the next print. The page count comes
                // from pageAntal, not from the rows left.
                pageAntal--;
                e.HasMorePages = pageAntal > 0;
                if (pageAntal == 0)
                {
                    pageNumber = 0;
                    totalPages = 0;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("printDocument1_PrintPage", "ReportingAccountingView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Writes the same report layout to a PDF file with PdfSharp, adding pages while rows
        /// remain and pageAntal is positive. pageAntal, totalPages and printedLines must be set
        /// beforehand, as btPrint_Click does. Positions come from top, which starts at 30 on each
        /// page and moves down 15 per line. Errors only show a message.
        /// </summary>
        private void printPDF(string fileName)
        {
            try
            {
                String fontName = "Times New Roman";
                float fontSize = 10;
                int offset = 15;
                int startX = 20;
                int column2 = 60;
                int column3 = 120;
                int column4 = 195;
                int column5 = 390;
                int column6 = 470;
                int column7 = 530;
                int marginRight = 530;
                int marginBottom = 820;

                PdfSharp.Drawing.XStringFormat StrFormat = new PdfSharp.Drawing.XStringFormat();
                StrFormat.Alignment = PdfSharp.Drawing.XStringAlignment.Far;

                PdfSharp.Drawing.XFont printFont = new PdfSharp.Drawing.XFont(fontName, fontSize);
                PdfSharp.Drawing.XPen printPen = new PdfSharp.Drawing.XPen(PdfSharp.Drawing.XColor.FromArgb(0, 0, 0), 1);

                var dateFrom = FromDate.ToShortDateString() + "   " + ToDate.ToShortDateString();
                PdfSharp.Drawing.XPoint point;
                // Create a new PDF document
                using (PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument())
                {
                    while (AccountingList.Skip(printedLines).Count() > 0 && pageAntal > 0)
                    {
                        int top = 30;
                        PdfSharp.Drawing.XGraphics gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(document.AddPage());

                        top += offset;
                        gfx.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + " " + GlobalInfo.CompanyInfo.CVR + ", " + GlobalInfo.CompanyInfo.Navn, printFont, PdfSharp.Drawing.XBrushes.Black, startX, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["DateFrom"] + " " + dateFrom, printFont, PdfSharp.Drawing.XBrushes.Black, 380, top);
                        linesPerPage++;
                        top += offset;

                        gfx.DrawString(GlobalInfo.CountryLanguage["Turnover"].ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, 20, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["SalesTax"].ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, 140, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Purchase"].ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, 260, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["PurchaseVat"].ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, 380, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["TotalVat"].ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, 500, top);
                        linesPerPage++;
                        top += offset;

                        var turnover = string.Format("{0:0.00}", AccountingList.Where(x => x.Id > 0).Sum(x => x.Amount));
                        var salesTax = string.Format("{0:0.00}", AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue));
                        var purchase = string.Format("{0:0.00}", AccountingList.Where(x => x.Id == 0).Sum(x => x.Amount));
                        var purchaseVat = string.Format("{0:0.00}", AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue));
                        var totalVat = string.Format("{0:0.00}", ((AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue)) - AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue)));

                        gfx.DrawString(purchase, printFont, PdfSharp.Drawing.XBrushes.Black, 20, top);
                        gfx.DrawString(purchaseVat, printFont, PdfSharp.Drawing.XBrushes.Black, 140, top);
                        gfx.DrawString(turnover, printFont, PdfSharp.Drawing.XBrushes.Black, 260, top);
                        gfx.DrawString(salesTax, printFont, PdfSharp.Drawing.XBrushes.Black, 380, top);
                        gfx.DrawString(totalVat, printFont, PdfSharp.Drawing.XBrushes.Black, 500, top);
                        linesPerPage++;

                        linesPerPage++;
                        top += offset;
                        top += offset;
                        gfx.DrawString(GlobalInfo.CountryLanguage["Id"], printFont, PdfSharp.Drawing.XBrushes.Black, startX, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Date"], printFont, PdfSharp.Drawing.XBrushes.Black, column2, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Description"], printFont, PdfSharp.Drawing.XBrushes.Black, column3, top);

                        var numberOfMoms = 0;
                        var maxMomsObject = AccountingList.OrderByDescending(m => m.TaxKeyValueList.Count).FirstOrDefault();
                        foreach (var item in maxMomsObject.TaxKeyValueList)
                        {
                            gfx.DrawString(item.Key, printFont, PdfSharp.Drawing.XBrushes.Black, column4 + numberOfMoms, top);
                            numberOfMoms += 100;
                        }

                        var maxPaymentObject = AccountingList.OrderByDescending(m => m.PaymentKeyValueList.Count).FirstOrDefault();
                        foreach (var item in maxPaymentObject.PaymentKeyValueList)
                        {
                            gfx.DrawString(item.Key, printFont, PdfSharp.Drawing.XBrushes.Black, column4 + numberOfMoms, top);
                            numberOfMoms += 100;
                        }

                        gfx.DrawString(GlobalInfo.CountryLanguage["Amount"], printFont, PdfSharp.Drawing.XBrushes.Black, column7, top);
                        linesPerPage++;

                        top += 3;
                        gfx.DrawLine(printPen, 20, top, 600, top);
                        top += offset;
                        var countLines = 0;
                        var numberOfMomsItemsInList = 0;
                        foreach (var item in AccountingList.Skip(printedLines))
                        {
                            countLines++;
                            // Only pointVatAmount is used: the amount is drawn right-aligned at x
                            // 570, 7 units above the row's text.
                            point = new PdfSharp.Drawing.XPoint(column4 + 30, top - 7);
                            var pointAmount = new PdfSharp.Drawing.XPoint(column5 + 30, top - 7);
                            var pointExpensAmount = new PdfSharp.Drawing.XPoint(column6 + 20, top - 7);
                            var pointVatAmount = new PdfSharp.Drawing.XPoint(column7 + 40, top - 7);
                            gfx.DrawString(item.Id.ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, startX, top);
                            gfx.DrawString(item.Date.ToString(GlobalInfo.DateOnlyFormat), printFont, PdfSharp.Drawing.XBrushes.Black, column2, top);
                            gfx.DrawString(item.Description, printFont, PdfSharp.Drawing.XBrushes.Black, column3, top);
                            numberOfMomsItemsInList = 0;
                            foreach (var moms in item.TaxKeyValueList)
                            {
                                gfx.DrawString(moms.Value, printFont, PdfSharp.Drawing.XBrushes.Black, column4 + numberOfMomsItemsInList, top);
                                numberOfMomsItemsInList += 100;
                            }
                            foreach (var itemExpense in item.PaymentKeyValueList)
                            {
                                gfx.DrawString(itemExpense.Value, printFont, PdfSharp.Drawing.XBrushes.Black, column4 + numberOfMomsItemsInList, top);
                                numberOfMomsItemsInList += 100;
                            }

                            gfx.DrawString(item.Amount.ToString(), printFont, PdfSharp.Drawing.XBrushes.Black, pointVatAmount, StrFormat);

                            linesPerPage++;
                            top += offset;
                            if (linesPerPage == maxLinesPerPager)
                                break;
                        }
                        printedLines += countLines;

                        linesPerPage = 0;

                        if (pageAntal > 0)
                        {
                            pageNumber++;

                            if (pageNumber == 1 && pageAntal > 1 || pageNumber > 1)
                                gfx.DrawString(pageNumber.ToString() + "(" + totalPages + ")", printFont, PdfSharp.Drawing.XBrushes.Black, marginRight, marginBottom);
                        }

                        pageAntal--;
                        if (pageAntal == 0)
                        {
                            pageNumber = 0;
                            totalPages = 0;
                        }
                    }

                    // Save the document to the specified file path
                    document.Save(fileName);
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Writes a semicolon-separated file of the reconciliation account lines for the current
        /// range. The header lists AccountCSVModel's property names except TaxValueTitle, and each
        /// record follows with those properties in the same order. The header write creates or
        /// overwrites the file, and each data line reopens it to append.
        /// </summary>
        private async Task CreateSCV(string filePath)
        {
            AccountCSVModel accountCSVModel = new AccountCSVModel();
            Type type = accountCSVModel.GetType();

            // Get the PropertyInfo objects for the desired properties
            PropertyInfo[] properties = type.GetProperties().Where(p => p.Name != "TaxValueTitle").ToArray();


            // Write the header line
            WriteToCsv(filePath, false, properties.Select(p => p.Name).ToArray());

            var saleAccounts = await _getData.AccountSalesWithReconciliationForCSVAsync(fromDate, ToDate);

            // Write the data lines
            foreach (var line in saleAccounts)
            {
                // Add a new row to the workbook for each object in the list
                WriteToCsv(filePath, true, properties.Select(p => p.GetValue(line).ToString()).ToArray());
            }

            Console.WriteLine("CSV file created successfully.");
        }

        /// <summary>
        /// Joins the fields with semicolons as they are, without quoting. With append false an
        /// existing file is truncated; with true the line is added at its end.
        /// </summary>
        private void WriteToCsv(string filePath, bool append, params string[] data)
        {
            using (StreamWriter writer = new StreamWriter(filePath, append))
            {
                writer.WriteLine(string.Join(";", data));
            }
        }
        /// <summary>
        /// Same as WriteToCsv with append always true.
        /// </summary>
        private void AppendToCsv(string filePath, params string[] data)
        {
            using (StreamWriter writer = new StreamWriter(filePath, true))
            {
                writer.WriteLine(string.Join(";", data));
            }
        }

        #region Invoke on Help Class property changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings that the named property changed; does nothing when no handler is
        /// attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Email


        /// <summary>
        /// Prefills the recipient with the accountant address from the company info and opens the
        /// dialog. With no rows, nothing happens.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (AccountingList.Count() == 0)
                return;
            reseiverEmail.Text = GlobalInfo.CompanyInfo.AccountantEmail;
            reseiverEmailDialog.IsOpen = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            reseiverEmailDialog.IsOpen = false;
        }


        /// <summary>
        /// Builds the attachments selected in GlobalInfo.AccountantDataOptions and mails them to
        /// the entered address. For a Swedish company with the SI option, the Swedish service sends
        /// its own email first. PDF, plain CSV and CSV-with-balance files are written under
        /// EvmeBexPdfPath and collected in files; if none is selected, the dialog closes with an
        /// error. The mail text comes from the AccountingEmail entry, and the event is logged after
        /// sending.
        /// </summary>
        private async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AccountingList.Count() == 0)
                    return;
                if (!string.IsNullOrEmpty(reseiverEmail.Text))
                {
                    reseiverEmailDialog.IsOpen = true;


                    if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden)
                    {
                        var service = new Services.Accountant.SwedishAccountingReportService();
                        if (GlobalInfo.AccountantDataOptions.Any((x) => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.SiFile))
                        {
                            await service.SendEmail(FromDate, toDate, false, reseiverEmail.Text);
                        }
                    }

                    // Same paging reset as btPrint_Click.
                    pageAntal = (AccountingList.Count() / maxResultLinesPerPager) + 1;
                    totalPages = pageAntal;
                    printedLines = 0;
                    List<string> files = new List<string>();

                    if (GlobalInfo.AccountantDataOptions.Any((x) => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.PDF))
                    {
                        // The name joins the folder path with both dates as ToShortDateString
                        // formats them, so the culture's date format shapes the file name.
                        var filename = GlobalInfo.EvmeBexPdfPath + FromDate.ToShortDateString() + " " + ToDate.ToShortDateString() + ".pdf";
                        gf.CreateAccountingPDF(filename, AccountingList.ToList(), FromDate, toDate);
                        files.Add(filename);
                    }

                    if (GlobalInfo.AccountantDataOptions.Any((x) => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.CSV))
                    {
                        var csvFileNameAsIs = GlobalInfo.EvmeBexPdfPath + FromDate.ToShortDateString() + " " + ToDate.ToShortDateString() + ".csv";
                        await gf.CreateAccountantCsv(csvFileNameAsIs, FromDate, toDate, false);
                        files.Add(csvFileNameAsIs);
                    }
                    if (GlobalInfo.AccountantDataOptions.Any((x) => x.IsSelected && x.Id == (int)Enums.SupportedAccountentFiles.CSVWithBalance))
                    {
                        var csvFileNameExtended = GlobalInfo.EvmeBexPdfPath + "Med-kasseafstemning-" + FromDate.ToShortDateString() + " " + ToDate.ToShortDateString() + ".csv";
                        await gf.CreateAccountantCsv(csvFileNameExtended, FromDate, toDate, true);
                        files.Add(csvFileNameExtended);
                    }

                    if (files.Count == 0)
                    {
                        reseiverEmailDialog.IsOpen = false;
                        new MessageBoxCustom("Please select file type in setting like: CSV, PDF or SI file ", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return;
                    }

                    var emailModel = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)Enums.SupportedEmailText.AccountingEmail);

                    await _emailService.Email_send(reseiverEmail.Text, files, emailModel.EmailBody, emailModel.EmailSubject);

                    await AddEvent("Send bogforing Email");

                    reseiverEmailDialog.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnSendEmail_Click", "ReportingAccountingView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        #endregion

        /// <summary>
        /// Stores a log event with the given text and event type 11 through AddData. Printing and
        /// emailing both call it after their work completes.
        /// </summary>
        private async Task AddEvent(string text)
        {
            EventModel eventModel = new EventModel();
            eventModel.EventText = text;
            eventModel.EventTypeID = 11;
            await addData.EventAsync(eventModel);
        }

        /// <summary>
        /// Alternative export. The header cells are each column Header's ToString. Each row writes
        /// all public properties of BugforingModel in reflection order, so row fields follow the
        /// model rather than the grid columns.
        /// </summary>
        private void BtnCreateCsvFile_Click1(object sender, RoutedEventArgs e)
        {
            if (AccountingList?.Count == 0)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "Regnskab.csv",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                Title = "Save CSV File"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;
                StringBuilder csvContent = new StringBuilder();

                // HÃ¤mta rubriken
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    csvContent.Append(dataGrid.Columns[i].Header);
                    if (i < dataGrid.Columns.Count - 1)
                        csvContent.Append(";");
                }
                csvContent.AppendLine();

                // HÃ¤mta rader
                foreach (BugforingModel item in dataGrid.Items)
                {
                    PropertyInfo[] properties = item.GetType().GetProperties();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        var value = properties[i].GetValue(item, null);
                        csvContent.Append(value?.ToString() ?? "");
                        if (i < properties.Length - 1)
                            csvContent.Append(";");
                    }
                    csvContent.AppendLine();
                }

                // Spara CSV-filen
                File.WriteAllText(filePath, csvContent.ToString());
            }
        }

        /// <summary>
        /// Exports what the grid shows: each header's name without its total, then, per row, the
        /// text of each cell's displayed TextBlock, separated by semicolons. Text columns yield a
        /// TextBlock directly; template columns yield a ContentPresenter whose first visual child
        /// is the TextBlock. Cells of any other kind add nothing. Length-- drops the trailing
        /// separator before each line break.
        /// </summary>
        public void BtnCreateCsvFile_Click(object sender, RoutedEventArgs e)
        {
            if (AccountingList?.Count == 0)
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = "Regnskab.csv",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                Title = "Save CSV File"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                string filePath = saveFileDialog.FileName;
                StringBuilder csvContent = new StringBuilder();

                // Rubrik
                foreach (var col in dataGrid.Columns)
                {
                    string headerText = col.Header is StackPanel headerPanel && headerPanel.Children.Count > 0 && headerPanel.Children[0] is TextBlock headerBlock
                        ? headerBlock.Text
                        : col.Header?.ToString();
                    csvContent.Append(headerText + ";");
                }
                csvContent.Length--;
                csvContent.AppendLine();

                // Rader
                foreach (var item in dataGrid.Items)
                {
                    foreach (var col in dataGrid.Columns)
                    {
                        var cellContent = col.GetCellContent(item);

                        if (cellContent is TextBlock binding)
                        {
                            csvContent.Append(binding.Text + ";");
                        }
                        else if (cellContent is ContentPresenter presenter
                            && System.Windows.Media.VisualTreeHelper.GetChildrenCount(presenter) > 0
                            && System.Windows.Media.VisualTreeHelper.GetChild(presenter, 0) is TextBlock templateText)
                        {
                            csvContent.Append(templateText.Text + ";");
                        }
                    }
                    csvContent.Length--;
                    csvContent.AppendLine();
                }

                File.WriteAllText(filePath, csvContent.ToString());
            }
        }
    }
}
