/*
 * A WPF control that lists item option rows for a sale, sized from the computer's container
 * settings. Each Reset builds a new view model from the rows and any existing modifiers, and
 * passes its close requests on through the control's own RequestClose event. The close button
 * raises that event with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.Helper;
using Pos_dk.Models.Restaurant;

namespace Pos_dk.View.HelperView.Restaurant
{
    public partial class SaleContainerView : UserControl
    {
        public event EventHandler<bool?> RequestClose;
        public SaleContainerViewModel ViewModel => (SaleContainerViewModel)DataContext;

        public SaleContainerView()
        {
            InitializeComponent();
            Width = (double)GlobalInfo.CompanyInfo.Computer.ContainerWidth;
            Height = (double)GlobalInfo.CompanyInfo.Computer.ContainerHeight;
            Resources["ChoiceButtonWidth"] = (double)GlobalInfo.CompanyInfo.Computer.ContainerButtonWidth;
            Resources["ChoiceButtonMinHeight"] = (double)GlobalInfo.CompanyInfo.Computer.ContainerButtonMinHeight;
        }

        public void Reset(IEnumerable<ItemOptionRowModel> rows)
        {
            DataContext = new SaleContainerViewModel(rows, null);
            // The handler is attached to the view model just created, so close requests from an
            // older view model no longer reach this control.
            ViewModel.RequestClose += (_, result) => { RequestClose?.Invoke(this, result); };
        }

        private void CloseButton_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RequestClose?.Invoke(this, false);
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback as handled stops the window from shifting when a touch scroll
            // reaches its end.
            e.Handled = true;
        }

        /// <summary>
        /// A call with only rows binds to the one-argument overload, and both overloads then pass
        /// null for the modifiers.
        /// </summary>
        public void Reset(IEnumerable<ItemOptionRowModel> rows, IEnumerable<OrderItemModifierCopy> existingModifiers = null)
        {
            DataContext = new SaleContainerViewModel(rows, existingModifiers);
            ViewModel.RequestClose += (_, result) => { RequestClose?.Invoke(this, result); };
        }
    }
}
