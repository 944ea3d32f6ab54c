// Part of the Unity engine stand-in: UnityEngine.Networking.UnityWebRequest, real HTTP on one shared
// HttpClient. SendWebRequest runs the exchange as a Task; its operation is done when the exchange ends.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Task exchange;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isDone { get { return exchange != null && exchange.IsCompleted; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        // A multipart/form-data body, one part per section.
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");
            var body = new List<byte>();
            void Add(string text) { body.AddRange(Encoding.UTF8.GetBytes(text)); }
            foreach (var section in multipartFormSections)
            {
                Add("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"");
                if (section.fileName != null) Add("; filename=\"" + section.fileName + "\"");
                Add("\r\n");
                if (section.contentType != null) Add("Content-Type: " + section.contentType + "\r\n");
                Add("\r\n");
                body.AddRange(section.sectionData ?? new byte[0]);
                Add("\r\n");
            }
            Add("--" + boundary + "--\r\n");
            var upload = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        /// <summary>
        /// Unity throws InvalidOperationException when a header is set after SendWebRequest; this
        /// stub accepts it, and a header added once Exchange has copied the headers is never sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) { headers[name] = value; }

        string GetRequestHeader(string name) { return headers.TryGetValue(name, out var value) ? value : null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (exchange != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            exchange = Task.Run(Exchange);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Exchange()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type",
                            GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream");
                    }
                    foreach (var header in headers)
                        if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using (var response = await client.SendAsync(message).ConfigureAwait(false))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        // Unity's DownloadHandlerBuffer fills while the download runs; here data
                        // appears only after the full body arrives, so nothing is readable before
                        // isDone.
                        if (downloadHandler != null) downloadHandler.received = data;
                        responseCode = (long)response.StatusCode;
                        if (responseCode >= 400)
                            error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
            }
        }

        /// <summary>
        /// Empty here, while Unity frees the request's native resources; the exchange keeps
        /// running, and the handlers still get their results.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }
}
