using System;

namespace JaltaNix.License
{
    static class Program
    {

        /// <summary>
        /// Main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            // All argument and runtime errors are caught and traced inside the manager, so the
            // process exit code does not reflect failure.
            LicensingManager licensingManager = new LicensingManager(arguments);
            licensingManager.RunAutoLicensing();
        }
    }
}
