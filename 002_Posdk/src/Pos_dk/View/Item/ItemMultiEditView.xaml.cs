/*
 * Applies one set of changes to several items at once. On first load it fills the selectable
 * option lists for containers, installed printers and computers. On save, only the categories
 * whose checkbox is ticked are applied to each item in turn. Displays and printers are replaced
 * wholesale, container links are synced by difference, and the chosen colours go onto every touch
 * line of the item. After every item succeeds, the cached SaleView is dropped, an item-list
 * refresh is sent and SaveClicked is raised. MultiEditOption is the bindable row with a selection
 * flag behind each option list.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Restaurant;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.Item
{
    public partial class ItemMultiEditView : UserControl
    {
        private readonly List<int> _itemIds;
        /// <summary>
        /// Guards against reloading options, since WPF can raise Loaded more than once when the
        /// control is re-attached.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Remembers which colour button opened the picker; its Tag decides which colour the picked
        /// value fills.
        /// </summary>
        private Button _currentColorButton;
        /// <summary>
        /// Stays null until a colour is picked; save treats null as "not chosen".
        /// </summary>
        private string _textColor;
        private string _bgColor;
        private readonly GetData _getData = new();
        private readonly AddData _addData = new();
        private readonly UpdateData _updateData = new();
        private readonly DeleteData _deleteData = new();

        public event EventHandler SaveClicked;
        public event EventHandler CloseClicked;

        public ItemMultiEditView(List<int> itemIds)
        {
            InitializeComponent();
            _itemIds = itemIds;
            // Binding source for the option collections below.
            DataContext = this;
            TitleText.Text = $"Edit {itemIds.Count} items";

            Loaded += async (_, _) =>
            {
                if (_loaded) return;
                _loaded = true;
                await LoadOptionsAsync();
            };
        }

        public ObservableCollection<MultiEditOption> Containers { get; } = new();
        public ObservableCollection<MultiEditOption> Printers { get; } = new();
        public ObservableCollection<MultiEditOption> Displays { get; } = new();

        private async Task LoadOptionsAsync()
        {
            try
            {
                foreach (ContainerDto c in await _getData.ContainerAsync(""))
                    Containers.Add(new MultiEditOption(c.Name, c.Id));

                // Printers have no numeric id, so they get 0 and are identified by name when
                // saving.
                foreach (string p in PrinterSettings.InstalledPrinters)
                    Printers.Add(new MultiEditOption(p, 0));

                foreach (ComputerModel comp in await _getData.ComputersAsync())
                    Displays.Add(new MultiEditOption(comp.Name, comp.Id));
            }
            catch (Exception ex)
            {
                // A failure here stops loading, so lists filled before the error keep their
                // entries and later ones stay empty.
                GlobalInfo.WriteLog("LoadOptionsAsync", "ItemMultiEditView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }

        private void PickColor_Click(object sender, RoutedEventArgs e)
        {
            _currentColorButton = sender as Button;
            gridColor.Visibility = Visibility.Visible;
        }

        private void CloseColor_Click(object sender, RoutedEventArgs e)
        {
            gridColor.Visibility = Visibility.Collapsed;
        }

        private void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e)
        {
            gridColor.Visibility = Visibility.Collapsed;
            Color color = ColorPickerControl.ColorPicker.Color;
            // Fully transparent white is stored as the word "Transparent"; e.g. "#00FFFFFF"
            // becomes "Transparent", while "#FF112233" is kept as is.
            string value = color.ToString() == "#00FFFFFF" ? "Transparent" : color.ToString();
            var brush = new SolidColorBrush(color);

            // Any button other than one tagged "textColor", including a null one, sets the
            // background colour.
            if (_currentColorButton?.Tag?.ToString() == "textColor")
            {
                _textColor = value;
                btnTextColor.Background = brush;
            }
            else
            {
                _bgColor = value;
                btnBgColor.Background = brush;
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            ErrorSatus.Text = string.Empty;

            bool changeContainers = cbContainers.IsChecked == true;
            bool changeText = cbTextColor.IsChecked == true;
            bool changeBg = cbBgColor.IsChecked == true;
            bool changePrinters = cbPrinters.IsChecked == true;
            bool changeDisplays = cbDisplays.IsChecked == true;

            // With nothing ticked there is nothing to save, so the user is told instead.
            if (!(changeContainers || changeText || changeBg || changePrinters || changeDisplays))
            {
                ErrorSatus.Text = "Tick what you want to change";
                return;
            }
            // A ticked colour needs a colour picked in this session, since no default is supplied.
            if (changeText && _textColor == null) { ErrorSatus.Text = "Choose a text color"; return; }
            if (changeBg && _bgColor == null) { ErrorSatus.Text = "Choose a background color"; return; }

            // Selections won't change across items, so compute once outside the loop
            var wantedContainers = Containers.Where(x => x.IsSelected).Select(x => x.Id).ToHashSet();
            var wantedPrinters = Printers.Where(x => x.IsSelected).Select(x => x.Name).ToList();
            var wantedDisplays = Displays.Where(x => x.IsSelected).Select(x => x.Id).ToList();

            // Kept open for the whole loop; the finally block closes it on success or error.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            try
            {
                // Items are processed one call at a time; an exception stops the loop, leaving
                // earlier items changed and later ones untouched.
                foreach (int itemId in _itemIds)
                {
                    if (changeDisplays)
                    {
                        // Delete-then-add replaces the whole set, so ticking displays with none
                        // selected clears the item's displays.
                        await _deleteData.ItemKitchenDisplayAsync(itemId);
                        foreach (int compId in wantedDisplays)
                            await _addData.ItemKitchenDisplayAsync(itemId, compId);
                    }

                    if (changePrinters)
                    {
                        await _deleteData.ItemKitchenPrinterAsync(itemId);
                        foreach (string printer in wantedPrinters)
                            await _addData.ItemKitchenPrinterAsync(itemId, printer);
                    }

                    if (changeContainers)
                    {
                        // Containers are synced by difference rather than replaced: existing {1,2}
                        // and wanted {2,3} deletes the link to 1, adds 3, and keeps the row for 2
                        // untouched.
                        var existing = await _getData.ItemContainerAsync(itemId);
                        foreach (var link in existing.Where(x => !wantedContainers.Contains(x.ContainerId)))
                            await _deleteData.ItemContainerAsync(link.Id);

                        var existingIds = existing.Select(x => x.ContainerId).ToHashSet();
                        // New links are sent with Id 0 and Queue 0.
                        foreach (int contId in wantedContainers.Where(x => !existingIds.Contains(x)))
                            await _addData.ItemContainerAsync(new ItemContainerLinkDto
                            {
                                Id = 0,
                                ItemId = itemId,
                                ContainerId = contId,
                                Queue = 0
                            });
                    }

                    if (changeText || changeBg)
                    {
                        // Colours apply to every touch line that shows this item.
                        var lines = await _getData.TouchLineByItemIdAsync(itemId);
                        foreach (TouchLineModel line in lines)
                        {
                            if (changeText) await _updateData.TouchLineTextColorAsync(line.Id, _textColor);
                            if (changeBg) await _updateData.TouchLine_BackgroundColorAsync(line.Id, _bgColor);
                        }
                    }
                }

                // Runs only after all items are saved; dropping the cached SaleView lets it be
                // rebuilt with the new settings.
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                Messenger.Send<string>("RefreshItemList", null);
                SaveClicked?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "ItemMultiEditView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
            finally
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Selectable option row; Name and Id are fixed at construction and only IsSelected changes.
    /// </summary>
    public class MultiEditOption : INotifyPropertyChanged
    {
        private bool _isSelected;

        public MultiEditOption(string name, int id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }
        public int Id { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the same value raises no notification.
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
