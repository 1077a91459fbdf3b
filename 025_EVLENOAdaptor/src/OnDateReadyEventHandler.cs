/*
 * Callback signature receiving the XDocument once data is ready.
 */
using System.Xml.Linq;

namespace EVLENO.Adaptor
{
    public delegate void OnDataReadyEventHandler(XDocument xDocument);
}
