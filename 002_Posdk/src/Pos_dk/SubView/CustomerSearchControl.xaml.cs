/*
 * Suggests customers while the user types. The text box is bound to Value and updates on every
 * keystroke, so each change runs Search, which asks Repository.GetData for matches and shows the
 * result list when there are any. Down moves focus into the list. Return or a double-click copies
 * the first two '|' fields of the chosen row back into Value, then hides and empties the list.
 * Escape or the X button only hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Pos_dk.SubView
{
    /// <summary>
    /// Interaction logic for CustomerSearchControl.xaml
    /// </summary>
    public partial class CustomerSearchControl : UserControl, INotifyPropertyChanged
    {
        // Using a DependencyProperty as the backing store for Title. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CustomerSearchControl), new PropertyMetadata(""));
        // Using a DependencyProperty as the backing store for Value. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(CustomerSearchControl), new PropertyMetadata("", new PropertyChangedCallback(OnSettingsChanged)));
        
        private Repository.GetData _getData;
        private int searchVersion;
        
        public CustomerSearchControl()
        {
            InitializeComponent();

            _getData = new Repository.GetData();

            // The list is created before ItemsSource is set, so the ListBox gets a non-null source
            // and the Items.Clear call in Search has a list to clear.
            items = new List<string>();
            ResultListbox.ItemsSource = Items;
        }

        
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomerSearchControl)d).Search(e.NewValue?.ToString());
        }
        
        private List<string> items;
        public List<string> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }
        
        private string selectedItem;
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        private Visibility listVisibility = Visibility.Collapsed;
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {
                listVisibility = value;
                OnPropertyChanged("ListVisibility");
            }
        }

        /// <summary>
        /// Clears the shown entries first, so blank or whitespace input ends with an empty list and
        /// a collapsed popup. Otherwise Items is replaced by the repository's result and visibility
        /// follows its count.
        /// </summary>
        private async void Search(string input)
        {        
            int version = ++searchVersion;
            Items.Clear();

            if (!string.IsNullOrWhiteSpace(input))
            {
                var result = await _getData.CustomersAsync(input);
                if (version != searchVersion)
                {
                    return;
                }
                Items = result;
                ResultListbox.ItemsSource = Items;
            }
            
            ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
                {
                    ResultListbox.Focus();
                    // Selects index 0, the first entry.
                    ResultListbox.SelectedIndex = 0;
                }
            }
        }

        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Both a focused entry and a non-blank selection are required, because
                // GetSelectedRow splits SelectedItem and a null would only end up logged as an
                // error.
                if (e.OriginalSource is ListBoxItem && !string.IsNullOrWhiteSpace(SelectedItem))
                {
                    GetSelectedRow();
                }
            }

            else if (e.Key == Key.Escape)
            {
                ListVisibility = Visibility.Collapsed;
            }
        }

        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        private void GetSelectedRow()
        {
            try
            {
                char charDivider = '|';
                
                // Example: the row "17|Hansen|Main St" splits into three fields and Value becomes
                // "17|Hansen". A row with no '|' throws IndexOutOfRangeException, which the catch
                // below logs while Value stays unchanged.
                string[] splitSelectedItem = SelectedItem.Split(charDivider);

                // Assigning Value updates the text box through its binding and, through
                // OnSettingsChanged, starts another Search with the new text.
                Value = splitSelectedItem[0] + "|" + splitSelectedItem[1];

                SetValue(ValueProperty, Value);

                tbSearch.Focus();
                tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;

                // The entries are cleared after the popup is hidden, so a later Down key does not
                // move into the old entries.
                Items.Clear();
            }

            catch (Exception e)
            {
                Helper.GlobalInfo.WriteLog("GetSelectedRow", "CustomerSearchControl", e.Message);
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
        }
    }
}
