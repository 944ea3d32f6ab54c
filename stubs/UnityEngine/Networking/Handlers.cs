// Part of the Unity engine stand-in: the upload and download handlers of UnityWebRequest, and the
// sections of a multipart form.
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    /// <summary>
    /// Unlike Unity, where DownloadHandler is IDisposable and holds native memory, this stub has no
    /// disposal; UnityWebRequest fills `received` once, after the whole body has been read.
    /// </summary>
    public class DownloadHandler
    {
        // Set by UnityWebRequest when the response body has arrived.
        internal byte[] received;

        public byte[] data { get { return received; } }
        public string text { get { return received == null ? "" : Encoding.UTF8.GetString(received); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data) : this(name, Encoding.UTF8.GetBytes(data), "text/plain; charset=utf-8") { }
        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.contentType = contentType;
        }

        public string sectionName { get; private set; }
        public byte[] sectionData { get; private set; }
        public string fileName { get { return null; } }
        public string contentType { get; private set; }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            sectionName = name;
            sectionData = data;
            this.fileName = fileName ?? "file.dat";
            this.contentType = contentType ?? "application/octet-stream";
        }

        public string sectionName { get; private set; }
        public byte[] sectionData { get; private set; }
        public string fileName { get; private set; }
        public string contentType { get; private set; }
    }
}
