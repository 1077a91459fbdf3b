/*
 * Metadata an adaptor returns, exposing only a read-only EVLENOProperties object.
 */
using EVLENO.Domain.ContentControl.Xml;

namespace EVLENO.Adaptor
{
    public interface IMetaData
    {
        EVLENOProperties Properties { get; }
    }
}
