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

            foreach (var item in items)
                collection.Add(item);
        }
    }
    public static class ShowKeyboard
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public int dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public static bool HasPhysicalKeyboard()
        {
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));

            if (!GetLastInputInfo(ref lastInputInfo))
                return false;

            // Check if there was recent input
            return (Environment.TickCount - lastInputInfo.dwTime) < 1000; // 1000 ms threshold
        }
    }
}
