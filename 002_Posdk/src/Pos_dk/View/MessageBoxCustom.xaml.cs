/*
 * The program's own message dialog. It shows a text with a coloured title that tells the kind of
 * message (MessageType), or a caption given instead, and the buttons that MessageButtons names.
 * ShowDialog() (and Value after it) gives true for OK/Yes and false for Cancel/No.
 */
using System.Windows;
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

        private void SetType(MessageType messageBoxType)
        {
            Title = messageBoxType.ToString();
            TxtTitle.Text = Title;
            TitleBar.Background = messageBoxType switch
            {
                MessageType.Confirmation => Brushes.SteelBlue,
                MessageType.Success => Brushes.ForestGreen,
                MessageType.Warning => Brushes.DarkOrange,
                MessageType.Error => Brushes.Firebrick,
                _ => Brushes.DodgerBlue
            };
        }

        private void SetButtons(MessageButtons button)
        {
            if (button == MessageButtons.YesNo)
            {
                BtnOk.Content = "Yes";
                BtnCancel.Content = "No";
            }
            BtnCancel.Visibility = button == MessageButtons.Ok ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
