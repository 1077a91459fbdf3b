namespace Torrarix.LM
{
    /// <summary>
    /// This enum holds possible license types.
    /// </summary>
    public enum LicenseTypes
    {
        /// <summary>
        /// Used to represent empty license.
        /// </summary>
        None,
        /// <summary>
        /// Used to represent floating license.
        /// </summary>
        FloatingLicense,
        /// <summary>
        /// Used to represent offline license.
        /// </summary>
        OfflineLicense,
        /// <summary>
        /// Used to represent online license.
        /// </summary>
        OnLineLicense,
        /// <summary>
        /// Used to represent trial license.
        /// </summary>
        TrialLicense
    }
}
