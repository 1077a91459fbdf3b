/*
 * Loads localized captions for the standard message-box buttons from the system's User32.dll
 * string resources and exposes each one as a read-only static property. The static constructor
 * fills every property once, before any property is first read.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SmartOffice.ControlLibrary.Forms
{
    public static class MessageBoxButtonCaption
    {
        /// <summary>
        /// These are the resource identifiers passed to LoadString, and each one fills exactly one
        /// property.
        /// </summary>
        private const uint OK_CAPTION = 800;
        private const uint CANCEL_CAPTION = 801;
        private const uint ABORT_CAPTION = 802;
        private const uint RETRY_CAPTION = 803;
        private const uint IGNORE_CAPTION = 804;
        private const uint YES_CAPTION = 805;
        private const uint NO_CAPTION = 806;
        private const uint CLOSE_CAPTION = 807;
        private const uint HELP_CAPTION = 808;
        private const uint TRYAGAIN_CAPTION = 809;
        private const uint CONTINUE_CAPTION = 810;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        public static string Ok { get; }
        public static string Cancel { get; }
        public static string Abort { get; }
        public static string Retry { get; }
        public static string Ignore { get; }
        public static string Yes { get; }
        public static string No { get; }
        public static string Close { get; }
        public static string Help1 { get; }
        public static string TryAgain { get; }
        public static string Cont { get; }

        static MessageBoxButtonCaption()
        {
            // One 256-character buffer is reused for every lookup, and its capacity is passed as
            // nBufferMax, so a longer resource string is cut to fit, terminator included.
            StringBuilder sb = new StringBuilder(256);
            // Loading by full path from the system directory ties the lookup to the Windows copy
            // of User32.dll instead of one found on the search path.
            IntPtr library = LoadLibrary(Environment.SystemDirectory + "\\User32.dll");

            // Each call overwrites the shared buffer, so the caption must be copied out with
            // ToString before the next LoadString.
            LoadString(library, OK_CAPTION, sb, sb.Capacity);
            Ok = sb.ToString();

            LoadString(library, CANCEL_CAPTION, sb, sb.Capacity);
            Cancel = sb.ToString();

            LoadString(library, ABORT_CAPTION, sb, sb.Capacity);
            Abort = sb.ToString();

            LoadString(library, RETRY_CAPTION, sb, sb.Capacity);
            Retry = sb.ToString();

            LoadString(library, IGNORE_CAPTION, sb, sb.Capacity);
            Ignore = sb.ToString();

            LoadString(library, YES_CAPTION, sb, sb.Capacity);
            Yes = sb.ToString();

            LoadString(library, NO_CAPTION, sb, sb.Capacity);
            No = sb.ToString();

            LoadString(library, CLOSE_CAPTION, sb, sb.Capacity);
            Close = sb.ToString();

            LoadString(library, HELP_CAPTION, sb, sb.Capacity);
            Help1 = sb.ToString();

            LoadString(library, TRYAGAIN_CAPTION, sb, sb.Capacity);
            TryAgain = sb.ToString();

            LoadString(library, CONTINUE_CAPTION, sb, sb.Capacity);
            Cont = sb.ToString();
        }
    }
}
