/*
 * Runs the supplier screen. The view is its own data context: it lists suppliers that match the
 * search text in a grid, and it edits one supplier at a time through NewSupplier. Each change to
 * the name checks it again with a server lookup and sets CanSave, which enables the save button.
 * Saving adds the supplier when its Id is 0 and otherwise updates it, then clears the form and the
 * search and reloads the list. Deleting sends the row back with IsActive false. Reloads and label
 * loading run on the dispatcher, and the shared isChanging flag stops a second reload from
 * starting while one is pending; a reload asked for meanwhile runs once the current one ends.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;


namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for SupplierView.xaml
    /// </summary>
    public partial class SupplierView : UserControl, INotifyPropertyChanged
    {
        private readonly AddData _addData;
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        /// <summary>
        /// Label texts for the user's language, looked up by message key; the dictionary stays
        /// empty until GetDataAsync replaces it.
        /// </summary>
        private Dictionary<string, string> messageName;

        #region Properties

        private SupplierModel newSupplier;
        public SupplierModel NewSupplier
        {
            get { return newSupplier; }
            // A null value is ignored, so the form always has a model. Each new model is hooked to
            // the Name handler that recomputes CanSave.
            set
            {
                if (value == null) return;

                // Unhooks the previous model so that only the current one drives validation.
                newSupplier.PropertyChanged -= NewSupplierChildObjectValueChanged;

                newSupplier = value;

                newSupplier.PropertyChanged += NewSupplierChildObjectValueChanged;

                OnPropertyChanged(nameof(NewSupplier));
            }
        }
        private TrulyObservableCollection<SupplierModel> suppliers;
        public TrulyObservableCollection<SupplierModel> Suppliers
        {
            get { return suppliers; }
            set
            {
                suppliers = value;
                OnPropertyChanged(nameof(Suppliers));
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Every keystroke calls this. GetSuppliers returns early while a reload is already
                // waiting, so quick typing leads to one fetch that uses the text present when the
                // wait ends; text typed during the fetch gets one more reload after it.
                GetSuppliers();
            }
        }
        private string sucsessedSatus;
        public string SucsessedSatus
        {
            get { return sucsessedSatus; }
            set
            {
                sucsessedSatus = value;
                OnPropertyChanged(nameof(SucsessedSatus));
            }
        }
        private string errorSatus;
        public string ErrorSatus
        {
            get { return errorSatus; }
            set
            {
                errorSatus = value;
                OnPropertyChanged(nameof(ErrorSatus));
            }
        }
        private bool canSave;
        public bool CanSave
        {
            get { return canSave; }
            set
            {
                canSave = value;
                OnPropertyChanged(nameof(CanSave));
            }
        }
        public double DataGridFontSize
        {
            get
            {
                // A configured size above 6 is used as it is, and anything else falls back to 12.
                // For example, 10 gives 10, 5 gives 12, and a missing computer entry gives 12.
                return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? (GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12) : 12;
            }
            set
            {
                // Stores nothing; it only tells the grid to read the size again.
                OnPropertyChanged(nameof(DataGridFontSize));
            }
        }

        #endregion

        public SupplierView()
        {
            InitializeComponent();
            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            // The field is set first so that the NewSupplier setter has an old model to unhook.
            // The setter then subscribes the new model.
            newSupplier = new SupplierModel();
            NewSupplier = new SupplierModel();
            suppliers = new TrulyObservableCollection<SupplierModel>();
            messageName = new Dictionary<string, string>();

            // The XAML binds straight to this control's properties.
            this.DataContext = this;

            GetDataAsync();
            GetSuppliers();
        }

        private void GetDataAsync()
        {
            // The worker thread only posts back to the UI thread, because the label TextBlocks can
            // be touched only there.
            Thread tr = new Thread(() =>
            {
                Dispatcher.Invoke(new Action(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "Kunder", "");

                    // Each label takes its text from the "Kunder" language group by key.
                    TextBlockCity.Text = messageName["m31"];
                    TextBlockName.Text = messageName["m32"];
                    TextBlockAddress.Text = messageName["m33"];
                    TextBlockPost.Text = messageName["m34"];
                    TextBlockTlf.Text = messageName["m35"];
                    TextBlockVatNo.Text = messageName["m37"];
                    TextBlockEmail.Text = messageName["m38"];
                    TextBlockWebsite.Text = messageName["m39"];
                }));
            });
            tr.Start();
        }
        private async void Save()
        {
            try
            {
                // Validate also clears both status messages before the save starts.
                if (await Validate(NewSupplier))
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                    // An Id of 0 marks a supplier that was never stored, so it is added. Any other
                    // Id goes through Update, which writes only when a field differs.
                    if (NewSupplier.Id == 0) await _addData.SupplierAsync(NewSupplier);
                    else await Update(NewSupplier);

                    // The search text is cleared through its field so that the setter does not
                    // start its own reload. The list is reloaded explicitly on the next lines.
                    NewSupplier = new SupplierModel();
                    searchText = string.Empty;
                    OnPropertyChanged(nameof(SearchText));
                    await GetSuppliers();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Save", "SupplierView", ex.Message);
            }
            // Runs after success, after failure and after failed validation, so the progress
            // dialog never stays open.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        private async Task Update(SupplierModel supplier)
        {
            try
            {
                // Only suppliers that are already stored can be updated here.
                if (supplier == null || supplier.Id == 0) return;

                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                // The row in Suppliers holds the values as they were last loaded. NewSupplier was
                // set from a Clone of that row, so the two can be compared.
                var oldMedlem = Suppliers.FirstOrDefault(x => x.Id == supplier.Id);

                // If no field differs from the loaded row, nothing is sent.
                if (oldMedlem == null ||
                    oldMedlem.Name != supplier.Name ||
                    oldMedlem.Address != supplier.Address ||
                    oldMedlem.City != supplier.City ||
                    oldMedlem.PostalCode != supplier.PostalCode ||
                    oldMedlem.PhoneNo != supplier.PhoneNo ||
                    oldMedlem.VatNo != supplier.VatNo ||
                    oldMedlem.WebSite != supplier.WebSite || 
                    oldMedlem.Comment != supplier.Comment ||
                    oldMedlem.Email != supplier.Email)
                {
                    // Every update made from the form keeps the supplier active.
                    supplier.IsActive = true;
                    await _updateData.SupplierAsync(supplier);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Update", "SupplierView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private bool isChanging;
        private bool reloadPending;
        private async Task GetSuppliers()
        {
            // A reload is already running; it runs once more when it ends, so the latest
            // SearchText is read.
            if (isChanging)
            {
                reloadPending = true;
                return;
            }

            isChanging = true;
            // The pause lets the search text settle before the query is sent.
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            reloadPending = false;
            Thread tr = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        // The list is cleared before the fetch, so the grid shows no rows until
                        // the results arrive.
                        Suppliers.Clear();

                        var suppliers = await _getData.SuppliersAsync(SearchText ?? "");
                        Suppliers.AddRange(suppliers);

                        // The flag is reset only after the results or an error arrive, so the next
                        // keystroke can start a new reload.
                        isChanging = false;

                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetSuppliers", "SupplierView", ex.Message);
                        ErrorSatus = ex.Message;
                        isChanging = false;

                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    if (reloadPending)
                    {
                        reloadPending = false;
                        await GetSuppliers();
                    }
                });
            });
            tr.Start();
        }
        private async Task<bool> Validate(SupplierModel supplierModel)
        {
            ErrorSatus = string.Empty;
            SucsessedSatus = string.Empty;

            // An empty or whitespace-only name is never valid.
            if (string.IsNullOrWhiteSpace(supplierModel?.Name)) return false;

            try
            {
                var supplier = await _getData.SupplierByNameAsync(supplierModel.Name);

                // A name is valid when the lookup finds no supplier (Id 0) or finds the supplier
                // being edited. For example, while editing Id 7, a lookup that returns Id 7 passes
                // and one that returns Id 3 fails.
                return (supplier?.Id == 0 || supplier.Id == supplierModel.Id) ? true : false;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Validate", "SupplierView", ex.Message);
                ErrorSatus = ex.Message;
                return false;
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L opens LanguageView for the "Kunder" group and this view.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView window = new("Kunder", "SupplierView");
                    window.Show();
                }
            }
        }

        private async void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Button? btn = sender as Button;

                if (btn is not null)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                    // The button's CommandParameter is bound to the row's Id in the XAML.
                    int customerId = int.Parse(btn.CommandParameter.ToString()!);
                    var supplier = Suppliers.FirstOrDefault(x => x.Id == customerId).Clone();

                    // Deleting is a deactivation: the supplier is saved again with IsActive false.
                    supplier.IsActive = false;
                    await _updateData.SupplierAsync(supplier);

                    await GetSuppliers();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "SupplierView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private void BtnCreate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Save();
        }
        private async void NewSupplierChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change to the name runs the server check again; other fields do not affect
            // CanSave.
            if (args.PropertyName == nameof(NewSupplier.Name))
                CanSave = await Validate(NewSupplier);
        }

        public new event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void BtnEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ErrorSatus = string.Empty;


                Button btn = (Button)sender;

                if (btn is not null)
                {
                    int customerId = int.Parse(btn.CommandParameter.ToString()!);
                    // The clone, not the row itself, becomes the form's model.
                    var supplier = Suppliers.FirstOrDefault(x => x.Id == customerId).Clone();

                    NewSupplier = supplier;
                    CanSave = await Validate(NewSupplier);
                }
                supplierExpander.IsExpanded = true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnEdit_Click", "SupplierView", ex.Message);
                ErrorSatus = ex.Message;
            }
        }

        private void Clear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Replaces the form with a blank supplier whose Id is 0, so the next save adds a new
            // one. CanSave keeps its last value until the name changes.
            NewSupplier = new SupplierModel();
        }
    }
}
