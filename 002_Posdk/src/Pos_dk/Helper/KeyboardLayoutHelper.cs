using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Pos_dk.Helper
{
    /// <summary>
    /// Gives the on-screen keyboard the text of a key in the Windows keyboard layout (input language) in
    /// use, and switches between the layouts installed on the machine.
    /// </summary>
    public static class KeyboardLayoutHelper
    {
        private const uint MAPVK_VK_TO_VSC = 0;
        private const int VK_SHIFT = 0x10;
        // Tells ToUnicodeEx not to change the keyboard state (dead keys) of the thread.
        private const uint TOUNICODE_NO_STATE_CHANGE = 0x4;

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll")]
        private static extern int GetKeyboardLayoutList(int nBuff, [Out] IntPtr[] lpList);

        [DllImport("user32.dll")]
        private static extern IntPtr ActivateKeyboardLayout(IntPtr hkl, uint flags);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out] StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

        private static IntPtr _currentLayout = IntPtr.Zero;

        private static IntPtr CurrentLayout
        {
            get
            {
                if (_currentLayout == IntPtr.Zero)
                    RefreshCurrentLayout();
                return _currentLayout;
            }
        }

        /// <summary>Reads the layout that is active for this thread now.</summary>
        public static void RefreshCurrentLayout()
        {
            _currentLayout = GetKeyboardLayout(0);
        }

        /// <summary>Activates the next installed layout (after the last one, the first one again).</summary>
        public static void SwitchToNextLayout()
        {
            int count = GetKeyboardLayoutList(0, null);
            if (count <= 0)
                return;

            var layouts = new IntPtr[count];
            count = GetKeyboardLayoutList(count, layouts);
            if (count <= 0)
                return;

            int index = Array.IndexOf(layouts, CurrentLayout, 0, count);
            IntPtr next = layouts[(index + 1) % count];
            ActivateKeyboardLayout(next, 0);
            _currentLayout = next;
        }

        /// <summary>Two-letter language of the current layout in capitals, e.g. "DA", "EN", "AR".</summary>
        public static string GetLayoutName()
        {
            int languageId = (int)(CurrentLayout.ToInt64() & 0xFFFF);
            try
            {
                return new CultureInfo(languageId).TwoLetterISOLanguageName.ToUpperInvariant();
            }
            catch (CultureNotFoundException)
            {
                return languageId.ToString("X4");
            }
        }

        /// <summary>The text the key types in the current layout, with or without Shift; empty for keys that type no text.</summary>
        public static string GetKeyText(Key key, bool shift)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            if (virtualKey == 0)
                return string.Empty;

            var keyState = new byte[256];
            if (shift)
                keyState[VK_SHIFT] = 0x80;

            IntPtr layout = CurrentLayout;
            uint scanCode = MapVirtualKeyEx((uint)virtualKey, MAPVK_VK_TO_VSC, layout);
            var buffer = new StringBuilder(8);
            int result = ToUnicodeEx((uint)virtualKey, scanCode, keyState, buffer, buffer.Capacity, TOUNICODE_NO_STATE_CHANGE, layout);

            string text;
            if (result < 0)
                text = buffer.Length > 0 ? buffer.ToString(0, 1) : string.Empty; // dead key: its accent on its own
            else if (result > 0)
                text = buffer.ToString(0, Math.Min(result, buffer.Length));
            else
                text = string.Empty;

            if (text.Length == 1 && char.IsControl(text[0]))
                return string.Empty;
            return text;
        }
    }
}
