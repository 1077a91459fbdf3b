/*
 * Reads the motherboard serial number through WMI and reports whether a usable one exists.
 * Unusable values and errors become an empty string, and the property caches only a nonblank
 * serial in a static field.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace LMLib
{
    public class Utility
    {
        private static string _motherboardSerial = string.Empty;
        public static string GetMotherBoardSerial()
        {


            try
            {
                // Connects to the local machine's root\cimv2 namespace by machine name and binds
                // directly to the Win32_BaseBoard instance whose Tag is "Base Board".
                ManagementScope theScope = new ManagementScope("\\\\" + System.Environment.MachineName + "\\root\\cimv2");
                theScope.Connect();
                ManagementPath theMgtPath = new ManagementPath("Win32_BaseBoard.Tag=\"Base Board\"");

                ManagementObject theMotherBoard = new ManagementObject(theScope, theMgtPath, new ObjectGetOptions());


                PropertyData theSerialNumber = theMotherBoard.Properties["SerialNumber"];

                Trace.WriteLine("GetMotherBoardSerial == " + Convert.ToString(theSerialNumber.Value));

                // Convert.ToString turns a null property value into an empty string; the values
                // "none" and "0", in any letter case, are also reported as empty.
                var currentValue = Convert.ToString(theSerialNumber.Value);
                if (currentValue.ToLower() == "none" || currentValue.ToLower() == "0")
                {
                    return string.Empty;
                }
                else return Convert.ToString(theSerialNumber.Value);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            catch
            {
            }

            // Any failure, including a failed connection or a missing instance, gives an empty
            // string.
            return string.Empty;
        }

        public static bool IsMotherBoardSerialNonEmpty
        {
            get
            {
                try
                {
                    // Only a nonblank serial is cached, so while the board reports none, each
                    // access repeats the WMI query.
                    if (string.IsNullOrEmpty(_motherboardSerial) || string.IsNullOrWhiteSpace(_motherboardSerial))
                    {
                        _motherboardSerial = GetMotherBoardSerial();
                        if (!string.IsNullOrEmpty(_motherboardSerial) && !string.IsNullOrWhiteSpace(_motherboardSerial))
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.Message);
                }
                return false;
            }
        }
    }
}
