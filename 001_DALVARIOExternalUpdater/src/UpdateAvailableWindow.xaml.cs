/*
 * Confirmation dialog whose buttons set ShouldUpdate and then close it; the caller reads the flag
 * after ShowDialog returns.
 */
using System.Windows;

namespace DALVARIO.ExternalUpdater
{
    public partial class UpdateAvailableWindow : Window
    {
        /// <summary>
        /// Stays false if the window is closed without either button.
        /// </summary>
        public bool ShouldUpdate { get; private set; }

        public UpdateAvailableWindow(string mode)
        {
            InitializeComponent();
            
            // "auto" gets the new-version wording, and any other mode gets the generic question.
            MessageText.Text = mode == "auto"
                ? "A new version is available.\n\nDo you want to update now?"
                : "Do you want to download and install the latest version?";
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            ShouldUpdate = true;
            Close();
        }

        private void Later_Click(object sender, RoutedEventArgs e)
        {
            ShouldUpdate = false;
            Close();
        }
    }
}
