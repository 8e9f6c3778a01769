/*
 * A self-bound progress dialog that shows a title, a message, a percentage and an elapsed-time
 * line. UpdateProgress and Complete run their changes through the application dispatcher, so
 * background work can call them. The constructor never starts the stopwatch, so Reset must run
 * first or the elapsed seconds stay at 0. Setting ProgressValue also rewrites ProgressText, which
 * keeps the bar and its label in step.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Pos_dk.View
{
    public partial class DialogBoxProgressBarWithTimer : UserControl, INotifyPropertyChanged
    {
        private int _progressValue;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private string _progressText = "0%";
        private string _title = "";
        private string _message = "";

        private string _timerText = "";

        public DialogBoxProgressBarWithTimer()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bindings resolve against these properties, and each
            // setter raises PropertyChanged so the view refreshes.
            this.DataContext = this;

            Title = "Preparing your system";
            Message = "Please wait while we update database and services.";
            ProgressValue = 0;
            TimerText = "Starting...";
        }

        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                // For example, a value of 42 gives "42%".
                ProgressText = $"{value}%";
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public string ProgressText
        {
            get => _progressText;
            set { _progressText = value; OnPropertyChanged(); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged(); }
        }

        public string TimerText
        {
            get => _timerText;
            set { _timerText = value; OnPropertyChanged(); }
        }

        public void Reset()
        {
            _stopwatch.Restart();
            ProgressValue = 0;
            ProgressText = "0%";
            TimerText = "Starting...";
            Title = "Preparing your system";
            Message = "Please wait while we update database and services.";
        }

        public void UpdateProgress(int value)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Clamps the value to 0..100, so 130 shows as 100 and -5 shows as 0.
                ProgressValue = Math.Max(0, Math.Min(100, value));
                // The cast truncates, so 2.9 elapsed seconds shows as 2.
                int seconds = (int)_stopwatch.Elapsed.TotalSeconds;
                TimerText = $"Working... {seconds} seconds elapsed";
            });
        }

        public void Complete()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgressValue = 100;
                Title = "Update completed";
                Message = "Everything is ready. Starting application...";
                TimerText = "Completed successfully";
                // The stopwatch stops after the final texts are set; Reset restarts it from zero.
                _stopwatch.Stop();
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
