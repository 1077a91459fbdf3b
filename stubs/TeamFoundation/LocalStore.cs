// Stands in for the team server itself: a local store of team project collections, one XML file per
// collection in a folder named by the TFS_LOCAL_STORE environment variable or the "TfsLocalStore" app
// setting (default: the TfsStore folder beside the program, holding the shipped sample collection).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.Local
{
    /// <summary>
    /// The folder of collection files and the collections loaded from it.
    /// </summary>
    public static class LocalStore
    {
        public const string EnvironmentVariable = "TFS_LOCAL_STORE";
        public const string AppSettingName = "TfsLocalStore";
        public const string ServerUrl = "http://localhost:8080/tfs";

        private static readonly Dictionary<string, CollectionData> Loaded = new Dictionary<string, CollectionData>(StringComparer.OrdinalIgnoreCase);

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = ConfigurationManager.AppSettings.Get(AppSettingName);
                }

                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TfsStore");
                }

                return Path.GetFullPath(folder);
            }
        }

        public static IEnumerable<string> CollectionNames
        {
            get
            {
                return Directory.Exists(Folder)
                    ? Directory.GetFiles(Folder, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n)
                    : Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Finds the collection a url names (http://localhost:8080/tfs/Name); null when no file holds it.
        /// </summary>
        public static CollectionData GetCollection(Uri uri)
        {
            var segments = uri.AbsolutePath.Trim('/').Split('/');
            var name = Uri.UnescapeDataString(segments.Last());
            return GetCollection(name);
        }

        public static CollectionData GetCollection(string name)
        {
            lock (Loaded)
            {
                var path = Path.Combine(Folder, name + ".xml");
                CollectionData data;
                if (Loaded.TryGetValue(path, out data) && File.GetLastWriteTimeUtc(path) == data.ReadTime)
                {
                    return data;
                }

                if (!File.Exists(path))
                {
                    return null;
                }

                // First read, or the file changed on disk since it was read or written here (another user's change).
                data = new CollectionData(path);
                Loaded[path] = data;
                return data;
            }
        }
    }

    /// <summary>
    /// One collection file: its projects, field definitions, link types, work items and links.
    /// </summary>
    public class CollectionData
    {
        private readonly object _sync = new object();

        public CollectionData(string path)
        {
            FilePath = path;
            ReadTime = File.GetLastWriteTimeUtc(path);
            Document = XDocument.Load(path);
        }

        /// <summary>The file's write time when it was last read or written here.</summary>
        public DateTime ReadTime { get; private set; }

        public string FilePath { get; private set; }

        public XDocument Document { get; private set; }

        public XElement Root => Document.Root;

        public string Name => (string)Root.Attribute("name") ?? Path.GetFileNameWithoutExtension(FilePath);

        public Guid Id => Guid.Parse((string)Root.Attribute("id"));

        public Uri Uri => new Uri(LocalStore.ServerUrl + "/" + Uri.EscapeDataString(Name));

        public string AttachmentFolder => Path.Combine(Path.GetDirectoryName(FilePath), Name + ".attachments");

        public XElement CurrentUser
        {
            get
            {
                var account = (string)Root.Attribute("user");
                return Identities.FirstOrDefault(i => (string)i.Attribute("account") == account) ?? Identities.FirstOrDefault();
            }
        }

        public IEnumerable<XElement> Identities => Root.Elements("identities").Elements("identity");

        public IEnumerable<XElement> Projects => Root.Elements("project");

        public IEnumerable<XElement> FieldDefinitions => Root.Elements("fieldDefinitions").Elements("field");

        public IEnumerable<XElement> LinkTypes => Root.Elements("linkTypes").Elements("linkType");

        public IEnumerable<XElement> WorkItems => Root.Elements("workItems").Elements("workItem");

        public IEnumerable<XElement> Links => Root.Elements("links").Elements("link");

        public XElement GetWorkItem(int id) => WorkItems.FirstOrDefault(w => (int)w.Attribute("id") == id);

        public XElement FieldDefinition(string nameOrRef)
        {
            return FieldDefinitions.FirstOrDefault(f => string.Equals((string)f.Attribute("ref"), nameOrRef, StringComparison.OrdinalIgnoreCase))
                   ?? FieldDefinitions.FirstOrDefault(f => string.Equals((string)f.Attribute("name"), nameOrRef, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs a change on the document under the store lock and writes the file.
        /// </summary>
        public T Change<T>(Func<T> change)
        {
            lock (_sync)
            {
                var result = change();
                Document.Save(FilePath);
                ReadTime = File.GetLastWriteTimeUtc(FilePath);
                return result;
            }
        }

        public int NextWorkItemId()
        {
            var workItems = Root.Element("workItems");
            if (workItems == null)
            {
                workItems = new XElement("workItems");
                Root.Add(workItems);
            }

            var next = Math.Max((int?)workItems.Attribute("next") ?? 1, WorkItems.Select(w => (int)w.Attribute("id") + 1).DefaultIfEmpty(1).Max());
            workItems.SetAttributeValue("next", next + 1);
            return next;
        }

        public XElement LinksElement
        {
            get
            {
                var links = Root.Element("links");
                if (links == null)
                {
                    links = new XElement("links");
                    Root.Add(links);
                }

                return links;
            }
        }
    }
}
