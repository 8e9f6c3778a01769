/*
 * Shows function lines in a grid and saves only their Show flag. LoadData replaces the collection
 * with everything the repository returns. Save sends Id and Show for every line, changed or not,
 * then reports success, and Refresh reloads, which drops unsaved toggles.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Setting.DalvarioAdmin
{
    public partial class FunctionLinesView : UserControl
    {
        private readonly GetData _getData;
        private readonly UpdateData _updateData;

        private readonly ObservableCollection<FunctionLineModel> _functionLines =
      new ObservableCollection<FunctionLineModel>();

        public FunctionLinesView()
        {
            InitializeComponent();

            _getData = new GetData();
            _updateData = new UpdateData();

            dgFunctionLines.ItemsSource = _functionLines;
            Loaded += FunctionLinesControl_Loaded;
        }

        private async void FunctionLinesControl_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // Clearing before the fetch leaves the grid empty when the fetch throws.
                _functionLines.Clear();

                List<FunctionLineModel> functionLines = await _getData.FunctionLineGetAllAsync();
                _functionLines.AddRange(functionLines);
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error loading data:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// SaveChanges is async void, so this handler returns before the writes finish; errors are
        /// caught and shown inside SaveChanges.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
        }

        private async void SaveChanges()
        {
            try
            {
                // Every row is written in grid order regardless of edits. A failure stops the loop
                // with earlier rows already saved and shows the error instead of the success
                // message.
                foreach (var line in _functionLines)
                {
                    await _updateData.FunctionLineAsync(line.Id, line.Show);
                }

                new MessageBoxCustom(
                    "Changes saved successfully.",
                    MessageType.Info,
                    MessageButtons.Ok).ShowDialog();
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(
                    $"Error saving data:\n{ex.Message}",
                    MessageType.Error,
                    MessageButtons.Ok).ShowDialog();
            }
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadData();
        }
    }
}
