/*
 * Builds JSON Patch requests for a work-item REST API, sends them with Basic authentication, and
 * can read a single work item back. Callers make RestDataElement entries with
 * CreateJsonDataElement and a target address with CreateRestUrlForCreateWorkItem, then pass both
 * to SendPublishRequest. SendPublishRequest blocks on SendAsyncPublishRequest, which serializes
 * the list and sends it through PatchAsync as an HTTP PATCH. RestGetWorkitem fetches one item,
 * deserializes it into WorkItemDetails and prints its fields to the console. No state is shared
 * between calls, because each request creates and disposes its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using EVLENO.Utility;

namespace SmartOffice.TFSRestClient
{
    public static class RestUtility
    {     
        /// <summary>
        /// Waits on the async version and returns its result; any exception that escapes the wait
        /// gives false.
        /// </summary>
        public static bool SendPublishRequest(string userName, string password, string restUrl, List<RestDataElement> listOfFields)
        {
            try
            {
                return SendAsyncPublishRequest(userName, password, restUrl, listOfFields).Result;
            }
            catch (Exception)
            { 
                
            }
            return false;
        }
        public static async Task<bool> SendAsyncPublishRequest(string userName, string password, string restUrl, List<RestDataElement> listOfFields)
        {
            try
            {
                // An empty credential or URL, or a null or empty field list, returns false before
                // any request is made.
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(restUrl) || listOfFields == null || listOfFields.Count == 0)
                {
                    return false;
                }

                using (HttpClient client = new HttpClient())
                {
                    var url = restUrl;
                   
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json-patch+json"));
                    // Basic credentials are "user:password" as ASCII bytes, then Base64; for
                    // example "a:b" becomes the header value "Basic YTpi".
                    var byteArray = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", userName, password));

                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Basic", Convert.ToBase64String(byteArray));
                    
                    // Json.NET writes the list as a JSON array of objects keyed op, path and
                    // value, taken from the JsonProperty names on RestDataElement.
                    var contentToPost = new StringContent(JsonConvert.SerializeObject(listOfFields), Encoding.UTF8, "application/json-patch+json");

                    // EnsureSuccessStatusCode throws on a non-success status, which moves control
                    // to the catch block and so to a false return.
                    using (HttpResponseMessage response = PatchAsync(client, url, contentToPost).Result)
                    {
                        var responseMessage = response.EnsureSuccessStatusCode();
                        var responseBodyAsText = await response.Content.ReadAsStringAsync();
                        return responseMessage.IsSuccessStatusCode;
                    }
                }
            }
           
            catch (Exception ex)
            {
                // The exception is logged, then execution falls through to the false return below.
                LoggingHelper.LogException(typeof(RestUtility), ex);
            }
            return false;
        }

        /// <summary>
        /// The "/fields/" prefix is added when restSection equals RestSection.Field, which Fields
        /// also equals; referenceName "System.Title" then gives the path "/fields/System.Title".
        /// </summary>
        public static RestDataElement CreateJsonDataElement(string referenceName, string value, string operation, RestSection restSection)
        {
            string stringRestSection = string.Empty;

            if (restSection == RestSection.Field)
            {
                stringRestSection = "/fields/";
            }

            return new RestDataElement()
            {
                Operation = operation,
                Path = stringRestSection + referenceName,
                Value = value
            };
        }

        /// <summary>
        /// Builds the request with a PATCH method made from its name, and sends it only when a
        /// client is given; a null client returns null.
        /// </summary>
        private static async Task<HttpResponseMessage> PatchAsync(HttpClient client, string requestUri, HttpContent content)
        {
            HttpResponseMessage result = null;
            var method = new System.Net.Http.HttpMethod("PATCH");

            var request = new HttpRequestMessage(method, requestUri)
            {
                Content = content
            };

            if (client != null)
            {
                 result = await client.SendAsync(request).ConfigureAwait(false);
            }

            if (result != null)
            {
                return result;
            }
            return null;
        }

        public static string CreateRestUrlForCreateWorkItem(string account, string defaultCollection, string project, string workitemType, string version = "1.0")
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(defaultCollection) || string.IsNullOrEmpty(project) || string.IsNullOrEmpty(workitemType))
            {
                return string.Empty;
            }
            var restUrl = string.Format("https://{0}/{1}/{2}/_apis/wit/workitems/${3}?api-version={4}", account, defaultCollection, project, workitemType, version);
            return restUrl;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it, and every exception is caught
        /// inside it without a trace.
        /// </summary>
        public static async void RestGetWorkitem(string username, string password, string workitemId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));

                    var byteArray = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", username, password));
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Basic", Convert.ToBase64String(byteArray));

                    // The work item id is put into the path as given, without any
                    // encoding.
                    var url = string.Format("https://devops-account.example/defaultcollection/_apis/wit/workitems/{0}?api-version=1.0", workitemId);

                    using (HttpResponseMessage response = client.GetAsync(url).Result)
                    {
                        response.EnsureSuccessStatusCode();
                        var json = await response.Content.ReadAsStringAsync();
                        var wi = JsonConvert.DeserializeObject<WorkItemDetails>(json);

                        // Each field is printed as its key, a colon, a tab and its value.
                        foreach (KeyValuePair<string, string> p in wi.fields)
                        {

                            Console.WriteLine(p.Key + ":\t" + p.Value);
                        }
                    }
                }
            }

            catch
            {
            }

        }

        /// <summary>
        /// Passes the text straight to Json.NET's generic DeserializeObject.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Target shape for a work-item response; Json.NET matches these public fields to JSON names
    /// without regard to case by default.
    /// </summary>
    public class WorkItemDetails
    {
        public string id;
        public string rev;
        public IDictionary<string, string> fields;
        public string Url;
    }

    /// <summary>
    /// One JSON Patch operation; the attributes set the lowercase names used when it is serialized.
    /// </summary>
    public class RestDataElement
    {
        [JsonProperty(PropertyName = "op")]
        public string Operation { get; set; }
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    public enum RestSection
    {
        /// <summary>
        /// Fields is declared with the same underlying value, so the two names compare equal.
        /// </summary>
        Field,

        // The add-in names the same section Fields.
        Fields = Field
    }
}
