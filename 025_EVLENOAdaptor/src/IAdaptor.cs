/*
 * Contract for a data-source adaptor: it creates connections and, through an IConnection, supplies
 * schema, data XML, metadata and references to the smart application it serves.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;

namespace EVLENO.Adaptor
{
    public interface IAdaptor
    {
        string Name { get; }
        byte[] Icon { get; }
        ISmartApplication SmartApplication { get; }

        IConnection CreateConnection();
        Schema GetSchema(IConnection connection);
        /// <summary>
        /// The optional handler matches OnDataReadyEventHandler, which is passed an XDocument; null
        /// means no callback is given.
        /// </summary>
        XDocument GetDataXml(IConnection connection, OnDataReadyEventHandler handler = null);
        XDocument GetDataXml(IConnection connection, IDataFilter filter);
        IMetaData GetMetaData(IConnection connection);
        void CheckForUpdates(IConnection connection, IList<DataReference> dataReferences, XDocument xDocument);
        DataReference GetDataReference(IConnection connection, XObject data);
        Dictionary<XName, IName> FindMatch(XObject sourceData, Element targetElement, ComplexType targetComplexType);
        /// <summary>
        /// All three ribbon arguments are typed as object, so implementations must cast them.
        /// </summary>
        void UpdateRibbon(object ribbonTab, object ribbonBase, object factory);
        XDocument Sync(IConnection connection, IDataFilter filter, XDocument document);
        void SetProjectProperties(IConnection connection, EVLENOProperties evlenoProperties);
    }
}
