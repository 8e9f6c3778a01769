// Stand-in for MaterialDesignThemes' TimePicker (Material Design in XAML), which no package registry here
// serves: a text box holding the time as text (HH:mm with Is24Hours, else h:mm tt) kept in step with
// SelectedTime (its date part is today's date when typed).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class TimePicker : TextBox
    {
        private bool _syncing;

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public DateTime? SelectedTime
        {
            get => (DateTime?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        public bool Is24Hours { get; set; }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimePicker)d).WriteText();
        }

        private void WriteText()
        {
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                var time = SelectedTime;
                Text = time == null
                    ? string.Empty
                    : time.Value.ToString(Is24Hours ? "HH:mm" : "h:mm tt", CultureInfo.CurrentCulture);
            }
            finally
            {
                _syncing = false;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_syncing)
                return;

            DateTime? time = null;
            var text = Text?.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                if (TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out var span) && span >= TimeSpan.Zero && span < TimeSpan.FromDays(1))
                    time = DateTime.Today.Add(span);
                else if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var parsed))
                    time = DateTime.Today.Add(parsed.TimeOfDay);
                else
                    return; // half-typed text: keep the last valid time
            }

            _syncing = true;
            try
            {
                SelectedTime = time;
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}
