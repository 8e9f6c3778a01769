using System;
using System.Windows;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Lets the cashier type a value; on OK the value is passed to FunctionToExecute.
    /// </summary>
    public partial class KeyboardInputPopup : Window
    {
        public KeyboardInputPopup()
        {
            InitializeComponent();
            Loaded += (s, e) => TextBoxInput.Focus();
        }

        public static KeyboardInputPopup CreateKeyboardInputPopup()
        {
            return new KeyboardInputPopup { Owner = Application.Current?.MainWindow };
        }

        /// <summary>The window is its own view.</summary>
        public KeyboardInputPopup MainView => this;

        public string Input
        {
            get => TextBoxInput.Text;
            set => TextBoxInput.Text = value ?? string.Empty;
        }

        /// <summary>Receives the typed value when the cashier presses OK.</summary>
        public Action<string> FunctionToExecute { get; set; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            FunctionToExecute?.Invoke(Input);
            DialogResult = true;
        }
    }
}
