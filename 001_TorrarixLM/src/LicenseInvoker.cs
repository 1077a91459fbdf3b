using System.Diagnostics;
using Torrarix.LM.Qlm;

namespace Torrarix.LM
{
    /// <summary>
    /// Hands out the one license used by the whole process, and checks products for a license left
    /// by the older licensing library.
    /// </summary>
    public static class LicenseInvoker
    {
        private static readonly object lockObject = new object();
        private static ILicense license;

        public static ILicense License
        {
            get
            {
                lock (lockObject)
                {
                    if (license == null)
                    {
                        license = new FlxLmLicense();
                    }

                    return license;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the product defines in the older library and a license registered
        /// with it validates at start-up.
        /// </summary>
        public static OperationResult TryForLegacy(ProductDefinition def)
        {
            Trace.WriteLine("LicenseInvoker.TryForLegacy: Start");
            LmLicense legacyLicense = new LmLicense();
            OperationResult result = legacyLicense.DefineProduct(def);
            if (result != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                result = legacyLicense.IsAlreadyRegistered
                    ? new OperationResult(OperationStatusTypes.Success, "A legacy license is registered.")
                    : new OperationResult(OperationStatusTypes.Failed, "No legacy license is registered.");
            }

            Trace.WriteLine("LicenseInvoker.TryForLegacy: End");
            return result ?? new OperationResult(OperationStatusTypes.Failed, "Unable to define the product.");
        }
    }
}
