/*
 * Internal key names with implicit values 0 to 2, in declared order.
 */
namespace Torrarix.LM
{
    internal enum RegKeyNames
    {
        LicenseType,
        ComputerID,
        IsTrialExpired
    }
}
