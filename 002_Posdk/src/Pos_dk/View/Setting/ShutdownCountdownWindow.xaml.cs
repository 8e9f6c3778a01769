/*
 * Shows a 60-second countdown before forcing the computer to shut down. A DispatcherTimer started
 * on Loaded decrements the counter every second. At zero it disables Cancel, runs the shutdown
 * command and closes the window. The Closing handler refuses every close until the countdown end
 * or a Cancel click sets _allowWindowClose, and callers can read ShutdownCancelled afterwards to
 * learn which path was taken.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pos_dk.View.Setting
{
    public partial class ShutdownCountdownWindow : Window
    {
        private readonly DispatcherTimer _countdownTimer;
        private int _secondsRemaining;
        /// <summary>
        /// Read by the Closing handler; only the countdown end and Cancel set it to true.
        /// </summary>
        private bool _allowWindowClose;
        private bool _shutdownStarted;

        public bool ShutdownCancelled { get; private set; }

        public ShutdownCountdownWindow()
        {
            InitializeComponent();

            _secondsRemaining = 60;

            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
            };

            _countdownTimer.Tick += CountdownTimer_Tick;
            Loaded += ShutdownCountdownWindow_Loaded;
            Closing += ShutdownCountdownWindow_Closing;

            UpdateCountdownText();
        }

        private void ShutdownCountdownWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
            Focus();

            _countdownTimer.Start();
        }

        /// <summary>
        /// Starting from 60, the first tick shows 59 and the sixtieth tick reaches 0, so shutdown
        /// begins about 60 seconds after Loaded.
        /// </summary>
        private void CountdownTimer_Tick(object? sender, EventArgs e)
        {
            _secondsRemaining--;

            if (_secondsRemaining <= 0)
            {
                _secondsRemaining = 0;
                UpdateCountdownText();

                _countdownTimer.Stop();

                BtnCancel.IsEnabled = false;
                // Set before ShutdownComputer so a Cancel click arriving at this point is ignored.
                _shutdownStarted = true;
                _allowWindowClose = true;

                ShutdownComputer();
                Close();
            }
            else
            {
                UpdateCountdownText();
            }
        }

        private void UpdateCountdownText()
        {
            CountdownTextBlock.Text = _secondsRemaining.ToString();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_shutdownStarted)
            {
                return;
            }

            ShutdownCancelled = true;
            _allowWindowClose = true;

            _countdownTimer.Stop();

            Close();
        }

        private void ShutdownCountdownWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (!_allowWindowClose)
            {
                // The window blocks normal closing until the countdown has finished
                // or until the user chooses Cancel.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// /s shuts down, /f forces running applications to close and /t 0 removes the delay. If
        /// starting the process throws, the flags and the Cancel button are restored. The Close()
        /// that follows in the tick handler is then refused by Closing, and the window stays open
        /// at 0 with Cancel available.
        /// </summary>
        private void ShutdownComputer()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = "/s /f /t 0",
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                _shutdownStarted = false;
                _allowWindowClose = false;
                BtnCancel.IsEnabled = true;

                MessageBox.Show(
                    "The computer could not be shut down.\n\n" + ex.Message,
                    "Shutdown error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
