/*
 * A search box that does no lookup of its own. The host supplies suggestions through Items and
 * controls the list through ListVisibility, while the text box writes into Value on every
 * keystroke. Down moves into the list, and Return or a double-click on an entry copies that
 * entry's first '|' field into Value. Escape hides the list, and Return on a lone d or D replaces
 * the text with today's date.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.SubView
{
    /// <summary>
    /// Interaction logic for SearchControl.xaml
    /// </summary>
    public partial class SearchControl : UserControl, INotifyPropertyChanged
    {
        // Using a DependencyProperty as the backing store for Title. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SearchControl), new PropertyMetadata(""));

        // Using a DependencyProperty as the backing store for Value. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(SearchControl), new PropertyMetadata(""));

        // Using a DependencyProperty as the backing store for Items. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(object), typeof(SearchControl), new PropertyMetadata(null));
        
        // Using a DependencyProperty as the backing store for ListVisibility. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ListVisibilityProperty = DependencyProperty.Register("ListVisibility", typeof(string), typeof(SearchControl), new PropertyMetadata("Collapsed"));

        public SearchControl()
        {
            InitializeComponent();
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

        /// <summary>
        /// Typed as object so any collection can be bound; the markup hands it to the list as its
        /// ItemsSource.
        /// </summary>
        public object Items
        {
            get { return GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Holds a Visibility name as text and starts as "Collapsed". The markup binds it to the
        /// list's Visibility, which converts names such as "Visible" or "Collapsed".
        /// </summary>
        public string ListVisibility
        {
            get { return (string)GetValue(ListVisibilityProperty); }
            set { SetValue(ListVisibilityProperty, value); }
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // Counts the ListBox's own entries, since Items here is an untyped source.
                if (ResultListbox.Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
                {
                    ResultListbox.Focus();
                    // Index 0 selects the first entry.
                    ResultListbox.SelectedIndex = 0;
                }
            }
        }

        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) 
            {
                if (e.OriginalSource is ListBoxItem)
                {
                    var listbox = sender as ListBox;
                    // Reads the focused entry's content as text. Content that is not a string
                    // gives null, and the split in GetSelectedRow then throws and is logged.
                    var text = (e.OriginalSource as ListBoxItem).Content as string;

                    GetSelectedRow(text, listbox.Name);
                }
            }

            else if (e.Key == Key.Escape)
            {
                // Hides the list through ListVisibility, keeping any binding on it.
                SetCurrentValue(ListVisibilityProperty, "Collapsed");
            }
        }

        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is ListBoxItem)
            {
                var listbox = sender as ListBox;
                var text = (e.OriginalSource as ListBoxItem).Content as string;

                GetSelectedRow(text, listbox.Name);
            }
        }

        private void GetSelectedRow(string text, string listBoxName)
        {
            try
            {
                // Only the list named ResultListbox is handled; for any other name nothing
                // changes.
                if (listBoxName == "ResultListbox")
                {
                    char charDivider = '|';
                    // Example: "88|Coffee beans" gives Value "88"; text without '|' is taken
                    // whole.
                    string[] splitSelectedItem = text.Split(charDivider);

                    Value = splitSelectedItem[0];
                }
            }
            
            catch(Exception e)
            {
                Helper.GlobalInfo.WriteLog("GetSelectedRow", "SearchControl", e.Message);
            }
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Only a Value of exactly d or D is replaced, by today's date in the current
                // culture's short date format. Any other text is left as typed.
                if (Value == "d" || Value == "D")
                {
                    Value = DateTime.Today.ToShortDateString();
                }
            }
        }
    }
}
