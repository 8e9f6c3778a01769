/*
 * Shows a customer-facing window with the sale lines and a total that includes tax, placed on a
 * second monitor when one exists. The constructor fills the column headers and labels with
 * localized text from GlobalInfo.CountryLanguage. It then sizes the window to the chosen screen
 * and makes the window its own DataContext. Callers set SaleItemsList and then call
 * CalculateTotalAmount. Both properties raise PropertyChanged so the bound view refreshes.
 */
using Caliburn.Micro;
using Notifications.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for CustomerDisplayView.xaml
    /// </summary>
    public partial class CustomerDisplayView : Window, INotifyPropertyChanged
    {
        GlobalFunctions globalFunctions;
        public CustomerDisplayView()
        {
            InitializeComponent();

            // A label changes only when its key is present, so a missing translation keeps the
            // text set in the XAML.
            if (GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayPrisHeader"))
            {
                PrisHeader.Header = GlobalInfo.CountryLanguage["CustomerDisplayPrisHeader"]?.ToString();
            }
            if (GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayBeskrivelseHeader"))
            {
                BeskrivelseHeader.Header = GlobalInfo.CountryLanguage["CustomerDisplayBeskrivelseHeader"]?.ToString();
            }
            if (GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayAntalHeader"))
            {
                AntalHeader.Header = GlobalInfo.CountryLanguage["CustomerDisplayAntalHeader"]?.ToString();
            }
            if (GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayBelobHeader"))
            {
                BelobHeader.Header = GlobalInfo.CountryLanguage["CustomerDisplayBelobHeader"]?.ToString();
            }
            if (GlobalInfo.CountryLanguage.ContainsKey("Currency"))
            {
                labelCurrency.Text = GlobalInfo.CountryLanguage["Currency"]?.ToString();
            }
            if (GlobalInfo.CountryLanguage.ContainsKey("CustomerDisplayLabelTotal"))
            {
                labelTotal.Text = GlobalInfo.CountryLanguage["CustomerDisplayLabelTotal"]?.ToString();
            }

            WinForms.Screen[] screens = WinForms.Screen.AllScreens;
            // The screen at index 1 is used for the customer. With only one monitor, the window
            // falls back to the primary screen.
            WinForms.Screen dualMonitor = screens.Length > 1 ? screens[1] : WinForms.Screen.PrimaryScreen;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = dualMonitor.Bounds.Left;
            Top = dualMonitor.Bounds.Top;
            Width = dualMonitor.Bounds.Width;
            Height = dualMonitor.Bounds.Height;
            // Maximizing waits for Loaded, which comes after the manual position has placed the
            // window on the chosen screen.
            Loaded += (_, __) => WindowState = WindowState.Maximized;

            saleItemsList = new ObservableCollection<SaleLineModel>();
            // Binding to itself lets the XAML bind straight to TotalAmount and SaleItemsList.
            DataContext = this;
            globalFunctions = new GlobalFunctions();
        }

        private string totalAmount = "0";

        public string TotalAmount
        {
            get { return totalAmount; }
            set
            {
                totalAmount = value;
                OnPropertyChanged("TotalAmount");
            }
        }
        public void CalculateTotalAmount()
        {
            // Only lines with IsItemIncluded true are summed. For example, included lines of 10
            // and 5.50 and an excluded line of 3 pass 15.50 to ShowAmount.
            TotalAmount = globalFunctions.ShowAmount(SaleItemsList
                .Where(x => x.IsItemIncluded == true).Sum(x => x.TotalPriceWithTax), true);
        }

        private ObservableCollection<SaleLineModel> saleItemsList;
        public ObservableCollection<SaleLineModel> SaleItemsList
        {
            get { return saleItemsList; }
            set
            {
                // Null becomes an empty collection, so bindings and CalculateTotalAmount never
                // enumerate null.
                if (value == null)
                    saleItemsList = new ObservableCollection<SaleLineModel>();
                else
                {
                    saleItemsList = value;
                }
                OnPropertyChanged("SaleItemsList");
            }
        }

        private void listViewItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Once there are more than five rows, every scroll change jumps back to the last row,
            // which keeps the newest line in view.
            if (listViewItems.Items?.Count > 5)
            {
                listViewItems.ScrollIntoView(listViewItems.Items.GetItemAt(listViewItems.Items.Count - 1));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
