// Stands in for the team server's work item REST endpoint (PATCH {collection}/{project}/_apis/wit/workitems/${type}):
// served on this machine by an HttpListener (https: the certificate of the prefix's port lies in Mono's
// ~/.config/.mono/httplistener, see stubs/WorkItemRest), it signs the user in against the collection's users,
// creates the work item from the json-patch body and saves it into the local store (LocalStore.cs).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.TeamFoundation.Local
{
    /// <summary>
    /// A small work item endpoint on a local prefix such as https://127.0.0.1:8443/.
    /// </summary>
    public class WorkItemRestService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        public WorkItemRestService(string prefix)
        {
            Prefix = prefix;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Prefix { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, new JObject { ["message"] = ex.Message });
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, JToken body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Checks the basic credentials (user and password) against the collection's users, then creates the item from
        /// the "add" operations on /fields/... and saves it.
        /// </summary>
        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var apis = Array.IndexOf(segments, "_apis");
            if (request.HttpMethod != "PATCH" || apis < 2 || segments.Length < apis + 4 || segments[apis + 1] != "wit" || segments[apis + 2] != "workitems" || !segments[apis + 3].StartsWith("$", StringComparison.Ordinal))
            {
                Reply(context, 404, new JObject { ["message"] = "No such resource: " + request.HttpMethod + " " + request.Url.AbsolutePath });
                return;
            }

            var collectionName = segments[apis - 2];
            var projectName = segments[apis - 1];
            var typeName = segments[apis + 3].Substring(1);
            var data = LocalStore.GetCollection(collectionName);
            if (data == null)
            {
                Reply(context, 404, new JObject { ["message"] = "TF400898: Collection " + collectionName + " does not exist." });
                return;
            }

            var header = request.Headers["Authorization"] ?? string.Empty;
            // Only a user and password found among the collection's identities sign in here,
            // unlike the service, which also takes a personal access token in the password part.
            var credentials = header.StartsWith("Basic ", StringComparison.Ordinal)
                ? Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2)
                : new string[0];
            var identity = credentials.Length == 2
                ? data.Identities.FirstOrDefault(i => string.Equals(((string)i.Attribute("account")).Split('\\').Last(), credentials[0].Split('\\').Last(), StringComparison.OrdinalIgnoreCase))
                : null;
            if (identity == null || !PasswordMatches(identity, credentials[1]))
            {
                Reply(context, 401, new JObject { ["message"] = "TF400813: The user is not authorized to access this resource." });
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var store = new TfsTeamProjectCollection(data.Uri).GetService<WorkItemStore>();
            WorkItem workItem;
            try
            {
                workItem = new WorkItem(store.Projects[projectName].WorkItemTypes[typeName]);
                foreach (var operation in JArray.Parse(body))
                {
                    var path = (string)operation["path"] ?? string.Empty;
                    // Only "add" on a /fields/ path is taken here, and anything else, such as an
                    // add on /relations/-, is answered with 400. The service also creates links
                    // from such operations.
                    if ((string)operation["op"] != "add" || !path.StartsWith("/fields/", StringComparison.Ordinal))
                    {
                        throw new ValidationException("Unsupported operation " + operation["op"] + " " + path);
                    }

                    workItem[path.Substring("/fields/".Length)] = (string)operation["value"];
                }

                workItem.Save();
            }
            catch (WorkItemTrackingException ex)
            {
                Reply(context, 400, new JObject { ["message"] = ex.Message });
                return;
            }

            var fields = new JObject();
            foreach (Field field in workItem.Fields)
            {
                if (field.Value != null)
                {
                    fields[field.ReferenceName] = JToken.FromObject(field.Value);
                }
            }

            Reply(context, 200, new JObject
            {
                ["id"] = workItem.Id,
                ["rev"] = workItem.Rev,
                ["fields"] = fields,
                ["url"] = request.Url.GetLeftPart(UriPartial.Authority) + "/" + collectionName + "/_apis/wit/workItems/" + workItem.Id
            });
        }

        /// <summary>
        /// Whether the password is the identity's: its passwordHash attribute holds "salt:hash" (Base64), the hash
        /// being PBKDF2 (10000 rounds, 32 bytes) of the password with that salt.
        /// </summary>
        private static bool PasswordMatches(XElement identity, string password)
        {
            var stored = ((string)identity.Attribute("passwordHash") ?? string.Empty).Split(':');
            if (stored.Length != 2)
            {
                return false;
            }

            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(stored[0]), 10000))
            {
                return Convert.ToBase64String(pbkdf2.GetBytes(32)) == stored[1];
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
