/*
 * Exposes the adaptor library's DataReference under this namespace, adding no members.
 */
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public class DataReference : EVLENO.Adaptor.DataReference
    {
        public DataReference()
        {
        }
    }
}
