using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Pos_dk.Helper;
using Pos_dk.Services.TouchKeyboardService;

namespace Pos_dk.View.HelperView
{
    public partial class PosKeyboardControl : UserControl
    {
        // =====================================================================
        // PosKeyboardControl — the actual on-screen keyboard UI.
        // None of the key handlers in this class rely on the surrounding
        // Window having focus — we explicitly resolve the focused
        // TextBox / PasswordBox via TouchKeyboardService.ActiveTextBox /
        // ActivePasswordBox before doing anything.
        //
        // The Windows key is injected as a raw key via native user32
        // (keybd_event) so OS-level shortcuts still work.
        // =====================================================================

        /// <summary>"Shift mode" is one-shot: the next letter/symbol typed will be the upper-case / symbol variant, then it auto-clears (see Key_Click).</summary>
        private bool _shift = false;
        /// <summary>Toggles between the QWERTY layout and the numeric/symbol layout.</summary>
        private bool _numberMode = false;
        /// <summary>"Ctrl mode" — when on, the next key tap is treated as a Ctrl-combination (Copy/Paste/Cut/etc.) instead of inserting text. Auto-clears after one tap.</summary>
        private bool _ctrl = false;

        // Virtual-key codes / flags consumed by the user32 keybd_event native call.
        private const byte VK_LWIN = 0x5B; // Left Windows key
        private const uint KEYEVENTF_KEYUP = 0x0002; // Mark a keybd_event as a release (key-up) event

        /// <summary>
        /// User32.dll — the Windows API request that synthesises a keyboard event
        /// at OS scope. Used to fire LWIN for the on-screen Windows button.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(
            byte bVk,
            byte bScan,
            uint dwFlags,
            uint dwExtraInfo);

