/*
 * Attached Body property for putting an HTML string into a WebView2. Each change of Body waits for
 * the control's core to be ready and then shows the string as a page.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Windows;

namespace Pos_dk.Helper
{
    public class WebView2Helper
    {
        public static string GetBody(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(BodyProperty);
        }

        public static void SetBody(DependencyObject dependencyObject, string body)
        {
            dependencyObject.SetValue(BodyProperty, body);
        }

        public static readonly DependencyProperty BodyProperty = DependencyProperty.RegisterAttached("Body", typeof(string), typeof(WebView2Helper), new PropertyMetadata(OnBodyChanged));

        private static async void OnBodyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if Body is set on anything other than a WebView2.
            var webView = (WebView2)d;
            string html = e.NewValue?.ToString() ?? "";

            // A null or blank Body still navigates, to an empty html document.
            if (string.IsNullOrWhiteSpace(html))
                html = "<html></html>";

            // Being async void, an initialization failure surfaces on the dispatcher, not in the
            // code that set Body.
            await webView.EnsureCoreWebView2Async();
            webView.CoreWebView2.NavigateToString(html);
        }
    }
}
