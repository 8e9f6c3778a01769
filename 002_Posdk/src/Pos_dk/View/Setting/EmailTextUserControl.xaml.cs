/*
 * Hosts a rich-text editor for email templates. The constructor loads the template list and starts
 * WebView2, which shows an inline page running the Quill editor. When the page sends its ready
 * message, and again whenever SelectedEmailText changes, the subject goes into SubjectTextBox and
 * the body HTML is pushed into Quill through window.setHtml. Saving reads the edited HTML back
 * through window.getHtml and stores it with the template's id and subject via UpdateData. The list
 * is then reloaded, which also refreshes GlobalInfo.EmailTexts.
 */
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Setting
{
    public partial class EmailTextUserControl : UserControl, INotifyPropertyChanged
    {
        private bool _editorReady = false;

        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private EmailTextModel selectedEmailText;
        private List<EmailTextModel> emailTexts;

        public EmailTextUserControl()
        {
            InitializeComponent();

            _getData = new GetData();
            _updateData = new UpdateData();

            // Not awaited, so the constructor carries on while WebView2 starts; the page reports
            // back through a web message once its content has loaded.
            InitializeEditorAsync();

            selectedEmailText = new EmailTextModel()
;
            emailTexts = new List<EmailTextModel>();
            GetData();
            this.DataContext = this;
        }

        /// <summary>
        /// Replaces the bound list with a fresh read and shares it through GlobalInfo.EmailTexts;
        /// BtnUpdate_Click calls this again after saving.
        /// </summary>
        async Task GetData()
        {
            EmailTexts = await _getData.EmailTextsAsync();
            GlobalInfo.EmailTexts = EmailTexts;
        }

        public EmailTextModel SelectedEmailText
        {
            get => selectedEmailText;
            set
            {
                selectedEmailText = value;

                // Every selection change rewrites both the subject box and the editor body,
                // replacing whatever was being edited before.
                LoadCurrentTemplateIntoEditor();

                OnPropertyChanged(nameof(SelectedEmailText));
            }
        }

        public List<EmailTextModel> EmailTexts
        {
            get => emailTexts;
            set
            {
                emailTexts = value;
                OnPropertyChanged(nameof(EmailTexts));

            }
        }


        public new event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void InitializeEditorAsync()
        {
            // CoreWebView2 does not exist until this completes, so NavigateToString must come
            // after it.
            await EditorWebView.EnsureCoreWebView2Async();

            var html = GetQuillHostHtml();
            EditorWebView.NavigateToString(html);
        }

        /// <summary>
        /// The page binds a toolbar (header, bold, italic, underline, link, lists, indent, clean)
        /// to Quill and defines the two global functions the C# side calls: setHtml converts HTML
        /// into Quill content silently, and getHtml returns the editor div's innerHTML.
        /// </summary>
        private string GetQuillHostHtml()
        {
            var sb = new StringBuilder();
            sb.Append(@"
<!DOCTYPE html>
<html>
<head>
  <meta charset='utf-8'>
  <meta name='viewport' content='width=device-width, initial-scale=1'>
  <link href='https://cdn.jsdelivr.net/npm/quill@1.3.7/dist/quill.snow.css' rel='stylesheet'>
  <style>
    body { margin:0; font-family: Arial, Helvetica, sans-serif; }
    #toolbar { border-bottom: 1px solid #ddd; }
    #editor { height: calc(100vh - 60px); padding: 16px; }
    .ql-container { font-size:14px; }
  </style>
</head>
<body>
  <div id='toolbar'>
    <span class='ql-formats'>
      <select class='ql-header'>
        <option selected></option>
        <option value='2'></option>
        <option value='3'></option>
      </select>
      <button class='ql-bold'></button>
      <button class='ql-italic'></button>
      <button class='ql-underline'></button>
      <button class='ql-link'></button>
    </span>
    <span class='ql-formats'>
      <button class='ql-list' value='ordered'></button>
      <button class='ql-list' value='bullet'></button>
      <button class='ql-indent' value='-1'></button>
      <button class='ql-indent' value='+1'></button>
    </span>
    <span class='ql-formats'>
      <button class='ql-clean'></button>
    </span>
  </div>
  <div id='editor'></div>

  <script src='https://cdn.jsdelivr.net/npm/quill@1.3.7/dist/quill.min.js'></script>
  <script>
    const quill = new Quill('#editor', {
      modules: { toolbar: '#toolbar' },
      theme: 'snow'
    });

    // Set and get HTML helpers
    window.setHtml = function (html) {
      const delta = quill.clipboard.convert(html || '');
      quill.setContents(delta, 'silent');
    }

    window.getHtml = function () {
      // Quill root div always contains HTML
      return document.querySelector('.ql-editor').innerHTML;
    }

    // Ready ping to WPF
    window.addEventListener('DOMContentLoaded', () => {
      chrome.webview.postMessage({ type: 'ready' });
    });
  </script>
</body>
</html>
");
            return sb.ToString();
        }

        private void EditorWebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Each completed navigation attaches the handler, and from then on messages posted by
            // the page reach CoreWebView2_WebMessageReceived.
            EditorWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
        }

        /// <summary>
        /// Any message counts as the ready signal. The page posts a JSON object, and
        /// TryGetWebMessageAsString throws for non-string messages, so the catch branch also marks
        /// the editor ready and loads the template, just without the status text.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Confirm ready
            try
            {
                var text = e.TryGetWebMessageAsString();
                _editorReady = true;
                StatusText.Text = "Editor klar.";

                // Now it's safe to push HTML
                LoadCurrentTemplateIntoEditor();
            }
            catch
            {
                _editorReady = true;
                LoadCurrentTemplateIntoEditor();
            }
        }

        private async void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {

            // Only the body comes from the editor; the subject that is saved is the one held in
            // SelectedEmailText.
            string bodyHtml = await GetEditorHtmlAsync();
            //save

            await _updateData.EmailTextAsync(SelectedEmailText.Id, SelectedEmailText.EmailSubject, bodyHtml);
            await GetData();
        }

        private async void LoadCurrentTemplateIntoEditor()
        {
            // Load subject box
            SubjectTextBox.Text = SelectedEmailText?.EmailSubject ?? "";

            // Load body HTML into WebView via Quill
            var bodyHtml = SelectedEmailText?.EmailBody ?? "";

            // Escape backslashes, quotes and line breaks for JS string
            var safe = (bodyHtml ?? "")
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", "")
                .Replace("\n", "\\n");

            // The body sits inside a double-quoted JS literal. Backslashes are doubled first so
            // the later escapes are not doubled again, quotes get a backslash, CR is dropped and
            // LF becomes \n. For example, Say "hi" followed by CRLF becomes window.setHtml("Say
            // \"hi\"\n");.
            string script = $"window.setHtml(\"{safe}\");";
            await EditorWebView.ExecuteScriptAsync(script);
        }

        private async Task<string> GetEditorHtmlAsync()
        {
            string html = await EditorWebView.ExecuteScriptAsync("window.getHtml();");
            // JS returns a JSON string, so unwrap it
            if (html != null && html.StartsWith("\""))
            {
                // For editor content <p>Hi</p>, the script result is the quoted JSON text
                // "<p>Hi</p>", and deserializing strips the quotes and undoes any escapes.
                html = JsonSerializer.Deserialize<string>(html);
            }
            // A result that does not start with a quote, such as the JSON text null, is returned
            // unchanged.
            return html ?? "";
        }

        /// <summary>
        /// Shows the text, waits 1400 ms, then blanks StatusText with a single space.
        /// </summary>
        private async Task SetStatusAsync(string text)
        {
            StatusText.Text = text;
            await Task.Delay(1400);
            StatusText.Text = " ";
        }
    }
}
