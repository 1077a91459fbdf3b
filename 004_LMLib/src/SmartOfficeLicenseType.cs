/*
 * Lists three license kinds, numbered 0, 1 and 2 in declared order.
 */
namespace LMLib
{
    public enum SmartOfficeLicenseType
    {
        OnlineLicense,
        OfflineLicense,
        FloatingLicense
    }
}
