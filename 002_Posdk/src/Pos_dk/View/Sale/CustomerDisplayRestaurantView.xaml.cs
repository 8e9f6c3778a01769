/*
 * Places a customer-facing window over the second monitor, or the primary one when only one
 * exists, and keeps its order list scrolled to the newest entry. On load and on each data context
 * change, it reads the list box's ItemsSource, moves the change handler from the old collection to
 * the new one, and scrolls to the last item.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for CustomerDisplayRestaurantView.xaml
    /// </summary>
    public partial class CustomerDisplayRestaurantView : Window
    {
        /// <summary>
        /// Remembers the subscribed collection so its handler can be detached before a new one is
        /// attached; otherwise handlers would stack on old lists.
        /// </summary>
        private INotifyCollectionChanged _currentCollection;

        public CustomerDisplayRestaurantView()
        {
            InitializeComponent();

            Screen[] AllScreens = System.Windows.Forms.Screen.AllScreens;
            Screen secondaryScreen = AllScreens.Length > 1 ? AllScreens[1] : System.Windows.Forms.Screen.PrimaryScreen;

            // Bounds rather than WorkingArea, so the window also covers the taskbar area.
            System.Drawing.Rectangle secondaryWorkingArea = secondaryScreen.Bounds;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = secondaryWorkingArea.Left;
            this.Top = secondaryWorkingArea.Top;
            this.Width = secondaryWorkingArea.Width;
            this.Height = secondaryWorkingArea.Height;

            this.Loaded += CustomerDisplayRestaurantView_Loaded;
            this.DataContextChanged += CustomerDisplayRestaurantView_DataContextChanged;
        }

        private void SubscribeToSaleItems()
        {
            // Odjavi se od prethodne kolekcije
            if (_currentCollection != null)
            {
                _currentCollection.CollectionChanged -= SaleItems_CollectionChanged;
            }

            // Pretpostavljamo da je ItemsSource setovan na SaleItems sa INotifyCollectionChanged
            _currentCollection = CustomerOrderListBox.ItemsSource as INotifyCollectionChanged;

            if (_currentCollection != null)
            {
                _currentCollection.CollectionChanged += SaleItems_CollectionChanged;
            }
        }

        private void CustomerDisplayRestaurantView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SubscribeToSaleItems();
            ScrollToBottom();
        }

        private void CustomerDisplayRestaurantView_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
            SubscribeToSaleItems();
            ScrollToBottom();
        }

        private void SaleItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Queued at Background priority so the new item's container exists before
            // ScrollIntoView runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ScrollToBottom();
            }), DispatcherPriority.Background);
        }

        private void ScrollToBottom()
        {
            // An empty list has nothing to scroll to, and Count - 1 would be -1.
            if (CustomerOrderListBox.Items.Count > 0)
            {
                var lastItem = CustomerOrderListBox.Items[CustomerOrderListBox.Items.Count - 1];
                CustomerOrderListBox.ScrollIntoView(lastItem);
            }
        }
    }
}
