using Pos_dk.Services.TouchKeyboardService;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Pos_dk.View
{
    public partial class FullScreenWindow : Window
    {
        private const double KeyboardHeight = 360;
        private const double TopLimit = 50;
        private const double KeyboardMargin = 0;
        private bool _isDraggingKeyboard;
        private Point _dragStartPoint;
        private double _dragStartVerticalOffset;
        public FullScreenWindow(UserControl content)
        {
            InitializeComponent();

            ContentHost.Content = content;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }






        private void MoveContentIfFocusedControlIsCovered()
        {
            FrameworkElement focusedControl = null;

            // 1. Aktivni textbox
            if (TouchKeyboardService.ActiveTextBox != null)
                focusedControl = TouchKeyboardService.ActiveTextBox;

            // 2. Aktivni passwordbox ima prednost
            if (TouchKeyboardService.ActivePasswordBox != null)
                focusedControl = TouchKeyboardService.ActivePasswordBox;

            // 3. Ako nema fokusa ili kontrola nije vidljiva, obustavi 
            if (focusedControl == null || !focusedControl.IsVisible)
                return;

            // 4. Pronađi prozor u kojem je kontrola
            Window window = Window.GetWindow(focusedControl);
            if (window == null)
                return;

            Point controlBottomOnScreen;

            try
            {
                // 5. Donji rub kontrole u koordinatama ekrana
                controlBottomOnScreen = focusedControl.PointToScreen(new Point(0, focusedControl.ActualHeight));
            }
            catch
            {
                return;
            }

            Point controlBottomOnContentWindow;

            try
            {
                // 6. Donji rub kontrole u koordinatama prozora
                controlBottomOnContentWindow = window.PointFromScreen(controlBottomOnScreen);
            }
            catch
            {
                return;
            }
            // 7. Uzmi visinu prozora i oduzmi visinu keyboarda
            double keyboardTopLineY = window.ActualHeight - KeyboardHeight;

            // 8. uzmi kontrolu i nadji njen bottom
            double controlBottom = controlBottomOnContentWindow.Y + KeyboardMargin;


            // 9. Ako je donji rub kontrole ispod linije keyboarda, pomjeri content prema gore
            if (controlBottom > keyboardTopLineY)
            {
                // 10. uzmi koliko je kontrola ispod linije keyboarda
                double overlap = controlBottom - keyboardTopLineY;

                // 11. pomjeri content za overlap prema gore
                AnimateContent(-overlap);

                return;
            }

            // 12. Inače vrati content na početnu poziciju
            AnimateContent(0);
        }

        private void MoveContentIfTextBoxIsCovered()
        {
            TextBox textBox = TouchKeyboardService.ActiveTextBox;

            if (textBox == null || !textBox.IsVisible)
                return;

            Window window = Window.GetWindow(textBox);
            if (window == null)
                return;

            Point textBoxBottomOnScreen;

            try
            {
                textBoxBottomOnScreen = textBox.PointToScreen(new Point(0, textBox.ActualHeight));
            }
            catch
            {
                return;
            }

            Point textBoxBottomOnContentWindow;

            try
            {
                textBoxBottomOnContentWindow = window.PointFromScreen(textBoxBottomOnScreen);
            }
            catch
            {
                return;
            }

            // 7. uzmi visinu windowa i oduzmi visinu keyboarda
            double keyboardTopLineY = window.ActualHeight - KeyboardHeight;

            // 8. uzmi textbox i nadji njegov bottom
            double textBoxBottom = textBoxBottomOnContentWindow.Y + KeyboardMargin;


            // 9. Ako je donji rub textboxa ispod linije keyboarda, pomjeri cijeli window content prema gore
            if (textBoxBottom > keyboardTopLineY)
            {
                // 10. uzmi koliko je textBox ispod linije keyboarda
                double overlap = textBoxBottom - keyboardTopLineY;

                // 11. pomjeri content za overlap, negativan znak znači prema gore
                AnimateContent(-overlap);

                return;
            }

            AnimateContent(0);
        }

        private void MoveContentBack()
        {
            AnimateContent(0);
        }

        private void AnimateContent(double toY)
        {
            DoubleAnimation animation = new DoubleAnimation
            {
                To = toY,
                Duration = TimeSpan.FromMilliseconds(180),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            ContentPageTransform.BeginAnimation(TranslateTransform.YProperty, animation);
        }
        private void Keyboard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDraggingKeyboard = false;
            ((UIElement)sender).ReleaseMouseCapture();
        }
    }
}
