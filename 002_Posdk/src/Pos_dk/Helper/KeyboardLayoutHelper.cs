using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Pos_dk.Helper
{
    /// <summary>
    /// Key texts for the on-screen keyboard, taken from the keyboard layouts installed in Windows.
    /// The current layout starts as the active input language and SwitchToNextLayout walks the
    /// installed list.
    /// </summary>
    public static class KeyboardLayoutHelper
    {
        private const int VK_SHIFT = 0x10;
        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        private static int _layoutIndex = -1;

        private static System.Windows.Forms.InputLanguage CurrentLayout
        {
            get
            {
                var languages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
                if (languages.Count == 0)
                {
                    return null;
                }
                if (_layoutIndex < 0 || _layoutIndex >= languages.Count)
                {
                    RefreshCurrentLayout();
                }
                return languages[Math.Max(0, Math.Min(_layoutIndex, languages.Count - 1))];
            }
        }

        /// <summary>
        /// Takes the layout Windows currently uses for input as the current layout.
        /// </summary>
        public static void RefreshCurrentLayout()
        {
            var languages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
            var current = System.Windows.Forms.InputLanguage.CurrentInputLanguage;
            _layoutIndex = 0;
            for (int i = 0; i < languages.Count; i++)
            {
                if (languages[i].Handle == current.Handle)
                {
                    _layoutIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves to the next installed layout, wrapping to the first after the last.
        /// </summary>
        public static void SwitchToNextLayout()
        {
            var languages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
            if (languages.Count == 0)
            {
                return;
            }
            if (_layoutIndex < 0)
            {
                RefreshCurrentLayout();
            }
            _layoutIndex = (_layoutIndex + 1) % languages.Count;
        }

        /// <summary>
        /// Two-letter upper-case language name of the current layout, e.g. "DA", "EN" or "AR".
        /// </summary>
        public static string GetLayoutName()
        {
            CultureInfo culture = CurrentLayout?.Culture ?? CultureInfo.CurrentCulture;
            return culture.TwoLetterISOLanguageName.ToUpperInvariant();
        }

        /// <summary>
        /// The character the key gives in the current layout, with or without shift. Keys without
        /// a character give an empty string.
        /// </summary>
        public static string GetKeyText(Key key, bool shift)
        {
            var layout = CurrentLayout;
            if (layout == null)
            {
                return string.Empty;
            }

            uint virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            uint scanCode = MapVirtualKeyEx(virtualKey, MAPVK_VK_TO_VSC, layout.Handle);
            byte[] keyState = new byte[256];
            if (shift)
            {
                keyState[VK_SHIFT] = 0x80;
            }

            var buffer = new StringBuilder(8);
            int result = ToUnicodeEx(virtualKey, scanCode, keyState, buffer, buffer.Capacity, 0, layout.Handle);
            if (result < 0)
            {
                // A dead key (accent) leaves its state in the layout; a second call clears it and
                // gives the accent itself.
                buffer.Clear();
                result = ToUnicodeEx(virtualKey, scanCode, keyState, buffer, buffer.Capacity, 0, layout.Handle);
                return result > 0 ? buffer.ToString(0, 1) : string.Empty;
            }
            if (result == 0)
            {
                return string.Empty;
            }

            string text = buffer.ToString(0, Math.Min(result, buffer.Length));
            return char.IsControl(text[0]) ? string.Empty : text;
        }
    }
}
