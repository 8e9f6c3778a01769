/*
 * Hosts the purchase tabs, hiding or enabling them according to the user's rights for the payment
 * registration menu. The view listens on Messenger for "TabItemPurchase", which the list tab sends
 * from its edit button, and switches to the registration tab. Ctrl+L opens translation editing for
 * this screen.
 */
using Pos_dk.Helper;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for PurchaseView.xaml
    /// </summary>
    public partial class PurchaseView : UserControl, INotifyPropertyChanged
    {
        private bool _isRegistered = false;

        private GlobalFunctions gf;

        public PurchaseView()
        {
            InitializeComponent();
            gf = new GlobalFunctions();

            gf.ApplyUserRightsToTabs(tabControl1, Enums.SupportedMenus.PaymentRegistration);

            if (!_isRegistered)
            {
                // String messages of every kind arrive here; only "TabItemPurchase" changes the
                // selected tab.
                Messenger.Register<string>(this, ChangeTabItemByName);
                _isRegistered = true;
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyEventArgs carries only the key that was pressed, so the state of Ctrl is read
            // from Keyboard; either Ctrl key counts.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView lv = new LanguageView("Indkobsregistrering", "PurchaseView");
                    lv.Show();
                }
            }
        }

        private void ChangeTabItemByName(string tabItem)
        {
            if (tabItem == "TabItemPurchase")
                tabControl1.SelectedValue = TabItemPurchase;
        }

        #region events

        private void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Modelnr":
                    break;
                case "Stregkode":
                    break;
                default:
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


    }
}
