using System.Security.Cryptography.X509Certificates;

namespace SmartWord4TFSCustomActions
{
    /// <summary>
    /// Trusted signer check for files whose certificate chain does not verify: a file is trusted
    /// when its signer certificate is in the Trusted Publishers store of the user or the machine.
    /// An unsigned file throws.
    /// </summary>
    internal static class SignLib
    {
        public static bool IsTrusted(string filePath)
        {
            var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));

            foreach (var storeLocation in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.TrustedPublisher, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, signer.Thumbprint, false).Count > 0;
                store.Close();

                if (found)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
