/*
 * Attached property that, when set to true on a DataGrid, copies the text of a clicked cell to the
 * clipboard. Changing the property adds or removes a handler for the preview left-button press.
 * The handler walks up the visual tree from the click source to find the cell, ignores clicks
 * inside a Button, and then searches down the cell for text to copy. The handler never sets
 * e.Handled, so selection and editing still proceed, and any exception during the lookup or the
 * copy is swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pos_dk.Helper.DataGridHelper
{
    public static class DataGridCopyBehavior
    {
        /// <summary>
        /// The default is false. The change callback runs only when the value actually changes, so
        /// setting true twice on the same grid does not attach the handler twice.
        /// </summary>
        public static readonly DependencyProperty EnableCopyOnTapProperty =
        DependencyProperty.RegisterAttached(
            "EnableCopyOnTap",
            typeof(bool),
            typeof(DataGridCopyBehavior),
            new PropertyMetadata(false, OnEnableCopyOnTapChanged));

        public static void SetEnableCopyOnTap(DependencyObject element, bool value)
        {
            element.SetValue(EnableCopyOnTapProperty, value);
        }

        public static bool GetEnableCopyOnTap(DependencyObject element)
        {
            return (bool)element.GetValue(EnableCopyOnTapProperty);
        }

        /// <summary>
        /// Attaching the property to anything other than a DataGrid has no effect.
        /// </summary>
        private static void OnEnableCopyOnTapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid dataGrid))
                return;

            if ((bool)e.NewValue)
            {
                dataGrid.PreviewMouseLeftButtonDown += DataGrid_PreviewMouseLeftButtonDown;
            }
            else
            {
                dataGrid.PreviewMouseLeftButtonDown -= DataGrid_PreviewMouseLeftButtonDown;
            }
        }

        private static void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var originalSource = e.OriginalSource as DependencyObject;
                // A click on a button, or on anything nested inside one, returns before any copy,
                // so buttons in cell templates keep their own behaviour.
                if (FindParent<Button>(originalSource) != null) return;

                var cell = FindParent<DataGridCell>(originalSource);
                if (cell == null) return;

                // Get the content value directly
                string cellValue = GetCellText(cell);
                // Empty or whitespace-only text leaves the clipboard unchanged.
                if (!string.IsNullOrWhiteSpace(cellValue))
                {
                    Clipboard.SetText(cellValue);
                }
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// Returns the first match in this order: a TextBlock, a TextBox, the Content of a
        /// ContentPresenter, and finally the cell's own Content. It returns null when none of these
        /// is found.
        /// </summary>
        private static string GetCellText(DataGridCell cell)
        {
            // Runs a layout pass so the cell's visual children exist before the tree is searched.
            cell.UpdateLayout();

            // The search is depth-first, so in a cell with several TextBlocks only the first one
            // in child order is copied.
            var textBlock = FindChild<TextBlock>(cell);
            if (textBlock != null) return textBlock.Text;

            var textBox = FindChild<TextBox>(cell);
            if (textBox != null) return textBox.Text;

            var presenter = FindChild<ContentPresenter>(cell);
            if (presenter?.Content != null) return presenter.Content.ToString();

            return cell.Content?.ToString();
        }

        /// <summary>
        /// Pre-order, depth-first search of the visual children. It returns the first match, or
        /// null when no descendant has type T.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result) return result;

                var descendant = FindChild<T>(child);
                if (descendant != null) return descendant;
            }
            return null;
        }

        /// <summary>
        /// Checks the starting element itself before walking up through its parents. A null start,
        /// or reaching the root without a match, returns null.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T parent) return parent;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
    }
}
