// Stand-in for the capability request types of the .NET licence client
// (FlxDotNetClient): request options and the request data sent to the licence server. A request is
// written as a small XML document.
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    public class FeatureData
    {
        public FeatureData(string name, string version, int count)
        {
            this.Name = name;
            this.Version = version;
            this.Count = count;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public int Count { get; private set; }
    }

    public interface ICapabilityRequestOptions
    {
        bool ForceResponse { get; set; }

        bool ServedBuffer { get; set; }

        void AddRightsId(string rightsId, int count);

        void AddDesiredFeature(FeatureData feature);

        void AddVendorDictionaryItem(string key, string value);
    }

    public interface ICapabilityRequestData
    {
        byte[] ToArray();
    }

    internal class CapabilityRequestOptions : ICapabilityRequestOptions
    {
        internal readonly List<KeyValuePair<string, int>> RightsIds = new List<KeyValuePair<string, int>>();
        internal readonly List<FeatureData> DesiredFeatures = new List<FeatureData>();
        internal readonly Dictionary<string, string> VendorItems = new Dictionary<string, string>();

        public bool ForceResponse { get; set; }

        public bool ServedBuffer { get; set; }

        public void AddRightsId(string rightsId, int count)
        {
            this.RightsIds.Add(new KeyValuePair<string, int>(rightsId, count));
        }

        public void AddDesiredFeature(FeatureData feature)
        {
            this.DesiredFeatures.Add(feature);
        }

        public void AddVendorDictionaryItem(string key, string value)
        {
            this.VendorItems[key] = value;
        }
    }

    internal class CapabilityRequestData : ICapabilityRequestData
    {
        private readonly XDocument document;

        internal CapabilityRequestData(CapabilityRequestOptions options, string hostType, string hostName, string storageId)
        {
            XElement root = new XElement("CapabilityRequest",
                new XAttribute("hostType", hostType ?? string.Empty),
                new XAttribute("hostName", hostName ?? string.Empty),
                new XAttribute("storage", storageId ?? string.Empty),
                new XAttribute("forceResponse", options.ForceResponse),
                new XAttribute("servedBuffer", options.ServedBuffer));
            foreach (KeyValuePair<string, int> rightsId in options.RightsIds)
            {
                root.Add(new XElement("RightsId", new XAttribute("id", rightsId.Key ?? string.Empty), new XAttribute("count", rightsId.Value)));
            }

            foreach (FeatureData feature in options.DesiredFeatures)
            {
                root.Add(new XElement("DesiredFeature", new XAttribute("name", feature.Name ?? string.Empty), new XAttribute("version", feature.Version ?? string.Empty), new XAttribute("count", feature.Count)));
            }

            foreach (KeyValuePair<string, string> item in options.VendorItems)
            {
                root.Add(new XElement("VendorItem", new XAttribute("name", item.Key), new XAttribute("value", item.Value ?? string.Empty)));
            }

            this.document = new XDocument(root);
        }

        public byte[] ToArray()
        {
            return Encoding.UTF8.GetBytes(this.document.ToString(SaveOptions.DisableFormatting));
        }
    }
}