        public PosKeyboardControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inserts <paramref name="text"/> at the caret position of whichever
        /// editable control (TextBox or PasswordBox) the service currently has
        /// marked as active. If a TextBox has a selection, the selection is
        /// replaced by the insert (standard typing behaviour). Focus is
        /// restored to the target control so subsequent native typing does
        /// not require a second click by the cashier.
        /// </summary>
        private void InsertText(string text)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                var tb = TouchKeyboardService.ActiveTextBox;
                int pos = tb.SelectionStart;
                if (tb.SelectionLength > 0)
                {
                    tb.Text = tb.Text.Remove(pos, tb.SelectionLength);
                }
                tb.Text = tb.Text.Insert(pos, text);
                tb.SelectionStart = pos + text.Length;
                tb.Focus();
            }
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                // PasswordBox has no caret API (WPF deliberately hides it) — append-only.
                var pb = TouchKeyboardService.ActivePasswordBox;
                pb.Password += text;
                pb.Focus();
            }
        }

        /// <summary>
        /// Generic letter/symbol key handler — `Tag` holds the WPF Key enum name
        /// (e.g. `A`). Resolves whether to emit lower/upper/symbol case via
        /// KeyboardLayoutHelper, then InsertText. Shift is one-shot; it auto-resets
        /// after one keystroke and re-paints the keys via UpdateKeys.
        /// </summary>
        private void Key_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn) || btn.Tag == null)
            {
                return;
            }

            var key = (Key)Enum.Parse(typeof(Key), btn.Tag.ToString());

            // VERY IMPORTANT:
            // Ctrl must resolve keys by physical key,
            // NOT by shifted glyph.
            if (_ctrl)
            {
                HandleCtrlKey(key);
                return;
            }

            string text = KeyboardLayoutHelper.GetKeyText(key, _shift);

            if (!string.IsNullOrEmpty(text))
            {
                InsertText(text);
            }

            if (_shift)
            {
                _shift = false;
                UpdateKeys();
            }
        }

        /// <summary>
        /// Executes the Ctrl+C/V/X/A shortcut against the active TextBox via
        /// TextBox's built-in Copy/Paste/Cut/SelectAll methods. Re-focuses
        /// the TextBox afterwards so the keyboard click doesn't strip
        /// focus away.
        /// </summary>
        private void HandleCtrlKey(Key key)
        {
            if (TouchKeyboardService.ActiveTextBox == null)
            {
                ResetCtrl();
                return;
            }

            var tb = TouchKeyboardService.ActiveTextBox;

            switch (key)
            {
                case Key.C:
                    tb.Copy();
                    break;

                case Key.V:
                    tb.Paste();
                    break;

                case Key.X:
                    tb.Cut();
                    break;

                case Key.A:
                    tb.SelectAll();
                    break;

                case Key.Z:
                    tb.Undo();
                    break;
            }

            tb.Focus();
            ResetCtrl();
        }

        private void ResetCtrl()
        {
            _ctrl = false;
            UpdateCtrlButtonVisual();
            UpdateKeys();
        }

        /// <summary>
        /// Shift key handler — flips <see cref="_shift"/> (one-shot upper-case /
        /// symbol mode for the next letter key) and re-paints the letter row.
        /// </summary>
        private void Shift_Click(object sender, RoutedEventArgs e)
        {
            _shift = !_shift;
            UpdateKeys();
        }

        /// <summary>
        /// Language button — rotates the KeyboardLayoutHelper to its
        /// next language layout.
        /// Re-renders all key tops to reflect the new layout.
        /// </summary>
        private void Language_Click(object sender, RoutedEventArgs e)
        {
            KeyboardLayoutHelper.SwitchToNextLayout();
            UpdateKeys();
        }

        /// <summary>
        /// "&amp;123" key — toggles between the QWERTY panel and the numeric/symbol
        /// panel. Resets shift so a stale shift state doesn't carry over.
        /// </summary>
        private void Numbers_Click(object sender, RoutedEventArgs e)
        {
            _numberMode = !_numberMode;

            LettersPanel.Visibility = _numberMode ? Visibility.Collapsed : Visibility.Visible;
            NumbersPanel.Visibility = _numberMode ? Visibility.Visible : Visibility.Collapsed;

            NumbersButton.Content = _numberMode ? "ABC" : "&123";

            _shift = false;

            UpdateKeys();
        }

        /// <summary>
        /// Walks every tagged Button in the visual tree and re-paints its Content with the
        /// current shift/language state — keyboard layouts are dynamic per
        /// language &amp; shift mode. Side effect: also flips the letters panel
        /// FlowDirection to RTL for Arabic so the row visual order matches
        /// reading direction.
        /// </summary>
        private void UpdateKeys()
        {
            foreach (var button in FindVisualChildren<Button>(this))
            {
                if (button.Tag == null)
                {
                    continue;
                }

                Key key;

                try
                {
                    key = (Key)Enum.Parse(
                        typeof(Key),
                        button.Tag.ToString());
                }
                catch
                {
                    continue;
                }

                string value = KeyboardLayoutHelper.GetKeyText(key, _shift);

                if (!string.IsNullOrEmpty(value))
                {
                    string hint = _ctrl ? GetCtrlHint(key) : string.Empty;

                    button.Content = !string.IsNullOrEmpty(hint)
    ? CreateKeyContent(value, hint, button.ActualWidth, button.ActualHeight)
    : value;
                }
            }

            LanguageButton.Content = KeyboardLayoutHelper.GetLayoutName();

            LettersPanel.FlowDirection =
                KeyboardLayoutHelper.GetLayoutName() == "AR"
                    ? FlowDirection.RightToLeft
                    : FlowDirection.LeftToRight;
        }

        /// <summary>
        /// LINQ-free visual-tree walk that yields every descendant of type T.
        /// Short-circuits on null parent. Used by <see cref="UpdateKeys"/> to
        /// find every Button in any nested StackPanel.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
            where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T match)
                {
                    yield return match;
                }

                foreach (var nested in FindVisualChildren<T>(child))
                {
                    yield return nested;
                }
            }
        }

        /// <summary>
        /// "Virtual pad" button click — drops a pre-built non-letter key (e.g. `-` or `*`)
        /// straight into the active text-box without running it through the
        /// letter-pad Key_Click translation logic (e.g. uppercase rules,
        /// language switching).
        /// </summary>
        private void DirectKey_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Content != null)
            {
                InsertText(btn.Content.ToString());
            }
        }

        private void Space_Click(object sender, RoutedEventArgs e)
        {
            InsertText(" ");
        }

        private void Enter_ClickOld(object sender, RoutedEventArgs e)
        {
            InsertText(System.Environment.NewLine);
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                var tb = TouchKeyboardService.ActiveTextBox;

                if (tb.AcceptsReturn)
                {
                    InsertText(System.Environment.NewLine);
                    return;
                }

                // If TextBox does not accept newline -> raise Enter on the TextBox itself
                var key = new KeyEventArgs(
                    System.Windows.Input.Keyboard.PrimaryDevice,
                    PresentationSource.FromVisual(tb),
                    0,
                    Key.Return
                    )
                {
                    RoutedEvent = System.Windows.Input.Keyboard.KeyDownEvent
                };

                InputManager.Current.ProcessInput(key);
            }
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                var pb = TouchKeyboardService.ActivePasswordBox;
                pb.Focus();

                var key = new KeyEventArgs(
                    System.Windows.Input.Keyboard.PrimaryDevice,
                    PresentationSource.FromVisual(pb),
                    0,
                    Key.Return
                    )
                {
                    RoutedEvent = System.Windows.Input.Keyboard.KeyDownEvent
                };

                InputManager.Current.ProcessInput(key);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                TouchKeyboardService.ActiveTextBox.Clear();
                TouchKeyboardService.ActiveTextBox.Focus();
            }
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                TouchKeyboardService.ActivePasswordBox.Clear();
                TouchKeyboardService.ActivePasswordBox.Focus();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            TouchKeyboardService.HideKeyboard();
        }

        /// <summary>
        /// Backspace key handler with selection-aware behaviour:
        ///   - If TextBox has an active selection, deletes that selection.
        ///   - Otherwise deletes one character BEFORE the caret (native Backspace semantics).
        /// For PasswordBox (PIN): always trims one trailing character.
        /// </summary>
        private void Backspace_Click(object sender, RoutedEventArgs e)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                var tb = TouchKeyboardService.ActiveTextBox;

                int caret = tb.SelectionStart;

                // If selection exists -> delete selected text only
                if (tb.SelectionLength > 0)
                {
                    tb.Text = tb.Text.Remove(
                        caret,
                        tb.SelectionLength);

                    tb.SelectionStart = caret;
                }
                // Otherwise perform native-like Backspace
                else if (caret > 0)
                {
                    tb.Text = tb.Text.Remove(
                        caret - 1,
                        1);

                    tb.SelectionStart = caret - 1;
                }

                tb.Focus();
            }
            // PasswordBox
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                var pb = TouchKeyboardService.ActivePasswordBox;

                if (pb.Password.Length > 0)
                {
                    pb.Password =
                        pb.Password.Substring(
                            0,
                            pb.Password.Length - 1);
                }

                pb.Focus();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            KeyboardLayoutHelper.RefreshCurrentLayout();

            UpdateKeys();
        }

        /// <summary>
        /// Left/Right arrow buttons — moves the caret one character (TextBox only).
        /// For PasswordBox (no caret API), falls back to a focus-only refresh.
        /// </summary>
        private void ArrowLeft_Click(object sender, RoutedEventArgs e)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                var tb = TouchKeyboardService.ActiveTextBox;

                if (tb.SelectionStart > 0)
                {
                    tb.SelectionStart--;
                }

                tb.SelectionLength = 0;
                tb.Focus();
            }
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                TouchKeyboardService.ActivePasswordBox.Focus();
            }
        }

        private void ArrowRight_Click(object sender, RoutedEventArgs e)
        {
            if (TouchKeyboardService.ActiveTextBox != null)
            {
                var tb = TouchKeyboardService.ActiveTextBox;

                if (tb.SelectionStart < tb.Text.Length)
                {
                    tb.SelectionStart++;
                }

                tb.SelectionLength = 0;
                tb.Focus();
            }
            else if (TouchKeyboardService.ActivePasswordBox != null)
            {
                TouchKeyboardService.ActivePasswordBox.Focus();
            }
        }

        /// <summary>
        /// Exposes the drag handle so the host window's
        /// drag-move plumbing can attach mouse handlers without reaching into
        /// the control's private visual tree.
        /// </summary>
        public Border DragHandleControl => DragHandle;

        public event MouseButtonEventHandler KeyboardDragStarted;
        public event MouseEventHandler KeyboardDragMoved;
        public event MouseButtonEventHandler KeyboardDragEnded;
        public event MouseEventHandler KeyboardDragLostCapture;

        private void Keyboard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            KeyboardDragStarted?.Invoke(sender, e);
        }

        private void Keyboard_MouseMove(object sender, MouseEventArgs e)
        {
            KeyboardDragMoved?.Invoke(sender, e);
        }

        private void Keyboard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            KeyboardDragEnded?.Invoke(sender, e);
        }

        private void Keyboard_LostMouseCapture(object sender, MouseEventArgs e)
        {
            KeyboardDragLostCapture?.Invoke(sender, e);
        }

        /// <summary>
        /// Ctrl key handler — flips ctrl-mode (the next physical key tap will be
        /// treated as a Ctrl-combination instead of inserting text). Updates the
        /// Ctrl button's visual highlight + re-paints all keys so the Ctrl-mode
        /// shortcut hints become visible while the mode is on.
        /// </summary>
        private void Ctrl_Click(object sender, RoutedEventArgs e)
        {
            _ctrl = !_ctrl;

            UpdateCtrlButtonVisual();

            UpdateKeys();
        }

        /// <summary>
        /// Paints the Ctrl button in a highlighted (blue) state while ctrl-mode is
        /// active and returns to the resting (light) palette when the mode
        /// is off. Manual brush swap because WPF's default Button template
        /// does not auto-react to a manual boolean flag.
        /// </summary>
        private void UpdateCtrlButtonVisual()
        {
            CtrlButton.Background = _ctrl ? new System.Windows.Media.SolidColorBrush(
        System.Windows.Media.Color.FromRgb(
            25,
            118,
            210))
        :
        new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromRgb(
                250,
                250,
                250));

            CtrlButton.Foreground = _ctrl ? System.Windows.Media.Brushes.White :
        new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromRgb(
                0,
                0,
                0));
        }

        /// <summary>
        /// Maps a Key to its standard Windows shortcut label (Z/X/C/V/A).
        /// Empty string for keys without a defined Ctrl-shortcut — callers
        /// skip empty hints to avoid a misleading overlay.
        /// </summary>
        private string GetCtrlHint(Key key)
        {
            switch (key)
            {
                case Key.Z:
                    return "Undo";

                case Key.X:
                    return "Cut";

                case Key.C:
                    return "Copy";

                case Key.V:
                    return "Paste";

                case Key.A:
                    return "Select all";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds the Content for a key while Ctrl-mode is on: a Grid sized to
        /// the key (Width / Height reduced by 34/10 px) with the key's
        /// character centered and the Ctrl-action hint at the bottom left.
        /// </summary>
        private UIElement CreateKeyContent(string text, string hint, double width, double height)
        {
            return new Grid
            {
                Width = width - 34,
                Height = height - 10,
                FlowDirection = FlowDirection.LeftToRight,
                Children =
        {
            // CENTERED CHARACTER
            new TextBlock
            {
                Text = text,

                FontSize = 20,

                FontWeight = FontWeights.SemiBold,

                HorizontalAlignment = HorizontalAlignment.Center,

                VerticalAlignment = VerticalAlignment.Center
            },

            // BOTTOM LEFT CTRL HINT
            new TextBlock
            {
                Text = hint,

                FontSize = 10,

                Opacity = 0.75,

                Margin = new Thickness(2,0,0,2),

                HorizontalAlignment = HorizontalAlignment.Left,

                VerticalAlignment = VerticalAlignment.Bottom
            }
        }
            };
        }

        /// <summary>
        /// "Windows" key — synthesises the LWIN virtual key (down + up) via the
        /// user32.dll native call, so the Windows OS-level key fires from the
        /// on-screen keyboard.
        /// </summary>
        private void Windows_Click(object sender, RoutedEventArgs e)
        {
            keybd_event(
                VK_LWIN,
                0,
                0,
                0);

            keybd_event(
                VK_LWIN,
                0,
                KEYEVENTF_KEYUP,
                0);
        }
    }
}
