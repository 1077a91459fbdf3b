// Stands in for the auto-updater's update web service (IAutoUpdater, SOAP over HTTP) and its library
// server: answers from a local folder on 127.0.0.1. The folder holds one sub-folder per version
// (named by the version, holding that version's setup.exe and .msi), help/ with the help file offered
// to the add-in, and TFSLib/<library>/ with the library files offered for download.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using JaltaNix.AutoUpdater.AutoUpdateService;

namespace UpdateService
{
    public class UpdateService : IAutoUpdater, IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private readonly string _folder;
        private readonly string _baseAddress;
        private readonly HttpListener _listener = new HttpListener();

        public UpdateService(string folder, string baseAddress = "http://127.0.0.1:8731/")
        {
            _folder = Path.GetFullPath(folder);
            _baseAddress = baseAddress;
            _listener.Prefixes.Add(baseAddress);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public string ServiceUrl
        {
            get { return _baseAddress + "AutoUpdater.svc"; }
        }

        public string GetLatestVersion(string currentVersion, Uri serverUri)
        {
            var latest = LatestVersionFolder();
            return latest == null ? null : Path.GetFileName(latest);
        }

        public ProjectData GetProjectDataXml(string productName)
        {
            var latest = LatestVersionFolder();
            var help = Directory.Exists(Path.Combine(_folder, "help")) ? Directory.GetFiles(Path.Combine(_folder, "help")).FirstOrDefault() : null;
            if (latest == null && help == null)
            {
                return null;
            }
            var version = latest == null ? null : Path.GetFileName(latest);
            var files = latest == null ? new string[0] : Directory.GetFiles(latest).Select(Path.GetFileName).ToArray();
            var setup = FileUrl(version, files.FirstOrDefault(f => f.Equals("setup.exe", StringComparison.OrdinalIgnoreCase)));
            var msi = FileUrl(version, files.FirstOrDefault(f => f.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)));
            return new ProjectData
            {
                productNameField = productName,
                productVersionField = version,
                helpUrl = FileUrl("help", Path.GetFileName(help)),
                helpLastModified = help == null ? DateTime.MinValue : File.GetLastWriteTimeUtc(help),
                installerLocationField = new[]
                {
                    new ProjectDataInstallerLocation { setup32BitLocationField = setup, msi32BitLocationField = msi, setup64BitLocationField = setup, msi64BitLocationField = msi }
                }
            };
        }

        private string FileUrl(string version, string fileName)
        {
            return fileName == null ? null : _baseAddress + "files/" + version + "/" + fileName;
        }

        private string LatestVersionFolder()
        {
            Version version;
            return Directory.GetDirectories(_folder)
                .Where(d => Version.TryParse(Path.GetFileName(d), out version))
                .OrderByDescending(d => Version.Parse(Path.GetFileName(d)))
                .FirstOrDefault();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }
            using (var response = context.Response)
            {
                if (context.Request.HttpMethod == "POST")
                {
                    var answer = Answer(context.Request.InputStream);
                    response.ContentType = "text/xml; charset=utf-8";
                    response.ContentLength64 = answer.Length;
                    response.OutputStream.Write(answer, 0, answer.Length);
                    return;
                }
                // "files/<version>/<name>" is a folder of _folder; "TFSLib/<library>/" is a folder of _folder/TFSLib.
                var segments = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                var relative = segments.FirstOrDefault() == "files" ? segments.Skip(1).ToArray() : segments;
                var path = Path.Combine(new[] { _folder }.Concat(relative).ToArray());
                byte[] body;
                if (relative.Contains("..") || !(File.Exists(path) || Directory.Exists(path)))
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
                else if (Directory.Exists(path))
                {
                    // A directory listing as the library server gives it: one link per file.
                    var listing = new StringBuilder("<html><body><pre>");
                    foreach (var file in Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(f => f))
                    {
                        listing.AppendFormat("<A HREF=\"/{0}/{1}\">{1}</A><br>", string.Join("/", relative), file);
                    }
                    body = Encoding.ASCII.GetBytes(listing.Append("</pre></body></html>").ToString());
                    response.ContentType = "text/html";
                }
                else
                {
                    body = File.ReadAllBytes(path);
                    response.ContentType = "application/octet-stream";
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// A SOAP 1.1 call of the service (as a basicHttpBinding client sends it): the operation's
        /// element in the body names it; the answer is its result in a SOAP envelope.
        /// </summary>
        private byte[] Answer(Stream request)
        {
            var operation = XDocument.Load(request).Descendants(Soap + "Body").Elements().First();
            var name = operation.Name.LocalName;
            var result = name == "GetProjectDataXml"
                ? (object)GetProjectDataXml((string)operation.Element(Tempuri + "productName"))
                : GetLatestVersion((string)operation.Element(Tempuri + "currentVersion"), null);
            var serializer = new DataContractSerializer(name == "GetProjectDataXml" ? typeof(ProjectData) : typeof(string), name + "Result", Tempuri.NamespaceName);
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartElement("s", "Envelope", Soap.NamespaceName);
                    writer.WriteStartElement("s", "Body", Soap.NamespaceName);
                    writer.WriteStartElement(name + "Response", Tempuri.NamespaceName);
                    serializer.WriteObject(writer, result);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// UpdateService.exe FOLDER [BASE-ADDRESS]: serves FOLDER until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var service = new UpdateService(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8731/");
            Console.WriteLine("Update service for " + args[0] + " at " + service.ServiceUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
