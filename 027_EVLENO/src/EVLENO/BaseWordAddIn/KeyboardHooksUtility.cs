using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace EVLENO.BaseWordAddIn
{
    public delegate void KeyPressHandler(Range range);

    /// <summary>
    /// Watches the keys typed in the host's windows and raises an event with the current selection
    /// range for Ctrl+C, Enter and Shift+Tab when pressed, and for Tab once released. The keys
    /// still reach Word.
    /// </summary>
    public class KeyboardHooksUtility : IMessageFilter, IDisposable
    {
        private const int WmKeyDown = 0x0100;
        private const int WmKeyUp = 0x0101;
        private readonly Application _application;

        public event KeyPressHandler CtrlCKeyPress;
        public event KeyPressHandler EnterKeyPress;
        public event KeyPressHandler ShiftTabKeyPress;
        public event KeyPressHandler AfterTabKeyPress;

        public KeyboardHooksUtility(Application application)
        {
            _application = application;
            System.Windows.Forms.Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Called on the UI thread for each posted message before it is dispatched. Returning false
        /// always lets Word receive the key as well; returning true would swallow it.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WmKeyDown && m.Msg != WmKeyUp)
                return false;
            // WParam holds the virtual-key code. Masking with KeyCode drops any modifier bits.
            var key = (Keys)m.WParam.ToInt32() & Keys.KeyCode;
            // Modifiers come from the current keyboard state and must match exactly, so
            // Ctrl+Shift+C or Ctrl+Enter raise no event.
            var modifiers = Control.ModifierKeys;
            KeyPressHandler handler = null;
            if (m.Msg == WmKeyDown)
            {
                if (key == Keys.C && modifiers == Keys.Control)
                    handler = CtrlCKeyPress;
                else if (key == Keys.Enter && modifiers == Keys.None)
                    handler = EnterKeyPress;
                else if (key == Keys.Tab && modifiers == Keys.Shift)
                    handler = ShiftTabKeyPress;
            }
            else if (key == Keys.Tab && modifiers == Keys.None)
            {
                // Tab is raised on key-up. By then Word has received the key-down, so the
                // selection read here includes its effect.
                handler = AfterTabKeyPress;
            }
            if (handler != null)
                handler(_application.Selection.Range);
            return false;
        }

        public void Dispose()
        {
            // Must be called. Otherwise the filter stays registered with the thread's message
            // loop, which keeps this object and its handlers alive.
            System.Windows.Forms.Application.RemoveMessageFilter(this);
        }
    }
}
