/*
 * Shows two editable lists, allergy products and a whitelist of product names, each with a live
 * text filter, an add action and a delete action behind a confirmation dialog. On the first Loaded
 * event both lists are fetched from the repository into observable collections. Each collection is
 * wrapped in its default collection view, whose predicate matches the trimmed filter text against
 * Id or Name. Setting a filter property refreshes its view, so the list narrows as the text
 * changes. After each add or delete, the affected collection is cleared and reloaded in full from
 * the repository.
 */
using Pos_dk.Helper;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Pos_dk.View.Item.Label
{
    /// <summary>
    /// Interaction logic for AllergiProduktView.xaml
    /// </summary>
    public partial class AllergiProduktView : UserControl, INotifyPropertyChanged
    {
        private readonly GetData _getData = null!;
        private readonly DeleteData _deleteData = null!;
        private readonly AddData _addData = null!;
        private readonly Helper.GlobalFunctions _globalFunctions = null!;
        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, so this flag
        /// limits the fetch to once. It is set only after a load completes without throwing.
        /// </summary>
        private bool _dataLoaded = false;
        /// <summary>
        /// Stops a second Loaded event from starting another fetch while the first is still
        /// awaiting, which would otherwise append the same rows twice.
        /// </summary>
        private bool _isLoading = false;

        // Bound collections (use ObservableCollection so bindings update live)
        public System.Collections.ObjectModel.ObservableCollection<Models.AllergyProductModel> AllergyProducts { get; } = new();
        public System.Collections.ObjectModel.ObservableCollection<Models.AllergyProductModel> WhitelistProducts { get; } = new();

        // Filtered views over the collections
        public ICollectionView AllergyFilteredView { get; }
        public ICollectionView WhitelistFilteredView { get; }

        // Filter state: raw user input
        private string _filterAllergyText = string.Empty;
        public string FilterAllergyText
        {
            get => _filterAllergyText;
            set
            {
                // An unchanged value returns early without a notification or a refresh. A null
                // value always gets past this check, because the field is never null, and it is
                // then stored as empty.
                if (string.Equals(_filterAllergyText, value, StringComparison.Ordinal))
                    return;

                _filterAllergyText = value ?? string.Empty;
                OnPropertyChanged(nameof(FilterAllergyText));

                // Re-evaluate the filter. 
                AllergyFilteredView.Refresh();
            }
        }

        // Filter state: raw user input
        private string _filterWhitelistText = string.Empty;
        public string FilterWhitelistText
        {
            get => _filterWhitelistText;
            set
            {
                if (string.Equals(_filterWhitelistText, value, StringComparison.Ordinal))
                    return;

                _filterWhitelistText = value ?? string.Empty;
                OnPropertyChanged(nameof(FilterWhitelistText));

                // Re-evaluate the filter. 
                WhitelistFilteredView.Refresh();
            }
        }

        private string whitelistProductName = string.Empty;
        public string WhitelistProductName
        {
            get => whitelistProductName;
            set
            {
                // Unlike the filter setters, this raises PropertyChanged on every set, even for
                // the same value. AddWhitelistProduct_Click writes the trimmed text back through
                // it and clears it after adding.
                whitelistProductName = value;
                OnPropertyChanged(nameof(WhitelistProductName));
            }
        }

        private string allergyProductName = string.Empty;
        public string AllergyProductName
        {
            get => allergyProductName;
            set
            {
                allergyProductName = value;
                OnPropertyChanged(nameof(AllergyProductName));
            }
        }

        public AllergiProduktView()
        {
            InitializeComponent();

            _getData = new Repository.GetData();
            _deleteData = new Repository.DeleteData();
            _addData = new Repository.AddData();
            _globalFunctions = new Helper.GlobalFunctions();

            // This is subscribed before the views below are assigned, which is harmless because
            // Loaded cannot fire until the constructor has returned.
            Loaded += async (_, _) =>
            {
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;
                try
                {
                    await LoadDataAsync();
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };

            // Wrap the collection so views (and user controls relying on the view) can bind
            AllergyFilteredView = CollectionViewSource.GetDefaultView(AllergyProducts);
            // GetDefaultView returns the collection's shared default view, so this filter also
            // applies to any other binding made directly to AllergyProducts.
            AllergyFilteredView.Filter = FilterAllergyPredicate;

            WhitelistFilteredView = CollectionViewSource.GetDefaultView(WhitelistProducts);
            WhitelistFilteredView.Filter = FilterwhitelistPredicate;

            DataContext = this;
        }

        /// <summary>
        /// Disables the whole control while both fetches run and re-enables it in finally, even if
        /// a fetch throws. The exception then reaches the Loaded handler with _dataLoaded still
        /// false. This method appends without clearing the collections, so it depends on the
        /// once-only guard.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                IsEnabled = false;
                var allergyProducts = await _getData.AllergyProductsAsync();
                AllergyProducts.AddRange(allergyProducts);

                var allergyProductWhitelist = await _getData.AllergyProductWhitelistAsync();
                WhitelistProducts.AddRange(allergyProductWhitelist);
            }
            finally
            {
                IsEnabled = true;
            }
        }

        #region // Filter logic

        /// <summary>
        /// The view calls this for each item on every Refresh. Filter text "12" keeps Id 112 or any
        /// name containing "12", and " nu " trims to "nu" and keeps "Peanut" regardless of case. An
        /// item with a null Name can match only on Id, because the lifted comparison null &gt;= 0
        /// is false.
        /// </summary>
        private bool FilterAllergyPredicate(object obj)
        {
            if (obj is not Models.AllergyProductModel f) return false;

            var search = (_filterAllergyText ?? string.Empty)
                         .Trim();

            // If empty, allow everything
            if (search.Length == 0)
                return true;

            // Case-insensitive comparison of key fields
            return
                f.Id.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                f.Name?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }


        private bool FilterwhitelistPredicate(object obj)
        {
            if (obj is not Models.AllergyProductModel f) return false;

            var search = (_filterWhitelistText ?? string.Empty)
                         .Trim();

            // If empty, allow everything
            if (search.Length == 0)
                return true;

            // Case-insensitive comparison of key fields
            return
                f.Id.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                f.Name?.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }



        #endregion

        #region // Events

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Callers here pass nameof explicitly; CallerMemberName supplies the name only when the
        /// argument is left out.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));


        #endregion

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The clicked element must carry the product Id as a boxed int in its Tag, and any other
        /// Tag is ignored. The lookup searches the full collection, not the filtered view. A
        /// missing item yields null, which fails the Id &gt; 0 test.
        /// </summary>
        private async void DeleteWhitelistProduct_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement fe || fe.Tag is not int id)
                return;

            // Find the matching model in the whitelist
            var allergyProduct = WhitelistProducts.FirstOrDefault(x => x.Id == id);

            if (allergyProduct?.Id > 0)
            {
                var result = new MessageBoxCustom($"Are you sure you want to delete ({allergyProduct.Name}) from the whitelist?_", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();

                if (result.Value)
                {
                    // The list is reloaded rather than just losing the one item. The view keeps
                    // its filter, so the current filter text still applies to the new rows.
                    await _deleteData.AllergyProductWhitelistAsync(id);

                    WhitelistProducts.Clear();
                    var allergyWl = await _getData.AllergyProductWhitelistAsync();
                    WhitelistProducts.AddRange(allergyWl);
                }
            }
        }

        private async void AddWhitelistProduct_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed text is written back to the bound property before the check. At least
            // two characters are required, so " a " adds nothing. Unlike allergy products,
            // whitelist names have no character restriction.
            WhitelistProductName = this.WhitelistProductName?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(WhitelistProductName) == false && WhitelistProductName.Length > 1)
            {
                await _addData.AllergyProductWhitelistAsync(WhitelistProductName!.Trim());

                WhitelistProducts.Clear();
                var allergyWl = await _getData.AllergyProductWhitelistAsync();
                WhitelistProducts.AddRange(allergyWl);

                WhitelistProductName = string.Empty;
            }
        }

        private async void BtnAddAllergyProduct_Click(object sender, RoutedEventArgs e)
        {
            AllergyProductName = this.AllergyProductName?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(AllergyProductName) == false && AllergyProductName.Length > 1)
            {
                // Only ASCII letters, digits, underscore and hyphen pass. "Peanut-01" is accepted,
                // while "Peanut butter" or a name containing ø is rejected with a warning and
                // nothing is added.
                var re = new Regex(@"^[A-Za-z0-9_-]+$");
                if (re.IsMatch(AllergyProductName) == false)
                {
                    new MessageBoxCustom("Invalid Name, only letters, numbers, (_), (-) are allowed. spaces or special characters are not are allowed._", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // The new product's Id comes from GetId, given a table and column name; a returned
                // 0 stops the add without any message.
                int? id = await _globalFunctions!.GetId("AllergiProdukter", "Id");
                if (id == 0) return;

                await _addData.AllergyProductAsync(id!.Value, AllergyProductName!.Trim());

                AllergyProducts.Clear();
                var allergyWl = await _getData.AllergyProductsAsync();
                AllergyProducts.AddRange(allergyWl);

                AllergyProductName = string.Empty;
            }
        }

        /// <summary>
        /// Works like the whitelist delete handler: the Tag must hold the int Id, the user confirms
        /// by name, and after the repository delete the full allergy list is reloaded.
        /// </summary>
        private async void AllergyProduct_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement fe || fe.Tag is not int id)
                return;

            // Find the matching model in the allergy products
            var allergyProduct = AllergyProducts.FirstOrDefault(x => x.Id == id);

            if (allergyProduct?.Id > 0)
            {
                var result = new MessageBoxCustom($"Are you sure you want to delete ({allergyProduct.Name}) from Allergy Products?_", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();

                if (result.Value)
                {
                    await _deleteData.AllergyProductAsync(id);

                    AllergyProducts.Clear();
                    var allergyWl = await _getData.AllergyProductsAsync();
                    AllergyProducts.AddRange(allergyWl);
                }
            }
        }
    }
}
