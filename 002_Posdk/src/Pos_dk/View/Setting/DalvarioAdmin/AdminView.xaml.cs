/*
 * Hosts two admin tools. The first lists stored procedures in a combo box and fills InputData with
 * a name='' template of the chosen procedure's parameters. After confirmation it runs the
 * procedure on GlobalInfo.ConnectionString and shows the result table through the bound Data
 * property, with a status line. The second sends a chosen image, PDF, spreadsheet or CSV file to
 * the item import service and opens a review window with the items returned. The control is its
 * own DataContext and raises PropertyChanged, so the bound fields follow InputData,
 * InputDescription and Data.
 */
using Microsoft.Win32;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.AI;
using Pos_dk.Repository;
using Pos_dk.Services.AI;
using Pos_dk.View.Item;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.Setting.DalvarioAdmin
{
    public partial class AdminView : UserControl, INotifyPropertyChanged
    {
        private readonly GetData _getData;
        /// <summary>
        /// Combo box source. It is rebuilt on each load with a placeholder entry of Id 0 placed
        /// first, and that entry never triggers a parameter fetch.
        /// </summary>
        private List<StoredProcedureExecutionModel> _payments =
            new List<StoredProcedureExecutionModel>();
        /// <summary>
        /// The procedure currently picked in the combo box; RunQuery takes the name to execute from
        /// here.
        /// </summary>
        private StoredProcedureExecutionModel _selected;
        private string inputData = "";
        private string inputDescription = "";
        private DataTable data;

        public AdminView()
        {
            InitializeComponent();
            _getData = new GetData();
            // Being its own DataContext lets the XAML bind to InputData, InputDescription and
            // Data.
            this.DataContext = this;
            Loaded += PaymentEditorControl_Loaded;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // ---------------- InputData ----------------
        public string InputData
        {
            get { return inputData; }
            set
            {
                inputData = value;
                OnPropertyChanged(nameof(InputData));
            }
        }

        public string InputDescription
        {
            get { return inputDescription; }
            set
            {
                inputDescription = value;
                OnPropertyChanged(nameof(InputDescription));
            }
        }

        private async void PaymentEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadPayments();
        }

        private async Task LoadPayments()
        {
            _payments.Clear();
            List<StoredProcedureExecutionModel> sp = await _getData.StoredProcedureAdminAsync();
            StoredProcedureExecutionModel def = new StoredProcedureExecutionModel
            {
                Id = 0,
                Name = "Non"
            };
            // The placeholder is added before the fetched procedures, so it is always the first
            // item.
            _payments.Add(def);
            _payments.AddRange(sp);
            cbPayments.ItemsSource = _payments;
        }

        private async void cbPayments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both fields are cleared first, so picking the placeholder leaves them empty.
            InputData = "";
            InputDescription = "";

            _selected = cbPayments.SelectedItem as StoredProcedureExecutionModel;

            if (_selected.Id > 0)
            {
                List<string> sp2 = await _getData.StoredProcedureParametersAsync(_selected.Name);
                // Builds the editable template. Example: parameter names @From and @To give
                // "@From='', @To=''", which ParseProcedureArguments turns into two empty-string
                // parameters unless the user edits them.
                string result = string.Join(", ", sp2.Select(p => p + "=''"));
                InputData = result;

                InputDescription = _selected.Description;
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // With no selection there is nothing to run, so the status line reports it in red.
            if (_selected == null)
            {
                txtStatus.Text = "No procedure selected";
                txtStatus.Foreground = Brushes.Red;
                return;
            }

            bool? result =
                new MessageBoxCustom(
                    $"Are you sure you want to execute {_selected.Description} ?",
                    MessageType.Confirmation,
                    MessageButtons.YesNo).ShowDialog();
            if (result.Value == true)
            {
                await RunQuery();
            }
        }

        // ---------------- Data ----------------
        public DataTable Data
        {
            get { return data; }
            set
            {
                data = value;
                OnPropertyChanged(nameof(Data));
            }
        }

        private async Task RunQuery()
        {
            try
            {
                // Setting an empty table first clears the previous result while the new query
                // runs.
                Data = new DataTable();
                txtStatus.Text = "Start...";

                // A null connection string becomes an empty one, so opening fails with an
                // exception that lands in the status line.
                using (SqlConnection conn = new SqlConnection(GlobalInfo.ConnectionString ?? ""))
                {
                    await conn.OpenAsync();
                    using (SqlCommand cmd = new SqlCommand(_selected.Name, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The parameters come only from the text in InputData; a format error
                        // there throws before the procedure is sent.
                        cmd.Parameters.AddRange(ParseProcedureArguments(InputData).ToArray());
                        // Allows up to 300 seconds instead of the 30-second default.
                        cmd.CommandTimeout = 300;
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            // Fill runs on a worker thread so the UI stays responsive. Because the
                            // connection is already open, the adapter uses it as it is and leaves
                            // closing to the using block.
                            await Task.Run(() => da.Fill(table));
                            Data = table;
                            // Resetting DataContext forces every binding to re-read, including the
                            // grid bound to Data.
                            this.DataContext = null;
                            this.DataContext = this;
                        }
                    }
                }
                txtStatus.Text = "Done." + DateTime.Now.ToString() + ": Rows: " + Data?.Rows?.Count;
                txtStatus.Foreground = Brushes.Green;

            }
            catch (Exception ex)
            {
                // Parameter format errors and SQL errors both end here. They are logged and shown
                // in red, and Data keeps the empty table set at the start.
                GlobalInfo.WriteLog("RunQuery", "ExecuteSql", ex.Message);
                txtStatus.Text = ex.Message;
                txtStatus.Foreground = Brushes.Red;
            }
        }

        private static List<SqlParameter> ParseProcedureArguments(string input)
        {
            string text = input ?? "";
            var segments = new List<string>();
            bool inQuote = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'')
                {
                    // A doubled quote toggles the state twice, so '' inside a value leaves the
                    // quote state unchanged.
                    inQuote = !inQuote;
                }
                else if (text[i] == ',' && !inQuote)
                {
                    segments.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last unquoted comma is always added, so empty input yields one
            // empty segment, which is skipped and produces no parameters.
            segments.Add(text.Substring(start));

            var parameters = new List<SqlParameter>();
            foreach (string segment in segments)
            {
                string part = segment.Trim();
                if (part.Length == 0)
                    continue;

                int eq = part.IndexOf('=');
                // Input with no '=' or with an empty name is rejected; RunQuery catches the
                // FormatException.
                if (eq <= 0)
                    throw new FormatException("Expected @name=value: " + part);

                string name = part.Substring(0, eq).Trim();
                // A missing @ is added, so b=1 and @b=1 give the same parameter.
                if (!name.StartsWith("@"))
                    name = "@" + name;

                string raw = part.Substring(eq + 1).Trim();
                // DEFAULT omits the parameter entirely rather than sending a value.
                if (raw.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase))
                    continue;

                object value;
                if (raw.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                {
                    value = DBNull.Value;
                }
                else
                {
                    // N'...' loses its N, then the surrounding quotes are removed and doubled
                    // quotes unescaped. Unquoted text such as 5 is passed unchanged as the string
                    // "5".
                    if (raw.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
                        raw = raw.Substring(1);
                    if (raw.Length >= 2 && raw.StartsWith("'") && raw.EndsWith("'"))
                        raw = raw.Substring(1, raw.Length - 2).Replace("''", "'");
                    value = raw;
                }

                // SqlParameter infers the type from the value, so strings are sent as NVarChar and
                // SQL Server converts them to each declared parameter type.
                parameters.Add(new SqlParameter(name, value));
            }
            return parameters;
        }

        private async void BtnImportWithAiChatGpt_Click(object sender, RoutedEventArgs e)
        {
            // Supported extensions
            string filter = "Supported files|*.jpg;*.jpeg;*.png;*.pdf;*.xlsx;*.csv";
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = filter
            };

            if (!ofd.ShowDialog().GetValueOrDefault())
                return;

            // The progress dialog stays open during extraction and is closed on every path before
            // any other dialog is shown.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            try
            {
                // Extract items using ChatGPT
                List<ImportedItemModel> items =await ItemImportChatGptAiService.ExtractItemsAsync(ofd.FileName);

                // An empty result is reported as a warning, not an error, and no review window
                // opens.
                if (items.Count == 0)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    new MessageBoxCustom(
                        "No items were found in the file.",
                        MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // Open review window
                ItemImportReviewView reviewWindow = new ItemImportReviewView(items)
                {
                    Owner = Window.GetWindow(this)
                };

                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                // The review window is modal and owned by the host window, so this handler waits
                // until it is closed.
                reviewWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false; 
                GlobalInfo.WriteLog("BtnImportWithAiChatGpt_Click", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message,
                        MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
