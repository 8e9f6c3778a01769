/*
 * Suggests items while the user types and picks a single match on its own. Each change of the
 * bound Value runs ItemSearch, which refills an ObservableCollection the ListBox reads from.
 * Exactly one hit replaces Value with that hit's first '|' field, and two or more show the list.
 * From the list, Return or a double-click on an entry's text copies the chosen row's first field
 * into Value and hides the list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.SubView
{
    /// <summary>
    /// Interaction logic for ItemSearchControl.xaml
    /// </summary>
    public partial class ItemSearchControl : UserControl, INotifyPropertyChanged
    {
        // Using a DependencyProperty as the backing store for Title. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ItemSearchControl), new PropertyMetadata(""));
        // Using a DependencyProperty as the backing store for Value. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ItemSearchControl), new PropertyMetadata("", new PropertyChangedCallback(OnSettingsChanged)));
        
        private Repository.GetData _getData;
        private int searchVersion;

        public ItemSearchControl()
        {
            InitializeComponent();

            _getData = new Repository.GetData();

            // The same ObservableCollection instance is kept for the control's lifetime, so Clear
            // and Add in ItemSearch reach the ListBox without resetting ItemsSource.
            items = new ObservableCollection<string>();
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
            ((ItemSearchControl)d).ItemSearch(e.NewValue?.ToString());
        }

        private ObservableCollection<string> items;
        public ObservableCollection<string> Items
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
        /// Clears first, so empty or whitespace input leaves no entries. Results are then added one
        /// by one to the existing collection.
        /// </summary>
        private async void ItemSearch(string input)
        {
            int version = ++searchVersion;
            Items.Clear();

            if (!string.IsNullOrWhiteSpace(input))
            {
                var result = await _getData.ItemsSearchAsync(input);
                if (version != searchVersion)
                {
                    return;
                }
                foreach(string s in result)
                {
                    Items.Add(s);
                }
            }

            // Example: typing "cola" returns the single row "123|Cola", so Value becomes "123".
            // That change runs ItemSearch again for "123". If it again finds one row with the same
            // code, SetValue sees no change and the chain stops.
            if (Items.Count == 1)
            {
                SetValue(ValueProperty, Items[0].Split('|')[0]);
                // Selects the whole text so the next typed character replaces the picked code.
                tbSearch.SelectAll();
            }

            // A single hit has already been taken into Value, so the list is shown only for two or
            // more results.
            if (Items.Count == 1 || Items.Count == 0)
            {
                ListVisibility = Visibility.Collapsed;
            }

            else
            {
                ListVisibility = Visibility.Visible;
            }
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
                {
                    ResultListbox.Focus();
                    // Moves focus into the list and selects index 0, the first entry.
                    ResultListbox.SelectedIndex = 0;
                }
            }
        }

        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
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
            // Only a double-click landing on an entry's text block counts, so clicks on empty list
            // area are ignored.
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        private void GetSelectedRow()
        {
            try
            {
                char charDivider = '|';

                // A row without '|' yields the whole row as the first field.
                string[] splitSelectedItem = SelectedItem.Split(charDivider);
                

                // Setting Value starts ItemSearch for the picked code. The SetValue below passes
                // the same value and so raises no second change.
                Value = splitSelectedItem[0];

                SetValue(ValueProperty, splitSelectedItem[0]);

                tbSearch.Focus();
                tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;

                Items.Clear();
            }

            catch (Exception e)
            {
                Helper.GlobalInfo.WriteLog("GetSelectedRow", "ItemSearchControl", e.Message);
            }
        }
    }
}
