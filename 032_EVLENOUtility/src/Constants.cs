namespace EVLENO.Utility
{
    /// <summary>
    /// Shared constants of the smart-document code. The parts name this class only through aliases
    /// (`SmartConstants`, `Constants`) and read none of its members yet.
    /// </summary>
    public static class Constants
    {
    }
}
