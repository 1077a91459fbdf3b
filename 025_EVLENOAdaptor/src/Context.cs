/*
 * Mutable holder tying together the application, component, connection and adaptor in current use.
 */
using System.ComponentModel;

namespace EVLENO.Adaptor
{
    public class Context
    {
        public object Application { get; set; }
        public IComponent Component { get; set; }
        public IConnection Connection { get; set; }
        public IAdaptor Adaptor { get; set; }
    }
}
