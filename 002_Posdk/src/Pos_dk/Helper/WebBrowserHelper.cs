/*
 * Lets XAML bind an HTML string to a WebBrowser through the attached Body property; each change to
 * a non-blank value is rendered with NavigateToString.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.Helper;

public class WebBrowserHelper
{
    public static readonly DependencyProperty BodyProperty =
        DependencyProperty.RegisterAttached("Body", typeof(string), typeof(WebBrowserHelper),
            new PropertyMetadata(OnBodyChanged));

    public static string GetBody(DependencyObject dependencyObject)
    {
        return (string)dependencyObject.GetValue(BodyProperty);
    }

    public static void SetBody(DependencyObject dependencyObject, string body)
    {
        dependencyObject.SetValue(BodyProperty, body);
    }

    /// <summary>
    /// The target must be a WebBrowser because of the cast. A null, empty or whitespace value
    /// leaves the current page showing and does not clear it.
    /// </summary>
    private static void OnBodyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var webBrowser = (WebBrowser)d;
        if (!string.IsNullOrWhiteSpace(e.NewValue?.ToString() ?? "")) webBrowser.NavigateToString((string)e.NewValue);
    }
}
