/*
 * Reads the standard message box button captions from the string table of the system User32.dll
 * and exposes them as read-only static properties. The static constructor runs once, before any
 * property is first read. It loads the library by full path, then for each resource ID fills one
 * shared buffer with LoadString and copies the text into its property.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TalleFen.Forms
{
    public static class MessageBoxButtonCaption
    {
        /// <summary>
        /// String resource IDs inside User32.dll passed to LoadString; the matching call below
        /// shows which property each one fills.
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

        /// <summary>
        /// LoadString writes at most nBufferMax characters, counting the terminating null, into
        /// lpBuffer, so longer captions are truncated; it returns the count copied, or zero when
        /// the ID is absent.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, Int32 nBufferMax);

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        static MessageBoxButtonCaption()
        {
            // One 256-character buffer is reused for every caption; ToString copies its current
            // text, so later calls leave earlier properties unchanged.
            var sb = new StringBuilder(256);
            // A full path under the system directory loads the system copy of User32.dll rather
            // than a file found by search order.
            var user32 = LoadLibrary(Environment.SystemDirectory  + @"\User32.dll");
            LoadString(user32, MessageBoxButtonCaption.OK_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Ok = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.CANCEL_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Cancel = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.ABORT_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Abort = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.RETRY_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Retry = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.IGNORE_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Ignore = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.YES_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Yes = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.NO_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.No = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.CLOSE_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Close = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.HELP_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Help1 = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.TRYAGAIN_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.TryAgain = sb.ToString();
            LoadString(user32, MessageBoxButtonCaption.CONTINUE_CAPTION, sb, sb.Capacity);
            MessageBoxButtonCaption.Cont = sb.ToString();
        }

        /// <summary>
        /// These are getter-only, so only the static constructor can set them.
        /// </summary>
        public static string Ok{ get; }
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
    }
}
