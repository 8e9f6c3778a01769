/*
 * This window lists log entries and shows the selected entry's Data as a JSON tree built by
 * JsonNodeFactory.ParseJson. The constructor binds the list and selects the first entry, so the
 * selection handler can fill the title and tree. LoadJson replaces the tree directly and leaves
 * the list selection as it was.
 */
using System.Collections.Generic;
using System.Windows;
using Pos_dk.Models;

namespace Pos_dk.View.HelperView
{
    /// <summary>
    /// Shows log entries together with the JSON payload as an expandable tree.
    /// </summary>
    public partial class LogJsonNodeView : Window
    {
        private IList<LogModel> _entries;


        public LogJsonNodeView(IList<LogModel> entries)
        {
            InitializeComponent();

            // A null argument becomes an empty list, so the Count check and the binding still
            // work.
            _entries = entries ?? new List<LogModel>();
            this.LogsListBox.ItemsSource = _entries;

            if (_entries.Count > 0)
            {
                this.LogsListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads a JSON string into the tree view.
        /// </summary>
        public void LoadJson(string json)
        {
            this.JsonTree.ItemsSource = JsonNodeFactory.ParseJson(json);
        }

        private void LogsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LogModel selectedEntry = this.LogsListBox.SelectedItem as LogModel;

            // The selected item is null when the selection is cleared or the list is empty. In
            // that case the tree is emptied and the prompt is shown.
            if (selectedEntry == null)
            {
                this.JsonTree.ItemsSource = null;
                this.SelectedTitleText.Text = "Select a log on the left...";
                return;
            }

            // The title joins the Id, function, computer and user with dashes, then adds Created
            // as day-month-year with 24-hour time.
            this.SelectedTitleText.Text = $"Log: {selectedEntry.Id} - {selectedEntry.FunctionName} - {selectedEntry.ComputerName} - {selectedEntry.UserName} {selectedEntry.Created.ToString("dd-MM-yyyy HH:mm")}";
            this.JsonTree.ItemsSource = JsonNodeFactory.ParseJson(selectedEntry.Data);
        }
    }
}
