using System;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.Services.TouchKeyboardService
{
    public static class TouchKeyboardService
    {
        public static event Action<bool> KeyboardVisibilityChanged;

        public static TextBox ActiveTextBox { get; set; }
        public static PasswordBox ActivePasswordBox { get; set; }

        // Set the target TextBox for the keyboard input
        public static void SetTarget(TextBox textBox)
        {
            ActiveTextBox = textBox;
            ActivePasswordBox = null;
        }

        // Set the target PasswordBox for the keyboard input
        public static void SetTarget(PasswordBox passwordBox)
        {
            ActivePasswordBox = passwordBox;
            ActiveTextBox = null;
        }

        // Show the keyboard explicitly
        public static void ShowKeyboard()
        {
            KeyboardVisibilityChanged?.Invoke(true);
        }

        // Hide the keyboard explicitly
        public static void HideKeyboard()
        {
            KeyboardVisibilityChanged?.Invoke(false);
        }

        // Focus the target field and show the keyboard
        public static void ShowKeyboardForCurrentTarget()
        {
            if (ActiveTextBox != null)
            {
                ActiveTextBox.Focus();
                ShowKeyboard();
            }
            else if (ActivePasswordBox != null)
            {
                ActivePasswordBox.Focus();
                ShowKeyboard();
            }
            else
            {
                ShowKeyboard();
            }
        }
    }
}
