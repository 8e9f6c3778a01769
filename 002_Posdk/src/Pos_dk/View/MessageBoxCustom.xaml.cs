/*
 * The program's own message dialog. It shows a text with a coloured title that tells the kind of
 * message (MessageType), or a caption given instead, and the buttons that MessageButtons names.
 * ShowDialog() (and Value after it) gives true for OK/Yes and false for Cancel/No; Escape answers as
 * Cancel/No.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Pos_dk.View
{
    public enum MessageType
    {
        Info,
        Confirmation,
        Success,
        Warning,
        Error,
    }

    public enum MessageButtons
    {
        Ok,
        OkCancel,
        YesNo,
    }

    public partial class MessageBoxCustom : Window
    {
        public MessageBoxCustom(string messageBoxText, MessageType messageBoxType, MessageButtons button = MessageButtons.Ok)
        {
            InitializeComponent();

            TxtMessage.Text = messageBoxText;
            SetType(messageBoxType);
            SetButtons(button);
        }

        /// <summary>The sale screen's form: the text named <paramref name="text"/>; a caption replaces the title.</summary>
        public MessageBoxCustom(string text, MessageType messageType, MessageButtons messageButtons, string caption = null)
            : this(text, messageType, messageButtons)
        {
            if (!string.IsNullOrEmpty(caption))
            {
                Title = caption;
                TxtTitle.Text = caption;
            }
        }

        /// <summary>The form with the text named <paramref name="message"/> and an optional caption.</summary>
        public MessageBoxCustom(string message, string caption = null, MessageType messageType = MessageType.Info, MessageButtons messageButtons = MessageButtons.Ok)
            : this(message, messageType, messageButtons, caption)
        {
        }

        /// <summary>The answer once the dialog is closed: true for OK/Yes, false for Cancel/No.</summary>
        public bool? Value => DialogResult;

        /// <summary>
        /// Info message with the OK button labelled <paramref name="okText"/>; a Cancel button
        /// labelled <paramref name="cancelText"/> is shown only when that text is not empty.
        /// </summary>
        public MessageBoxCustom(string messageBoxText, string okText, string cancelText)
            : this(messageBoxText, MessageType.Info, string.IsNullOrEmpty(cancelText) ? MessageButtons.Ok : MessageButtons.OkCancel)
        {
            if (!string.IsNullOrEmpty(okText))
            {
                BtnOk.Content = okText;
            }
            if (!string.IsNullOrEmpty(cancelText))
            {
                BtnCancel.Content = cancelText;
            }
        }

        private void SetType(MessageType messageBoxType)
        {
            string title;
            Color color;
            switch (messageBoxType)
            {
                case MessageType.Confirmation:
                    title = "Confirmation";
                    color = Color.FromRgb(0x46, 0x82, 0xB4);
                    break;
                case MessageType.Success:
                    title = "Success";
                    color = Color.FromRgb(0x2E, 0x7D, 0x32);
                    break;
                case MessageType.Warning:
                    title = "Warning";
                    color = Color.FromRgb(0xEF, 0x8F, 0x00);
                    break;
                case MessageType.Error:
                    title = "Error";
                    color = Color.FromRgb(0xC6, 0x28, 0x28);
                    break;
                default:
                    title = "Info";
                    color = Color.FromRgb(0x1E, 0x88, 0xE5);
                    break;
            }
            Title = title;
            TxtTitle.Text = title;
            TitleBar.Background = new SolidColorBrush(color);
        }

        private void SetButtons(MessageButtons button)
        {
            BtnOk.Visibility = Visibility.Collapsed;
            BtnCancel.Visibility = Visibility.Collapsed;
            BtnYes.Visibility = Visibility.Collapsed;
            BtnNo.Visibility = Visibility.Collapsed;

            switch (button)
            {
                case MessageButtons.OkCancel:
                    BtnOk.Visibility = Visibility.Visible;
                    BtnCancel.Visibility = Visibility.Visible;
                    break;
                case MessageButtons.YesNo:
                    BtnYes.Visibility = Visibility.Visible;
                    BtnNo.Visibility = Visibility.Visible;
                    BtnOk.IsDefault = false;
                    BtnYes.IsDefault = true;
                    break;
                default:
                    BtnOk.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                DialogResult = false;
            }
        }
    }
}
