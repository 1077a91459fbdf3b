/*
 * Host application callbacks an adaptor uses: current context, schema display, connection and
 * publish notifications.
 */
using EVLENO.XSD;

namespace EVLENO.Adaptor
{
    public interface ISmartApplication
    {
        Context CurrentContext { get; }
        void OpenInformationStructure(Schema schema);
        void ConnectionEstablished();
        void ConnectionEstablishedWithSchema();
        void Publish();
        void BeforeConnect();
    }
}
