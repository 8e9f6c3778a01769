// Stand-in for Notifications.Wpf (toast notifications for WPF), which no package registry here serves:
// its Controls namespace, which a sale view names in a using line. No view hosts a NotificationArea, so
// NotificationManager shows every toast in its own window.
using System.Windows.Controls;

namespace Notifications.Wpf.Controls
{
    public class NotificationArea : Control
    {
    }
}
