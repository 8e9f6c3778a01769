using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Pos_dk.Helper;
using Pos_dk.Repository;
using MaterialDesignThemes.Wpf;

namespace Pos_dk.View.DialogBox
{
    /// <summary>
    /// Dialog for moving a table.
    /// </summary>
    public partial class MoveTableView : UserControl , INotifyPropertyChanged
    {
        #region Properties
        private string? _searchText;
        public string? SearchText
        {
            get=> _searchText;
            set
            {
                if (_searchText==value)return;
                _searchText=value;
                OnPropertyChanged(nameof(SearchText));
                // Refresh the filtered collection view when search text changes
                FirstTableListView?.Refresh();
            }
        }
        /// <summary>
        /// Event triggered when the transfer button is clicked.
        /// </summary>
        public event EventHandler<string>? SaveClicked;
        /// <summary>
        /// first list of tables.
        /// </summary>
        public ICollectionView? FirstTableListView { get; set; }
        TableModel? fromTable;
        /// <summary>
        /// first table to transfer from
        /// </summary>
        public TableModel? FromTable {
            get => fromTable;
            set 
            {
                fromTable=value;
                OnPropertyChanged(nameof(FromTable));
            }
        }
        private ObservableCollection<TableModel>? _firstTableList;
        /// <summary>
        /// first list of tables.
        /// </summary>
        public ObservableCollection<TableModel>? FirstTableList
        {
            get => _firstTableList;
            set 
            {
                _firstTableList=value;
                OnPropertyChanged(nameof(FirstTableList));
            }
        }
        private TableModel? _selectedTableInFirstList;
        /// <summary>
        /// Selected list of tables in the first list.
        /// </summary>
        public TableModel? SelectedTableInFirstList
        {
            get => _selectedTableInFirstList;
            set 
            {
                _selectedTableInFirstList=value;
                ToTableName.Text=value?.Name ?? "";
                OnPropertyChanged(nameof(SelectedTableInFirstList));
            }
        }
        #endregion
        #region View
        public MoveTableView()
        {
            InitializeComponent();
            FirstTableList=new ObservableCollection<TableModel>();
            FirstTableListView=CollectionViewSource.GetDefaultView(FirstTableList);
            FirstTableListView.Filter=FilterTables;
            
            DataContext=this;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        /// <summary>
        /// Cancels the operation and closes the dialog.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.IsOpen=false;
        }
        /// <summary>
        /// Filters the table list based on the name.
        /// </summary>
        /// <param name="obj">The object is being filtered.</param>
        /// <returns>True if the item matches the filter; otherwise, false.</returns>
        private bool FilterTables(object obj)
        {
            if (obj is not TableModel vm) return false;
            if(string.IsNullOrWhiteSpace(SearchText))return true;
            return vm.Name?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase)>=0;
        }
        /// <summary>
        /// Saves the transfer and triggers the SaveClicked event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(ToTableName.Text))
            {
                return;
            }
            try
            {
                SaveClicked?.Invoke(this, ToTableName.Text);

                DialogHost.IsOpen=false;
                SelectedTableInFirstList=null;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "MoveTableView", ex.Message);
                var dialog = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                dialog.ShowDialog();
            }
        }
        private void CloseButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogHost.IsOpen=false;
        }
        public class TableModel
        {
            public int Id { get; set; }
            public string? Name { get; set; }
            public Brush? Background { get; set; }
            public Brush? ForgroundColor { get; set; }
        }
    }
}
