/*
 * Reads string values from the registry, trying HKEY_LOCAL_MACHINE before HKEY_CURRENT_USER, and
 * adds two WinForms helpers: a rough markup test and a layout routine that stretches a control
 * across its parent. Every method swallows exceptions, returning an empty string or false, or
 * leaving the control as it is.
 */
using Microsoft.Win32;
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SmartOffice.ControlLibrary
{
    internal class Utility
    {
        /// <summary>
        /// Method to Check any Key present in HKEY_LOCAL_MACHINE/ HKEY_CURRENT_USER 
        /// </summary>
        /// <param name="regPath">key to be checked </param>
        /// <param name="key">value within key</param>
        /// <returns>string of its value </returns>
        public static string ReadStringFromRegistry(string regPath, string key)
        {
            try
            {
                // The machine-wide value wins, and the per-user value is read only when it is null
                // or empty; a blank HKLM string with "abc" under HKCU gives "abc".
                string regValueString = ReadLocalMachineRegistryKey(regPath, key);
                if (string.IsNullOrEmpty(regValueString))
                    regValueString = ReadCurrentUserRegistryKey(regPath, key);
                return regValueString;
            }
            catch (Exception ex)
            {
            }
            return string.Empty;
        }


        public static string ReadCurrentUserRegistryKey(string registryKey, string valueName)
        {
            try
            {
                if (string.IsNullOrEmpty(registryKey))
                    return string.Empty;
                if (string.IsNullOrEmpty(valueName))
                    return string.Empty;
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(registryKey);
                if (regKey == null)
                    return string.Empty;
                object regValue = regKey.GetValue(valueName);
                if (regValue == null)
                    return string.Empty;
                // A value of another type, such as a DWORD, makes the as-cast yield null, so
                // callers can get null here instead of string.Empty.
                string regValueString = regValue as string;
                return regValueString;
            }
            catch { }
            return string.Empty;
        }


        public static string ReadLocalMachineRegistryKey(string registryKey, string valueName)
        {
            try
            {
                if (string.IsNullOrEmpty(registryKey))
                    return string.Empty;
                if (string.IsNullOrEmpty(valueName))
                    return string.Empty;

                object regValue;
                string regValueString;

                try
                {
                    // The 64-bit view is tried explicitly first, so a 32-bit process still sees
                    // keys that registry redirection would hide.
                    using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                        using (RegistryKey regKey = localKey.OpenSubKey(registryKey))
                        {
                            if (regKey != null)
                            {
                                regValue = regKey.GetValue(valueName);
                                regValueString = regValue as string;

                                // Only a non-empty string ends the search; a missing key, a
                                // non-string value or an exception falls through to the default
                                // view below.
                                if (!string.IsNullOrEmpty(regValueString))
                                    return regValueString;
                            }
                        }
                }
                catch
                {
                }

                // Registry.LocalMachine uses the process's own view, which for a 32-bit process is
                // the redirected 32-bit area.
                RegistryKey regKey32 = Registry.LocalMachine.OpenSubKey(registryKey);
                if (regKey32 == null)
                    return string.Empty;
                regValue = regKey32.GetValue(valueName);
                if (regValue == null)
                    return string.Empty;
                regValueString = regValue as string;
                return regValueString;
            }
            catch { }
            return string.Empty;
        }

        public static bool IsValueHtml(string value)
        {
            try
            {
                // Matches any '<' followed, lazily and across newlines, by a '>', so "a < b > c"
                // counts as HTML; a null value throws inside the try and returns false.
                return Regex.IsMatch(value, "<(.|\n)*?>"); ;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        public static void MoveControlToCentreOfParent(Control control)
        {
            try
            {
                control.Anchor = AnchorStyles.Top;
                // With no parent the next line throws, and the catch leaves the control with only
                // its Anchor changed.
                Control parent = control.Parent;
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                }
                // For example, an 800-pixel-wide parent gives a 770-pixel control.
                control.Width = control.Parent.ClientSize.Width - 30;
                control.Height = 10;
                // With the 800-pixel parent, Left becomes (800 - 770) / 2 = 15, a 15-pixel margin
                // on each side.
                control.Left = (control.Parent.ClientSize.Width - control.Width) / 2;
            }
            catch { }
        }
    }
}
