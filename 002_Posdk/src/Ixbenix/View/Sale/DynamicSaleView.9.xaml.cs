#nullable disable
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;
using Notifications.Wpf;
using Pos_dk.Utils;
using Pos_dk.ViewModels.Sale;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Dynamic;

using System.Windows.Interop;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using DataGrid = System.Windows.Controls.DataGrid;
using CheckBox = System.Windows.Controls.CheckBox;
using static Pos_dk.View.Sale.CustomResizeThumb;
using Microsoft.Web.WebView2.Core;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        #region Private variables

        private int cmdQuantity = 0;

        #endregion Private variables

        #region Constructors

        public DynamicSaleView()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region event handling

        private void Card_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var card = sender as Border;
            if (card != null)
            {
                lastCardPosition = card.TransformToAncestor(this).Transform(new Point(0, 0));
                card.CaptureMouse();
            }
        }

        private void textBoxSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();

        }

        private void Card_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var card = sender as Border;
                if (card != null && card.IsMouseCaptured)
                {
                    card.CaptureMouse();
                    var mousePos = e.GetPosition(MainCanvas);
                    double newTop = mousePos.Y - lastCardPosition.Y;
                    double newLeft = mousePos.X - lastCardPosition.X;

                    if ((card.ActualWidth + mousePos.X - lastCardPosition.X) < (this.ActualWidth))
                    {
                        Canvas.SetLeft(card, newLeft);

                    }
                    else if (newLeft > this.ActualWidth - card.ActualWidth)
                        Canvas.SetLeft(card, this.ActualWidth - card.ActualWidth);
                    else
                        Canvas.SetLeft(card, 0);

                    if ((card.ActualHeight + mousePos.Y - lastCardPosition.Y) < (this.ActualHeight))
                        Canvas.SetTop(card, newTop);
                    else if (newTop > this.ActualHeight - card.ActualHeight)
                        Canvas.SetTop(card, this.ActualHeight - card.ActualHeight);
                    else
                        Canvas.SetTop(card, 0);



                }
            }
        }

        private void Card_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var card = sender as Border;
            if (card != null)
                card.ReleaseMouseCapture();
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            CustomResizeThumb cr = (CustomResizeThumb)sender;
            double left = cr.TranslatePoint(new Point(), this).X;
            double top = cr.TranslatePoint(new Point(), this).Y;
            SetCanvasPosition(cr, left, top);

        }

        private void SetCanvasPosition(CustomResizeThumb thumb, double newLeft, double newTop)
        {
            Border cr = thumb.targetTheEdge;

            //Change cursors while scroling to edges
            if (newLeft <= cr.ActualWidth && newLeft > cr.ActualWidth - _moveMarge)
            {
                thumb.Cursor = Cursors.SizeWE;
            }
            else if (newTop <= cr.ActualHeight && newTop > cr.ActualHeight - _moveMarge)
            {
                thumb.Cursor = Cursors.SizeNS;
            }
            else if ((newTop <= cr.ActualHeight && newTop > cr.ActualHeight - _moveMarge) && (newLeft <= cr.ActualWidth && newLeft > cr.ActualWidth - _moveMarge))
            {
                thumb.Cursor = Cursors.SizeNWSE;
            }
            else
            {
                thumb.Cursor = Cursors.Arrow;
            }

            if ((newLeft <= cr.ActualWidth && newLeft > cr.ActualWidth - _moveMarge) && newTop <= this.ActualHeight)
            {
                if (cr.ActualWidth + _moveParameter < this.ActualWidth)
                {
                    cr.Width += _moveParameter;
                }
            }

            if ((newTop <= cr.ActualHeight && newTop > cr.ActualHeight - _moveMarge) && newLeft <= this.ActualWidth)
            {
                if (cr.ActualHeight + _moveParameter < this.ActualHeight)
                {
                    cr.Height += _moveParameter;
                }
            }
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            CustomResizeThumb cr = sender as CustomResizeThumb;
            cr.Cursor = Cursors.Arrow;
        }

        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Bootstrapper.CompType == "Grocery")
            {
                searchInvoiceTb.Focus();
            }
        }

        private void MainSplitView_PaneClosed(object sender, RoutedEventArgs e)
        {
        }

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void SaleTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                dynamic vm = this.DataContext;
                if (e.OriginalSource is TabControl)
                {
                    if (TabItemSale.IsSelected)
                    {
                        vm?.OnSaleTabClick();
                    }
                    if (TabItemSearch.IsSelected)
                    {
                        vm?.OnCustommerTabClick();
                    }
                    if (TabItemOrder.IsSelected)
                    {
                        vm?.OnOrderTabClick();
                    }
                    if (TabItemOrderOnline.IsSelected)
                    {
                        vm?.OnOrderOnlineTabClick();
                    }
                    if (TabItemSaleScaleItem.IsSelected)
                    {
                        vm?.OnUnderMenuTabClick();
                    }
                    else if (!TabItemSale.IsSelected)
                    {
                        SaleScreenGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SaleScreenGrid.Visibility = Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        private void tbMoms_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void tbMoms_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (!((DynamicSaleViewModel)DataContext).IsMainCategories)
                return;

            dynamic vm = this.DataContext;
            if (e.Key == Key.F3 && Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                vm?.MinusItemBtn();
                e.Handled = true;
            }
            else if (e.Key == Key.F2)
            {
                vm?.DiscountBtn();
                e.Handled = true;
            }
            else if (e.Key == Key.F8 && Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                vm?.DeleteAllBtn();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                vm?.DeleteItemBtn();
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                vm?.CreditBtn();
                e.Handled = true;
            }
            else if (Key.D1 <= e.Key && e.Key <= Key.D9 && DataContext != null)
            {
                if (((DynamicSaleViewModel)DataContext).paymentControl.SelectedPriceLevel != null && !string.IsNullOrWhiteSpace(((DynamicSaleViewModel)DataContext).paymentControl.SelectedPriceLevel.Key))
                    return;

                int number = e.Key - Key.D1 + 1;
                cmdQuantity = ((DynamicSaleViewModel)DataContext).itemListViewModel.Quantity == 0 ?
                    (((DynamicSaleViewModel)DataContext).itemListViewModel.ItemsListView.Count > 0 ?
                    (Convert.ToInt32(((DynamicSaleViewModel)DataContext).itemListViewModel.ItemsListView[((DynamicSaleViewModel)DataContext).itemListViewModel.ItemsListView.Count - 1].Quantity)) : 0)
                    : ((DynamicSaleViewModel)DataContext).itemListViewModel.Quantity;

                if (e.Key == Key.D0)
                {
                    vm?.WriteKeyBoardNo(number.ToString());
                    e.Handled = true;
                }
                else if ((vm.ItemListViewModel.NumberCollection.ToString() == "0"
                    || vm.ItemListViewModel.NumberCollection.ToString() == "0,00")
                    && e.Key == Key.D0)
                {
                    vm?.btnNumberZero();
                    e.Handled = true;
                }
                else if (number.ToString() == cmdQuantity.ToString())
                {
                    vm?.WriteKeyBoardNo(number.ToString());
                    e.Handled = true;
                }
                else
                {
                    vm.Quantity = Convert.ToInt32(number);
                }

                ((DynamicSaleViewModel)DataContext).itemListViewModel.OnLoaded();
            }
        }

        private void ButtonArrowUp_Click(object sender, RoutedEventArgs e)
        {
            textBoxSearch.Focus();
            if (textBoxSearch.Text == "")
            {
                if (((DynamicSaleViewModel)DataContext).itemListViewModel.ItemsListView.Count > 0)
                    listViewItems.SelectedIndex = ((DynamicSaleViewModel)DataContext).itemListViewModel.ItemsListView.Count - 1;
                listViewItems.Focus();
                DataGridCell cell = DataGridAutomationHelper.GetCell(listViewItems, listViewItems.SelectedIndex, 2);
                DataGridAutomationHelper.MyFocus(cell);
            }
        }

        private void TbInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Up || e.Key == Key.Left) && listboxItemAuto.Items.Count != 0)
            {
                if (listboxItemAuto.SelectedIndex == -1)
                {
                    listboxItemAuto.SelectedIndex = 0;
                    listboxItemAuto.Focus();
                }
            }
            else if ((e.Key == Key.Down || e.Key == Key.Right) && listboxItemAuto.Items.Count != 0)
            {
                if (listboxItemAuto.SelectedIndex == -1)
                {
                    listboxItemAuto.SelectedIndex = 0;
                    listboxItemAuto.Focus();
                }
            }
            else if (e.Key == Key.OemComma)
            {
                string amount = TextBoxMoms.Text;
                if (string.IsNullOrEmpty(amount) || amount == "0")
                {
                    ((DynamicSaleViewModel)DataContext).payTag = "Tag";
                }
            }
        }

        private void ListboxAuto_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Up || e.Key == Key.Left))
            {
                if (listboxItemAuto.SelectedIndex == 0)
                {
                    listboxItemAuto.SelectedIndex = listboxItemAuto.Items.Count - 1;
                }

            }
            else if ((e.Key == Key.Down || e.Key == Key.Right))
            {
                if (listboxItemAuto.SelectedIndex != -1 && listboxItemAuto.SelectedIndex == listboxItemAuto.Items.Count - 1)
                    listboxItemAuto.SelectedIndex = 0;
                if (listboxItemAuto.SelectedIndex == -1)
                    listboxItemAuto.SelectedIndex = 0;
            }
        }


        private void ListboxItemAuto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listboxItemAuto.SelectedIndex != -1)
            {
                textBoxSearch.Text = (listboxItemAuto.SelectedItem as ItemListView).ItemNo;
                textBoxSearch.CaretIndex = textBoxSearch.Text.Length;
                listboxItemAuto.ItemsSource = null;
                listboxItemAuto.SelectedIndex = -1;
                listboxItemAuto.Items.Clear();
                ((DynamicSaleViewModel)this.DataContext).SearchBoxItemBtnTest();
                listboxItemAuto.Visibility = Visibility.Collapsed;
            }
        }


        private void TbInput_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private void cmbSection_Dropdown(object sender, System.EventArgs e)
        {
        }

        private void RestoreBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UCKeyboard_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (tbTotal.Text.Trim() != "")
            {
                if (GPaymentInfo.Visibility == Visibility.Visible)
                {
                    if (this.DataContext != null)
                    {
                        ((DynamicSaleViewModel)this.DataContext).paymentControl.SelectedPriceLevel = null;
                    }
                    GSell.Visibility = Visibility.Visible;
                    GPaymentInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void tbMoms_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        private void TbTotalTextChange_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Bootstrapper.CompType == "Restaurant" && (DataContext is DynamicSaleViewModel))
                ((DynamicSaleViewModel)(DataContext)).OnPayment();
        }

        private void UcKeyboardKeyFocus_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        private void buttonComma_Click(object sender, RoutedEventArgs e)
        {
        }
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.textBoxSearch.Select(e.Changes.LastOrDefault().Offset, 0);
        }

        private void btnUpdateItemAmount_Click(object sender, RoutedEventArgs e)
        {

            #region message dialog


            PopupOptionsRestaurant options = new PopupOptionsRestaurant();
            options.MainView.SetPopupText(PopupOptionsRestaurantText.QuantityTip);
            if (options.ShowDialog() == true)
            {
            }

            #endregion
        }

        private void SearchBox_UCBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.TbBarcode.Select(e.Changes.LastOrDefault().Offset, 0);
        }

        private void printInRestaurant_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void printInRestaurant_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public enum PumpMode
        {
            isNumeric = 1,
            isMoney = 2,
            isDecimal = 3
        }

        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double ShowSelectedCustomTheme { get; set; }

        #endregion
        public void SearchListTbSearchFocus_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void tbTableNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null
            && (((DynamicSaleViewModel)this.DataContext).paymentControl.SelectedPriceLevel == null
            || string.IsNullOrWhiteSpace(((DynamicSaleViewModel)this.DataContext).paymentControl.SelectedPriceLevel.Key)))
            {
                ((DynamicSaleViewModel)this.DataContext).GetMaxTableNoViaTextBox();
                KeyboardInputPopup keyboardInputPopup = KeyboardInputPopup.CreateKeyboardInputPopup();
                keyboardInputPopup.MainView.Input = ((DynamicSaleViewModel)this.DataContext).DeliveryAddress;
                keyboardInputPopup.MainView.FunctionToExecute = ((DynamicSaleViewModel)this.DataContext).GetMaxTableNoViaCustomKeyboard;
                if (keyboardInputPopup.ShowDialog() == true)
                {
                }
            }
        }

        private void btnCloseTable_Click(object sender, RoutedEventArgs e)
        {


            if (DataContext != null)
            {
                if (SaleNotificationHelperForMoveToTable.GetShowSaleNotificationHelper())
                {
                    ((DynamicSaleViewModel)this.DataContext).
                        customerService.supportedNotifications.CloseCurrentTableAndSave(SaleNotificationHelperForMoveToTable, boolSaleMessagePopUp: true, InString: "");
                }
                else
                {
                    ((DynamicSaleViewModel)this.DataContext).selectedTable = 0;
                    ((DynamicSaleViewModel)this.DataContext).CloseTableBillBtn();
                }
            }

        }

        private void TbInput_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }


        private void btnClearTable_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).
                   customerService.supportedNotifications.ClearCurrentTableAndSaveWithWarning(SaleNotificationHelperForMoveToTable);
            }

        }

        private void TbDivideInvoice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void tbSearch_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = false;
            if (tbSearch.Text.Trim() != "")
            {
                if (gridCustomerInfo.Visibility == Visibility.Visible)
                {
                    if (this.DataContext != null)
                    {
                        ((DynamicSaleViewModel)this.DataContext).ListCustomer = new List<Customer>();
                        tbSearch.Text = "";
                        gridCustomerInfo.Visibility = Visibility.Hidden;
                        gridCustomerInfo.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void tbBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (this.DataContext != null)
                {
                    ((DynamicSaleViewModel)this.DataContext).itemListViewModel.AddCheckPriceItem(tbBarcode.Text);
                }
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).OpenOpenTableView();
            }
        }

        #region Rection Trigger

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method execute when property value changed and send signal to OnChangedEvent.
        /// </summary>
        /// <param name="propertyName">Provate a property name where change will occur.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));

            }
        }

        #endregion

        #region T&TA

        private void dateTime_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void comboboxamountbelow_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        private void ListBoxSections_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void SaleLinesScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 50);
        }

        private void SaleLinesScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 50);
        }

        private void TouchLineScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            TouchLineScroll.ScrollToVerticalOffset(TouchLineScroll.VerticalOffset + 60);
        }

        private void TouchLineScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            TouchLineScroll.ScrollToVerticalOffset(TouchLineScroll.VerticalOffset - 60);
        }

        private void TouchLineMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (TouchHeaderBorder.MaxHeight == 200)
            {
                TouchHeaderBorder.MaxHeight = double.MaxValue;
                TouchItemBorder.Height = double.NaN;
                btnTouchLineMaximize.Content = new MaterialDesignThemes.Wpf.PackIcon()
                {
                    Kind = PackIconKind.AlignVerticalBottom,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }
            else
            {
                TouchHeaderBorder.MaxHeight = 200;
                TouchItemBorder.Height = 200;
                btnTouchLineMaximize.Content = new MaterialDesignThemes.Wpf.PackIcon()
                {
                    Kind = PackIconKind.AlignVerticalTop,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };



            }
        }

        private void IsShowZero_Click(object sender, RoutedEventArgs e)
        {
            scrollViewer.ScrollToBottom();
        }

        private void btnUdfore_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        private void textBoxSearch_LostFocus(object sender, RoutedEventArgs e)
        {



        }

        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void RestaurantScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataContext is DynamicSaleViewModel)
            {
                DynamicSaleViewModel vm = (DynamicSaleViewModel)this.DataContext;
                ScrollViewer scrollViewer = (ScrollViewer)sender;

                if (scrollViewer.ScrollableWidth - 20 > scrollViewer.HorizontalOffset)
                {
                    vm.HorizontalScrollBarVisibility = Visibility.Visible;
                    RestaurantScrollRight.Visibility = Visibility.Visible;
                }
                else
                {
                    vm.HorizontalScrollBarVisibility = Visibility.Collapsed;
                    RestaurantScrollRight.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ResizeThumbResizeVisibilityEntrypoint_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void ResizeThumb_EntrypointResize_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void ResizeThumbVisibilityEntrypoint_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        private void ResizeThumbVisibility_DragDelta(object sender, DragDeltaEventArgs e)
        {
        }

        #region restaurant datagrid sale lines click event

        private void DataGridOrder_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
        }

        private void dataGridNumbers_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
        }

        private void listView_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
        }

        #endregion

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DynamicSaleViewModel)
            {
                DynamicSaleViewModel vm = (DynamicSaleViewModel)DataContext;
                vm.ListSearch = new List<ItemListView>();
                gridListbox.IsOpen = false;
            }
        }

        #region Key handaling events

        private void btnPrintX_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DynamicSaleViewModel)
            {
                DynamicSaleViewModel vm = (DynamicSaleViewModel)DataContext;
                vm.BackTable();
            }
        }

        #endregion

        private void EmailClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnNumber_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnmoms_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Change_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void btnc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is DynamicSaleViewModel)
            {
                DynamicSaleViewModel vm = (DynamicSaleViewModel)DataContext;
                vm.DiscountBtn();
            }
        }

        private void tbPrint_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void OrderItemsListBox_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
        }


        #region static code event handling for Popup Close button

        private void btngCloseItemCommentPopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CloseItemCommentPopup();
            }
        }

        private void btnCloseStartAmountPopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CloseStartAmountPopup();
            }
        }
        private void btnCloseGridCashDroDetails_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CloseGridCashDroDetails();
            }
        }

        private void btnCloseCustommerPopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).CloseCustommerPopup();
            }
        }


        private void btnClosePayemntDetailsPopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CloseTodayPaymentsPopUp();
            }
        }

        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CloseTodayPricePopUp();
            }
        }


        #endregion

        #region dyanamic code Event handling for popup Close button
        /// <summary>
        /// this event handling is not used but is a step to how event should be registered
        /// using this kind of complicated function is discourging but the evnet may be useful 
        /// in any other time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckPriceCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).CloseCheckPricePopup();
            }
        }


        private void StatAmountCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).CloseStartAmountPopup();
            }
        }

        private void PaymentCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).CloseTodayPaymentsPopUp();
            }
        }

        #endregion



        #region static code for football argentina hidden item button.

        private void Tb_GotFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        private void EditSelected_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DynamicSaleViewModel)
            {
                ((DynamicSaleViewModel)DataContext).itemListViewModel.OnItemPriceEditClickDynamic();
            }
        }

        private void BtnAddStartAmount_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).AddStartAmount(CommonFunctions.ConvertStringToDouble(tbAddStartAmount.Text), tbAddStartAmountComment.Text);
            }
        }
        #endregion
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)this.DataContext).RefreshPieces();
            }
        }

        private void btngCloseCKPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            if (((DynamicSaleViewModel)DataContext).IsInternetConnected)
            {
                if (this.DataContext != null)
                {
                    ((DynamicSaleViewModel)this.DataContext).CloseCheckPricePopup();
                }
            }
            else
            {
                NotificationHelper.ConnectionErrorMsg(Languages.CommonMainWindowMessages.ConnectionErrorFindPrice);
            }
        }

        private void BtnAddItemComment_Click(object sender, RoutedEventArgs e)
        {
            if (((DynamicSaleViewModel)DataContext).AddItemCommentValidation(tbItemComment))
            {
                ((DynamicSaleViewModel)DataContext).AddCommentForItemInput();
            }
        }
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void ActionCard_GotFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        private void Button_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null)
            {
                ((DynamicSaleViewModel)(this.DataContext)).CustomerService.supportedNotifications.OptimizeCurrentTableView();
            }
        }
    }
}
