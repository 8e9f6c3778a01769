// Stand-in for Notifications.Wpf (toast notifications for WPF), which no package registry here serves:
// the content of a standard toast, a title and a message coloured by its type.
namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error,
    }

    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }
    }
}
