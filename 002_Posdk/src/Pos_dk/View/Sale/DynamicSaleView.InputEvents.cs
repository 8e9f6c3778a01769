/*
 * Handles input, focus, scroll and resize events for the sale screen's controls, and forwards
 * popup close clicks to the matching popup handlers. Most handlers work directly on the view's own
 * controls. Several do their work only once DataContext is non-null, and LoadDataAsync sets
 * DataContext to the view itself near the end of loading. SetCanvasPosition changes a resize
 * thumb's cursor as the thumb nears the right or bottom edge of its target border, and grows that
 * border in fixed steps, bounded by the view's own size. Many handlers here have empty bodies and
 * do nothing when raised.
 */
#nullable disable
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;
using Notifications.Wpf;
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

        #endregion Constructors

        #region event handling

        private void textBoxSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is dropped as soon as the search box receives it, so the box never stays
            // focused through a tap or a tab. ActionCard_GotFocus applies the same rule to action
            // cards.
            Keyboard.ClearFocus();

        }

        private void SetCanvasPosition(CustomResizeThumb thumb, double newLeft, double newTop)
        {
            // cr is the border this thumb resizes. Every edge test below compares the proposed
            // position with that border's current rendered size, not with its requested Width or
            // Height.
            Border cr = thumb.targetTheEdge;

            //Change cursors while scroling to edges
            if (newLeft <= cr.ActualWidth && newLeft > cr.ActualWidth - _moveMarge)
            {
                // A position counts as "at an edge" when it lies within _moveMarge inside the
                // edge, not past it. For a border 300 wide and a margin of 10, newLeft in (290,
                // 300] selects this cursor. The right-edge test runs before the bottom-edge test,
                // so near the corner the horizontal cursor is chosen.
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

            // Growth is decided separately from the cursor choice. Width and height can therefore
            // both grow in the same call when the position is near the corner. The extra newTop
            // and newLeft limits use the view's own size.
            if ((newLeft <= cr.ActualWidth && newLeft > cr.ActualWidth - _moveMarge) && newTop <= this.ActualHeight)
            {
                // Width grows by _moveParameter only while the result stays below the view's
                // ActualWidth. With a view 800 wide and a step of 20, a border at 770 grows to
                // 790, and a border at 790 stops growing, because 810 is not less than 800.
                if (cr.ActualWidth + _moveParameter < this.ActualWidth)
                {
                    cr.Width += _moveParameter;
                }
            }

            if ((newTop <= cr.ActualHeight && newTop > cr.ActualHeight - _moveMarge) && newLeft <= this.ActualWidth)
            {
                // Height follows the same rule, bounded by the view's ActualHeight.
                if (cr.ActualHeight + _moveParameter < this.ActualHeight)
                {
                    cr.Height += _moveParameter;
                }
            }
        }

        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // The comparison with "Grocery" is an exact, case-sensitive string match. In any other
            // CompType, Enter leaves focus where it is.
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

        private void tbMoms_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void tbMoms_LostFocus(object sender, RoutedEventArgs e)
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
            // Nothing happens until the total box holds non-blank text. After that, any key
            // reaching this handler while the payment panel is shown switches the screen back to
            // the sell grid.
            if (tbTotal.Text.Trim() != "")
            {
                if (GPaymentInfo.Visibility == Visibility.Visible)
                {
                    if (this.DataContext != null)
                    {
                        // The customer's price level is cleared only after DataContext is set.
                        // LoadDataAsync otherwise sets it to the first price level, so this reset
                        // can only happen on a loaded screen.
                        Customer.SelectedPriceLevel = null;
                    }
                    GSell.Visibility = Visibility.Visible;
                    GPaymentInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void tbMoms_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void UcKeyboardKeyFocus_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        private void buttonComma_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SearchBox_UCBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret moves to where the most recent change in this event begins, with a
            // selection length of 0. For example, inserting "5" at the end of "123" reports offset
            // 3.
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

        /// <summary>
        /// These members hide the inherited FrameworkElement properties of the same names. Read or
        /// written through a DynamicSaleView reference, they are plain stored values that layout
        /// does not see.
        /// </summary>
        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double ShowSelectedCustomTheme { get; set; }

        #endregion
        public void SearchListTbSearchFocus_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }


        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The returned task is discarded, so the click returns immediately. The handler
                // does not wait for or observe the outcome of OpenTablesBtnClickFunction.
                _ = OpenTablesBtnClickFunction();
            }
        }

        #region Rection Trigger

        /// <summary>
        /// Method execute when property value changed and send signal to OnChangedEvent.
        /// </summary>
        /// <param name="propertyName">Provate a property name where change will occur.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers the copied handler is null, and raising the event does nothing.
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
            // Marking boundary feedback as handled stops WPF from shifting the window when a touch
            // pan on the sections list reaches the end of its content.
            e.Handled = true;
        }

        private void IsShowZero_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the show-zero option scrolls the main scroll viewer to its last content.
            scrollViewer.ScrollToBottom();
        }

        private void btnUdfore_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        private void textBoxSearch_LostFocus(object sender, RoutedEventArgs e)
        {



        }

        private void RestaurantScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // This check holds only after LoadDataAsync has set DataContext to the view itself.
            // Before that, scrolling leaves the arrow's visibility unchanged.
            if (DataContext is DynamicSaleView)
            {
                ScrollViewer scrollViewer = (ScrollViewer)sender;

                // The right arrow stays visible while more than 20 pixels of horizontal scrolling
                // remain. With ScrollableWidth 500, an offset of 470 keeps it visible (480 > 470),
                // and an offset of 485 collapses it.
                if (scrollViewer.ScrollableWidth - 20 > scrollViewer.HorizontalOffset)
                {
                    RestaurantScrollRight.Visibility = Visibility.Visible;
                }
                else
                {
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

        #region Key handaling events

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

        private void tbPrint_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        #region static code event handling for Popup Close button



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
            // A click that arrives before DataContext is set is ignored. The start-amount and
            // payment close handlers below follow the same rule.
            if (DataContext != null)
            {
                btngCloseCheckPricePopUp_Click(sender, e);
            }
        }


        private void StatAmountCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                btnCloseStartAmountPopUp_Click(sender, e);
            }
        }

        private void PaymentCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                btnClosePayemntDetailsPopUp_Click(sender, e);
            }
        }

        #endregion



        #region static code for football argentina hidden item button.

        #endregion

        private void btngCloseCKPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            // The check-price popup handler is called only when gf.CheckInternetConnection returns
            // true and the view has a DataContext. Otherwise a modal error box is shown, and the
            // popup handler is not called.
            if (gf.CheckInternetConnection())
            {
                if (this.DataContext != null)
                {
                    btngCloseCheckPricePopUp_Click(sender, e);
                }
            }
            else
            {
                new MessageBoxCustom("Connection error: the price could not be found", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void ActionCard_GotFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
        }

    }
}
