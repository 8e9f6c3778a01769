// Stand-in for Notifications.Wpf (toast notifications for WPF), which no package registry here serves:
// a place in a window for toasts. NotificationManager.Show with an areaName equal to this control's Name
// stacks the toast here instead of in a toast window.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Notifications.Wpf.Controls
{
    public class NotificationArea : Control
    {
        internal static readonly List<NotificationArea> LoadedAreas = new List<NotificationArea>();

        private readonly StackPanel _panel = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };

        public NotificationArea()
        {
            AddVisualChild(_panel);
            Loaded += (s, e) => { if (!LoadedAreas.Contains(this)) LoadedAreas.Add(this); };
            Unloaded += (s, e) => LoadedAreas.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _panel;

        protected override Size MeasureOverride(Size constraint)
        {
            _panel.Measure(constraint);
            return _panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        internal void Add(FrameworkElement toast) => _panel.Children.Add(toast);

        internal void Remove(FrameworkElement toast) => _panel.Children.Remove(toast);
    }
}
