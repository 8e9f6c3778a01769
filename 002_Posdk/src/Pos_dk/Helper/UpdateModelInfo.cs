/*
 * Shared screen helpers: extension methods and visual-tree searches in LinqUpdates, a text prompt
 * shown in a MaterialDesign DialogHost, and a ListView behavior that scrolls to newly added rows.
 * It also holds an ObservableCollection that re-raises item property changes as collection
 * changes, and an attached property that hides GridView columns by setting their width to zero.
 * The only shared state is the static width store in GridViewColumnVisibilityManager.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Threading.Tasks;


namespace Pos_dk.Helper;

public static class LinqUpdates
{
    // Custom extension method for IEnumerable<T>
    public static void Update<T>(this IEnumerable<T> source, Action<T> action)
    {
        // Runs the action immediately on every item, in enumeration order, unlike deferred LINQ
        // operators; it returns nothing, so its effect comes only through the items themselves.
        foreach (T item in source)
        {
            // Perform some operation on each item (you can customize this)
            action.Invoke(item);
        }
    }

    /// <summary>
    /// Gives the first open window of type T from Application.Current.Windows through the out
    /// parameter, or null when no such window is open.
    /// </summary>
    public static bool IsWindowOpen<T>(out T existingWindow) where T : Window
    {
        existingWindow = Application
                             .Current
                             .Windows
                             .OfType<T>()
                             .FirstOrDefault();

        return existingWindow != null;
    }

    /// <summary>
    /// True only for one or more digits with no sign, space, decimal point or separator: "12"
    /// passes, while "-1", "1.5" and "" fail. In .NET, \d also matches non-ASCII Unicode digits.
    /// </summary>
    public static bool IsNumeric(this string input)
    {
        return !string.IsNullOrEmpty(input) && Regex.IsMatch(input, @"^\d+$");
    }

    /// <summary>
    /// Searches the visual tree below parent depth-first and returns the first descendant of type
    /// T, or null; parent itself is never tested. Elements that have not been rendered yet have no
    /// visual children, so they are not found.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
    {
        if (parent == null) return null;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is T tChild) return tChild;

            var result = FindChild<T>(child);
            if (result != null) return result;
        }

        return null;
    }

    /// <summary>
    /// Finds the grid's header presenter, then compares the Column of each generated header
    /// container with the given column. Headers with no generated container, or a grid with no
    /// header presenter, give null.
    /// </summary>
    public static DataGridColumnHeader GetHeaderFromColumn(DataGrid dataGrid, DataGridColumn column)
    {
        if (dataGrid == null || column == null) return null;

        var columnHeaderPresenter = FindVisualChild<DataGridColumnHeadersPresenter>(dataGrid);
        if (columnHeaderPresenter != null)
        {
            for (var i = 0; i < columnHeaderPresenter.Items.Count; i++)
            {
                var header =
                    columnHeaderPresenter.ItemContainerGenerator.ContainerFromIndex(i) as DataGridColumnHeader;
                if (header != null && header.Column == column) return header;
            }
        }

        return null;
    }

    /// <summary>
    /// Same depth-first search as FindChild, but without the null check on parent.
    /// </summary>
    private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T tChild) return tChild;

            var result = FindVisualChild<T>(child);
            if (result != null) return result;
        }

        return null;
    }

    /// <summary>
    /// Walks the visual tree depth-first and returns the first FrameworkElement whose Name equals
    /// name exactly (case-sensitive); parent itself is never tested.
    /// </summary>
    public static FrameworkElement FindElementByName(DependencyObject parent, string name)
    {
        if (parent == null) return null;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement { Name: var elementName } &&
                elementName == name)
                return (FrameworkElement)child;

            var result = FindElementByName(child, name);
            if (result != null)
                return result;
        }

        return null;
    }


    /// <summary>
    /// Nested inside LinqUpdates, so callers reach it as LinqUpdates.DialogService.
    /// </summary>
    public static class DialogService
    {
        /// Returns the typed text (maybe empty) or null if user presses Cancel / Esc.
        public static async Task<string> PromptAsync(
                string title, string label, string currentValue, string dialogId = "RootDialog")
        {
            // ── build the view-model + view ────────────────────────────────────────
            var vm = new Pos_dk.View.HelperView.PromptDialogView.PromptDialogVm(title, label, currentValue ?? "");
            // The dialogId must match the Identifier of a DialogHost in an open window. Only the
            // close result equal to the string "OK" returns vm.Value; any other close result
            // returns null.
            var view = new Pos_dk.View.HelperView.PromptDialogView() { DataContext = vm };

            // ── show dialog inside our DialogHost ──────────────────────────────────
            var dialogResult =
                await MaterialDesignThemes.Wpf.DialogHost.Show(view, dialogId);

            // ── return value (null ⇒ user hit Cancel or Esc) ──────────────────────
            return Equals(dialogResult, "OK") ? vm.Value : null;
        }
    }
}


/// <summary>
/// Hooks the ListView's source collection when attached and unhooks it when detached. A source set
/// after attaching, or one that does not raise CollectionChanged, is never watched.
/// </summary>
public class AutoScrollToLastItemBehavior : System.Windows.Interactivity.Behavior<ListView>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject.Items.SourceCollection is INotifyCollectionChanged collection)
            collection.CollectionChanged += collection_CollectionChanged;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        if (AssociatedObject.Items.SourceCollection is INotifyCollectionChanged collection)
            collection.CollectionChanged -= collection_CollectionChanged;
    }

    private void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // only auto scroll when adding a new
        if (e.Action == NotifyCollectionChangedAction.Add) ScrollToLastItem();
    }

    /// <summary>
    /// Scrolls to the last item of the ListView's Items view, which is the new row only when
    /// sorting or filtering has not placed it elsewhere; an empty view is left alone.
    /// </summary>
    private void ScrollToLastItem()
    {
        var collection = AssociatedObject.Items;
        var count = collection.Count;
        if (count > 0)
        {
            var item = collection[count - 1];
            AssociatedObject.ScrollIntoView(item);
        }
    }
}

/// <summary>
///     The Simple way to create an ObservableCollection that automatically updates property changes...
/// </summary>
public sealed class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
{
    /// <summary>
    /// Subscribes to its own CollectionChanged, so every item added later, including the items
    /// added by the second constructor, gets a PropertyChanged handler.
    /// </summary>
    public TrulyObservableCollection()
    {
        CollectionChanged += FullObservableCollectionCollectionChanged;
    }

    public TrulyObservableCollection(IEnumerable<T> pItems) : this()
    {
        foreach (var item in pItems) Add(item);
    }

    protected override void ClearItems()
    {
        foreach (INotifyPropertyChanged item in Items) item.PropertyChanged -= ItemPropertyChanged;
        base.ClearItems();
    }

    private void FullObservableCollectionCollectionChanged(object sender,
        NotifyCollectionChangedEventArgs e)
    {
        // Added items gain the handler and removed items lose it, so an item taken out through a
        // remove raises nothing here afterwards.
        if (e.NewItems != null)
            foreach (INotifyPropertyChanged item in e.NewItems)
                item.PropertyChanged += ItemPropertyChanged;
        if (e.OldItems != null)
            foreach (INotifyPropertyChanged item in e.OldItems)
                item.PropertyChanged -= ItemPropertyChanged;
    }

    /// <summary>
    /// Any property change on an item is re-raised as a Replace of that item with itself at its
    /// current index. For example, a change on the third item raises Replace at index 2, so
    /// CollectionChanged listeners see the row change. Exceptions thrown by those listeners are
    /// logged, not rethrown.
    /// </summary>
    private void ItemPropertyChanged(object from, PropertyChangedEventArgs e)
    {
        try
        {
            var args =
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, from, from,
                    IndexOf((T)from));
            OnCollectionChanged(args);
        }
        catch (Exception ex)
        {
            GlobalInfo.WriteLog("ItemPropertyChanged", "TrulyObservableCollection", ex.Message);
        }
    }
}

/// <summary>
/// Widths are kept in one static dictionary keyed by column and shared by every GridView in the
/// app.
/// </summary>
public class GridViewColumnVisibilityManager
{
    // Gizlenen sütunların orijinal genişliklerini takip etmek için bir Dictionary
    private static Dictionary<GridViewColumn, double> originalColumnWidths = new();

    public static readonly DependencyProperty IsVisibleProperty =
        DependencyProperty.RegisterAttached(
            "IsVisible",
            typeof(bool),
            typeof(GridViewColumnVisibilityManager),
            new UIPropertyMetadata(true, OnIsVisibleChanged));

    public static bool GetIsVisible(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsVisibleProperty);
    }

    public static void SetIsVisible(DependencyObject obj, bool value)
    {
        obj.SetValue(IsVisibleProperty, value);
    }


    /// <summary>
    /// Hiding saves the current width, where Auto is stored as NaN, and then sets the width to 0.
    /// Showing restores the saved width only if the width is still 0, so a width set while the
    /// column was hidden is kept. Because the default is true, the first call happens when a column
    /// is set to false.
    /// </summary>
    private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GridViewColumn column)
            return;

        if (!GetIsVisible(column))
        {
            // Orijinal genişliği kaydet
            originalColumnWidths[column] = column.Width;
            column.Width = 0;
        }
        else
        {
            // Orijinal genişliği geri yükle
            if (column.Width == 0) column.Width = originalColumnWidths[column];
        }
    }
}
