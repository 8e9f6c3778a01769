/*
 * Builds the till's side menu in code and fills the two panels of the XAML layout. On construction
 * it creates a fixed list of sections, drops those the current user's rights deny, and replaces
 * titles with translations from the "Menu" language data. It then renders one button per remaining
 * section, which highlights itself and switches screens by the section's key. In parallel it
 * queries the sales-day status to choose the lock icon, loads configured links as buttons that
 * open a URL or bring a running program forward, and listens for IconModel messages to refresh the
 * Sale section's badge. The control is its own DataContext, so its properties raise PropertyChanged.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Switcher = Pos_dk.Helper.Switcher;

namespace Pos_dk.View
{
    public partial class LeftMenuView : UserControl, INotifyPropertyChanged
    {
        #region Varaibles
        /// <summary>
        /// Data access used for the sales-day status, the translated menu titles and the configured
        /// links.
        /// </summary>
        private readonly Repository.GetData _getData = new();
        /// <summary>
        /// Guards the messenger registration in the constructor; it starts false for every new
        /// instance, so each instance registers once.
        /// </summary>
        private bool _isRegistered;
        /// <summary>
        /// Source list of sections: filled by BuildMenuItems, then filtered by rights and retitled
        /// before any button is rendered from it.
        /// </summary>
        private List<MenuItemModel> _menuItems = new();
        /// <summary>
        /// Button currently highlighted; null until the first menu click, which is why
        /// SetActiveButton checks it before clearing it.
        /// </summary>
        private Button? _activeButton;
        /// <summary>
        /// Backing field for IconModel; replaced wholesale by messages rather than mutated.
        /// </summary>
        IconModel iconModel;
        #endregion

        /// <summary>
        /// Both icon fields default to the same pack URI image and change only through their
        /// properties, which raise PropertyChanged.
        /// </summary>
        public String saleStartEndIcon = "pack://application:,,,/Pos_dk;component/Images/open.png";
        public String dailyReportIcon = "pack://application:,,,/Pos_dk;component/Images/open.png";
        public LeftMenuView()
        {
            // Must run first so MenuContainer and LinksContainer exist before BuildMenuItems and
            // LoadLinks touch them.
            InitializeComponent();
            _getData = new Repository.GetData();
            if (!_isRegistered)
            {
                // From here on, every IconModel sent through the messenger reaches
                // UpdateOrderCount for this instance.
                Helper.Messenger.Register<IconModel>(this, UpdateOrderCount);
                _isRegistered = true;
            }
            iconModel = new();
            // Called without awaiting, like LoadLinks below: each runs up to its first await and
            // finishes later on the UI thread, so the constructor returns before the menu is
            // translated and rendered.
            BuildMenuItems().ContinueWith(t => GlobalInfo.WriteLog("BuildMenuItems", "LeftMenuView", t.Exception?.GetBaseException().Message), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
            LoadDataAsync();
            // Makes the control's own properties the binding source for its XAML.
            this.DataContext = this; // Ensure binding context
            LoadLinks().ContinueWith(t => GlobalInfo.WriteLog("LoadLinks", "LeftMenuView", t.Exception?.GetBaseException().Message), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #region SetTextEvent Update Orders Count
        /// <summary>
        /// A null message is ignored, so the last received model stays in place.
        /// </summary>
        private void UpdateOrderCount(IconModel model)
        {
            if (model != null)
            {
                IconModel = model;
                // The badge is drawn from the model when its button is built, so the Sale button is rebuilt.
                var sale = _menuItems.FirstOrDefault(x => x.Key == "Sale");
                var button = MenuContainer.Children.OfType<Button>().FirstOrDefault(x => x.Tag == sale);
                if (sale != null && button != null)
                {
                    sale.BadgeText = model.Count.ToString();
                    sale.ShowBadge = model.IsVisible == Visibility.Visible;
                    var rebuilt = CreateMenuButton(sale);
                    MenuContainer.Children[MenuContainer.Children.IndexOf(button)] = rebuilt;
                    if (_activeButton == button) SetActiveButton(rebuilt);
                }
            }
        }
        #endregion
        #region Properties
        public IconModel IconModel
        {
            // When the backing field is null, each read returns a fresh empty model that is not
            // stored.
            get { return iconModel ?? new IconModel(); }
            set
            {
                iconModel = value;
                RaisePropertyChanged("IconModel");
            }
        }
        public String SaleStartEndIcon
        {
            get { return saleStartEndIcon; }
            set
            {
                saleStartEndIcon = value;
                RaisePropertyChanged("SaleStartEndIcon");
            }
        }
        public String DailyReportIcon
        {
            get { return dailyReportIcon; }
            set
            {
                dailyReportIcon = value;
                RaisePropertyChanged("DailyReportIcon");
            }
        }
        #endregion

        /// <summary>
        /// Starts a background thread whose only job is to hand the status check to the UI
        /// dispatcher, so the query's continuation and the GlobalInfo update run on the UI thread;
        /// Invoke returns as soon as the async lambda reaches its first await.
        /// </summary>
        public void LoadDataAsync()
        {
            Thread thread = new Thread(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    await ShowSaleStatusIcon(); // UI should be loaded
                });
            });
            thread.Start();
        }
        #region Sale Status Icon Show
        /// <summary>
        /// Sets the global sale icon name from the sales-day status: Status true (day open) gives
        /// "LockOpenVariantOutline", false gives "LockOutline".
        /// </summary>
        public async Task ShowSaleStatusIcon()
        {
            var saleStatus = await _getData.KasseAfstemningStatusAsync();
            GlobalInfo.SaleStartEndIcon = saleStatus.Status ? "LockOpenVariantOutline" : "LockOutline";
        }
        #endregion
        private void CheckUserRightsOld()
        {
            try
            {
                ListViewItem menuItem = new();
                bool status = false;
                foreach (var item in GlobalInfo.UserRights)
                {
                    status = item.Tab1;
                    status = item.IsEnableTab2 && item.Tab2 ? true : status;
                    status = item.IsEnableTab3 && item.Tab3 ? true : status;
                    status = item.IsEnableTab4 && item.Tab4 ? true : status;
                    if (!status)
                    {
                        _ = (FindName(item.MenuName) as StackPanel)!.Parent;
                    }
                    status = false;
                }
                return;
            }
            catch (Exception es)
            {
                GlobalInfo.WriteLog("CheckUserRightsOld", "LeftMenuView", es.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(es.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Removes from _menuItems each section whose matching user right allows no tab; must run
        /// before rendering, since rendering only reads _menuItems.
        /// </summary>
        private void ApplyUserRights()
        {
            try
            {
                // Removals are collected and applied after the loop because removing from a List
                // while enumerating it throws InvalidOperationException.
                var removeList = new List<MenuItemModel>();

                foreach (var menuItem in _menuItems)
                {
                    // Map your key to actual user right name
                    var right = GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == menuItem.Key);

                    if (right != null)
                    {
                        // Tab1 alone grants access, while tabs 2 to 5 count only when their
                        // IsEnable flag is also set; for example Tab1 false, Tab2 true with
                        // IsEnableTab2 false, and Tab3 true with IsEnableTab3 true gives allow
                        // true through tab 3.
                        bool allow = right.Tab1;
                        allow |= (right.IsEnableTab2 && right.Tab2);
                        allow |= (right.IsEnableTab3 && right.Tab3);
                        allow |= (right.IsEnableTab4 && right.Tab4);
                        allow |= (right.IsEnableTab5 && right.Tab5);

                        if (!allow)
                        {
                            removeList.Add(menuItem);
                        }
                    }
                }

                // Remove disallowed menu items
                foreach (var menuItem in removeList)
                {
                    _menuItems.Remove(menuItem);
                }
            }
            catch (Exception es)
            {
                GlobalInfo.WriteLog("ApplyUserRights", "LeftMenuView", es.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(es.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        private bool IsMenuElementEnable(string name)
        {
            var element = (StackPanel)FindName(name);
            if (element is not null && element!.Visibility == Visibility.Visible)
            {
                return true;
            }
            return false;
        }

        private void mainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live Ctrl state instead of e.KeyboardDevice modifiers, so either Ctrl key
            // combined with L opens the translation editor for the "Menu" group of this view.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new("Menu", "LeftMenuView");
                    languageView.Show();
                }
            }
        }

        #region Add Menu Items
        private void MenuList_SelectionChangedOld(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListView listview = sender as ListView;
                ListViewItem currentItem = listview!.SelectedItem as ListViewItem;

                if (listview != null && currentItem != null && currentItem.Content != null)
                {
                    string currentSelectedMenu = (currentItem.Content as StackPanel)!.Name;

                    if (currentSelectedMenu is not null)
                    {
                        if (!IsMenuElementEnable(currentSelectedMenu))
                        {
                            return;
                        }
                        switch (currentSelectedMenu)
                        {
                            case "StartSale":
                                Switcher.Switch("Pos_dk.View.Sale.SaleStartView");
                                break;
                            case "Sale":
                                Switcher.Switch("Pos_dk.View.Sale.DynamicSaleView");
                                break;
                            case "EndSale":
                                Switcher.Switch("Pos_dk.View.Sale.SaleEndView");
                                break;
                            case "DailyReport":
                                Switcher.Switch("Pos_dk.View.Sale.DailyReport");
                                break;
                            case "Group":
                                Switcher.Switch("Pos_dk.View.Groups.GroupView");
                                break;
                            case "Item":
                                Switcher.Switch("Pos_dk.View.Item.ItemCreateView");
                                break;
                            case "Offer":
                                Switcher.Switch("Pos_dk.View.Item.OfferView");
                                break;
                            case "GiftCard":
                                Switcher.Switch("Pos_dk.View.GiftCardView");
                                break;
                            case "Reporting":
                                Switcher.Switch("Pos_dk.View.Report.ReportingView"); break;
                            case "PaymentRegistration":
                                Switcher.Switch("Pos_dk.View.PurchaseView");
                                break;
                            case "Customer":
                                Switcher.Switch("Pos_dk.View.CustomerView");
                                break;
                            case "Employee":
                                Switcher.Switch("Pos_dk.View.UserView");
                                break;
                            case "Setting":
                                Switcher.Switch("Pos_dk.View.SettingView");
                                break;
                        }
                    }
                }
            }
            catch (Exception es)
            {
                GlobalInfo.WriteLog("MenuList_SelectionChangedOld", "LeftMenuView", es.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(es.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as strings, so renaming a property means updating the matching
        /// string or its bindings stop refreshing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region ChatGPT Methods

        private async Task BuildMenuItems()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending
            // duplicates.
            _menuItems.Clear();

            // Key drives NavigateTo and the rights lookup, BtnName matches the translation rows,
            // and Title is only the fallback text when no translation matches.
            _menuItems.Add(new MenuItemModel { Key = "StartSale", BtnName = "btnStartSale", Title = "Start sale", Icon = PackIconKind.LockOpenVariantOutline });
            // Only the Sale section is given a starting badge text.
            _menuItems.Add(new MenuItemModel { Key = "Sale", BtnName = "btnSale", Title = "Sale", Icon = PackIconKind.Store, BadgeText = "0" });
            _menuItems.Add(new MenuItemModel { Key = "EndSale", BtnName = "btnEndSale", Title = "End sale", Icon = PackIconKind.LockOutline });
            _menuItems.Add(new MenuItemModel { Key = "DailyReport", BtnName = "btnDailyReport", Title = "Daily report", Icon = PackIconKind.ClipboardTextClockOutline });
            _menuItems.Add(new MenuItemModel { Key = "Group", BtnName = "btnGroup", Title = "Group", Icon = PackIconKind.Buffer });
            _menuItems.Add(new MenuItemModel { Key = "Item", BtnName = "btnItem", Title = "Item", Icon = PackIconKind.Beach });
            _menuItems.Add(new MenuItemModel { Key = "Offer", BtnName = "btnOffer", Title = "Offer", Icon = PackIconKind.Octagram });
            _menuItems.Add(new MenuItemModel { Key = "GiftCard", BtnName = "btnGiftCard", Title = "Gift card", Icon = PackIconKind.CardGiftcard });
            _menuItems.Add(new MenuItemModel { Key = "Reporting", BtnName = "btnReporting", Title = "Reporting", Icon = PackIconKind.FileChartOutline });
            _menuItems.Add(new MenuItemModel { Key = "Customer", BtnName = "btnCustomer", Title = "Customer", Icon = PackIconKind.Contacts });
            _menuItems.Add(new MenuItemModel { Key = "Employee", BtnName = "btnEmployee", Title = "Employee", Icon = PackIconKind.Faceman });
            _menuItems.Add(new MenuItemModel { Key = "PaymentRegistration", BtnName = "btnPaymentRegistration", Title = "Payment registration", Icon = PackIconKind.CashRegister });
            _menuItems.Add(new MenuItemModel { Key = "Setting", BtnName = "btnSetting", Title = "Setting", Icon = PackIconKind.Settings });

            ApplyUserRights();

            // Awaited on the UI thread, so the continuation below resumes there and may touch
            // MenuContainer.
            var data = await _getData.LanguageAsync("Menu","","");
            // Only translation rows whose Name starts with "btn" are considered; each one
            // overwrites the Title of the items whose BtnName equals that Name, for example a row
            // named "btnSale" retitles the Sale section.
            foreach (var item in data.Where(x => x.Name.StartsWith("btn")))
            {
                _menuItems.Where(x => x.BtnName == item.Name).Update(x =>
                {
                    x.Title = item.Language;
                });
            }
            // Existing buttons are dropped so the panel always mirrors the filtered, translated
            // list exactly.
            MenuContainer.Children.Clear();
            foreach (var item in _menuItems)
            {
                var button = CreateMenuButton(item);
                MenuContainer.Children.Add(button);
            }
        }

        /// <summary>
        /// Builds one menu button as a three-column grid: icon at its natural width, title filling
        /// the rest, and an optional badge kept at the right edge.
        /// </summary>
        private Button CreateMenuButton(MenuItemModel item)
        {
            // The model is kept in Tag so MenuButton_Click can recover the section key;
            // FindResource throws if "MenuButtonStyle" cannot be resolved from this control's
            // resources.
            var button = new Button
            {
                Tag = item, // store model for dynamic selected/flat/etc.
                Style = (Style)FindResource("MenuButtonStyle"),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };

            button.Click += MenuButton_Click;

            var grid = new Grid { Margin = new Thickness(0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var icon = new PackIcon
            {
                Kind = item.Icon,
                Width = 35,
                Height = 35,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 12, 0),
                Foreground = Brushes.White
            };
            Grid.SetColumn(icon, 0);

            var title = new TextBlock
            {
                Text = item.Title,
                FontSize = 18,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.White
            };

            Grid.SetColumn(title, 1);

            grid.Children.Add(icon);
            grid.Children.Add(title);

            // The badge is added only when the model reports it should be shown; otherwise the
            // third column stays empty and takes no width.
            if (item.ShowBadge)
            {
                var badgeBorder = new Border
                {
                    Background = Brushes.Red,
                    CornerRadius = new CornerRadius(10),
                    Width = 24,
                    Height = 24,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(5, 0, 12, 0)
                };

                var badgeText = new TextBlock
                {
                    Text = item.BadgeText,
                    FontSize = 14,
                    Foreground = Brushes.White,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };

                badgeBorder.Child = badgeText;
                Grid.SetColumn(badgeBorder, 2);
                grid.Children.Add(badgeBorder);
            }

            button.Content = grid;
            return button;
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Any sender that is not a button carrying a MenuItemModel is ignored.
            if (sender is not Button btn) return;
            if (btn.Tag is not MenuItemModel item) return;

            // Highlighting happens before navigation, so the button is marked active even if
            // Switcher.Switch fails.
            SetActiveButton(btn);
            NavigateTo(item.Key);
        }

        /// <summary>
        /// Keeps exactly one highlighted button: the previous one goes back to transparent before
        /// the clicked one is painted dark gray.
        /// </summary>
        private void SetActiveButton(Button clickedButton)
        {
            if (_activeButton != null)
                _activeButton.Background = Brushes.Transparent;

            clickedButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#505050")); // dark gray
            _activeButton = clickedButton;
        }

        /// <summary>
        /// Maps a section key to the full type name that Switcher.Switch opens; keys must match
        /// those set in BuildMenuItems, and an unknown key does nothing.
        /// </summary>
        private void NavigateTo(string key)
        {
            switch (key)
            {
                case "StartSale":
                    Switcher.Switch("Pos_dk.View.Sale.SaleStartView");
                    break;
                case "Sale":
                    Switcher.Switch("Pos_dk.View.Sale.DynamicSaleView");
                    break;
                case "EndSale":
                    Switcher.Switch("Pos_dk.View.Sale.SaleEndView");
                    break;
                case "DailyReport":
                    Switcher.Switch("Pos_dk.View.Sale.DailyReport");
                    break;
                case "Group":
                    Switcher.Switch("Pos_dk.View.Groups.GroupView");
                    break;
                case "Item":
                    Switcher.Switch("Pos_dk.View.Item.ItemCreateView");
                    break;
                case "Offer":
                    Switcher.Switch("Pos_dk.View.Item.OfferView");
                    break;
                case "GiftCard":
                    Switcher.Switch("Pos_dk.View.GiftCardView");
                    break;
                case "Reporting":
                    Switcher.Switch("Pos_dk.View.Report.ReportingView"); break;
                case "PaymentRegistration":
                    Switcher.Switch("Pos_dk.View.PurchaseView");
                    break;
                case "Customer":
                    Switcher.Switch("Pos_dk.View.CustomerView");
                    break;
                case "Employee":
                    Switcher.Switch("Pos_dk.View.UserView");
                    break;
                case "Setting":
                    Switcher.Switch("Pos_dk.View.SettingView");
                    break;
            }
        }

        /// <summary>
        /// LINKS
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Renders one green button per configured link; clearing first prevents duplicates if the
        /// links are loaded again.
        /// </summary>
        private async Task LoadLinks()
        {
            var links = await _getData.AppLinksAsync();
            LinksContainer.Children.Clear();

            foreach (var item in links)
            {
                var b = new Button
                {
                    Content = item.Name,
                    Foreground = Brushes.Green,
                    Height = 50,
                    Margin = new Thickness(5)
                };

                // The foreach variable is fresh per iteration, so each handler keeps its own link
                // item.
                b.Click += (s, e) =>
                {
                    // The prefix test is case-sensitive and matches both http and https; such
                    // paths open through the shell in the default browser.
                    if (item.Path.StartsWith("http"))
                    {
                        Process.Start(new ProcessStartInfo(item.Path) { UseShellExecute = true })?.Dispose();
                        return;
                    }

                    // Only one argument is passed, so OpenOrFocusApp uses the path itself both to
                    // search processes and to start the program.
                    OpenOrFocusApp(item.Path);
                };

                LinksContainer.Children.Add(b);
            }
        }

        /// <summary>
        /// Brings an already-running program forward, or starts it when none is found.
        /// </summary>
        private void OpenOrFocusApp(string exeName, string fullPath = null)
        {
            // Process names are looked up without a directory or extension, so the folder is
            // dropped and ".exe" is stripped by a case-sensitive replace: "notepad.exe" becomes
            // "notepad"; if several processes share the name only the first is used.
            var procs = Process.GetProcessesByName(System.IO.Path.GetFileName(exeName.Trim('"')).Replace(".exe", ""));
            var proc = procs.FirstOrDefault();
            if (proc != null)
            {
                // A process with no visible main window has a zero MainWindowHandle, so nothing is
                // brought forward.
                SetForegroundWindow(proc.MainWindowHandle);
            }
            else
            {
                // fullPath is preferred when given; shell execution lets the system resolve the
                // file to its associated program.
                Process.Start(new ProcessStartInfo(fullPath ?? exeName) { UseShellExecute = true })?.Dispose();
            }
            foreach (var p in procs)
                p.Dispose();
        }

        #endregion

        

    }
}
