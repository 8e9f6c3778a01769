// Stand-in for Notifications.Wpf (toast notifications for WPF), which no package registry here serves.
// Show puts the content (a NotificationContent drawn as a coloured card, or an element as it is) in a
// small borderless topmost window at the bottom right of the screen, stacked above toasts still open;
// no view hosts a NotificationArea, so areaName finds none and every toast takes that window. A toast
// closes when clicked (after onClick) or when its time runs out (5 seconds unless given).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public class NotificationManager
    {
        private static readonly TimeSpan DefaultExpiration = TimeSpan.FromSeconds(5);
        private static readonly List<Window> OpenToastWindows = new List<Window>();

        /// <summary>
        /// areaName is never read, so even a hosted NotificationArea would be passed over, unlike
        /// the library, which looks up the area of that name and only falls back to a window of its
        /// own when none is found.
        /// </summary>
        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null, Action onClick = null)
        {
            var toast = new Border
            {
                Margin = new Thickness(4),
                Cursor = Cursors.Hand,
                Child = content as UIElement ?? BuildContent(content)
            };
            var window = OpenWindow(toast);

            var closed = false;
            var timer = new DispatcherTimer { Interval = expirationTime ?? DefaultExpiration };
            void Close()
            {
                if (closed)
                    return;
                closed = true;
                timer.Stop();
                OpenToastWindows.Remove(window);
                window.Close();
            }

            timer.Tick += (s, e) => Close();
            toast.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                Close();
            };
            timer.Start();
        }

        private static UIElement BuildContent(object content)
        {
            // Content that is neither a UIElement nor a NotificationContent, a plain string for
            // one, throws InvalidCastException here, whereas the library shows any content object
            // in its toast.
            var notification = (NotificationContent)content;

            Color background;
            switch (notification.Type)
            {
                case NotificationType.Success:
                    background = Color.FromRgb(0x2E, 0x7D, 0x32);
                    break;
                case NotificationType.Warning:
                    background = Color.FromRgb(0xEF, 0x6C, 0x00);
                    break;
                case NotificationType.Error:
                    background = Color.FromRgb(0xC6, 0x28, 0x28);
                    break;
                default:
                    background = Color.FromRgb(0x15, 0x65, 0xC0);
                    break;
            }

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold, FontSize = 14, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = notification.Message, FontSize = 12, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) });
            return new Border
            {
                Width = 350,
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(background),
                Child = panel
            };
        }

        private static Window OpenWindow(UIElement toast)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = toast
            };

            var workArea = SystemParameters.WorkArea;
            var bottom = OpenToastWindows.Count == 0 ? workArea.Bottom : OpenToastWindows.Min(w => w.Top);
            window.Left = workArea.Right;
            window.Top = bottom;
            window.Loaded += (s, e) =>
            {
                window.Left = workArea.Right - window.ActualWidth - 8;
                window.Top = bottom - window.ActualHeight - 8;
            };
            OpenToastWindows.Add(window);
            window.Show();
            return window;
        }
    }
}
