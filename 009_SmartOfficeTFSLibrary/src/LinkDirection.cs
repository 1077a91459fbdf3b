using EVLENO.Adaptor;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Direction followed when walking links between work items.
    /// </summary>
    public enum LinkDirection
    {
        ForwardLink,
        ReverseLink,
        BiDirectionLink,

        // The same directions under the names the version libraries use.
        Forward = ForwardLink,
        Reverse = ReverseLink,
        Both = BiDirectionLink,
        None = BiDirectionLink
    }
}
