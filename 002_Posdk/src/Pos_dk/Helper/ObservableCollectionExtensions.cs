/*
 * AddRange appends items to an ObservableCollection one at a time.
 * ShowKeyboard.HasPhysicalKeyboard asks Windows for its raw input device list and reports whether
 * any of the devices is a keyboard.
 */
using Pos_dk.DBModels;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Media;
using System.Runtime.InteropServices;
using static System.Collections.Specialized.BitVector32;
using System.Drawing.Printing;
using System.Windows.Threading;

namespace Pos_dk.Helper
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // Each Add raises its own CollectionChanged event. If enumerating the items throws
            // partway, the items added before that stay in the collection.
            foreach (var item in items)
                collection.Add(item);
        }
    }
    public static class ShowKeyboard
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTDEVICELIST
        {
            public IntPtr hDevice;
            public uint dwType;
        }

        private const uint RIM_TYPEKEYBOARD = 1;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetRawInputDeviceList([In, Out] RAWINPUTDEVICELIST[] pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

        public static bool HasPhysicalKeyboard()
        {
            uint count = 0;
            uint size = (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

            // A call with a null buffer only writes the device count; an error or zero devices
            // gives false.
            if (GetRawInputDeviceList(null, ref count, size) != 0 || count == 0)
                return false;

            RAWINPUTDEVICELIST[] devices = new RAWINPUTDEVICELIST[count];
            uint stored = GetRawInputDeviceList(devices, ref count, size);
            // The second call returns (uint)-1 on error, for example if more devices appeared
            // since the count was read and the buffer is too small.
            if (stored == unchecked((uint)-1))
                return false;

            // Check if a keyboard device is attached
            for (int i = 0; i < stored && i < devices.Length; i++)
            {
                if (devices[i].dwType == RIM_TYPEKEYBOARD)
                    return true;
            }
            return false;
        }
    }
}
