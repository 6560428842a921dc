// Stand-in of the Unity engine's web access: WWWForm, WWW (local files) and UnityEngine.Networking
// (UnityWebRequest over real HTTP in the background); also the UnityEngine.Windows namespace.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            var part = new ByteArrayContent(contents);
            part.Headers.ContentType = new MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            content.Add(part, fieldName, fileName ?? "file.dat");
        }
    }

    // Only "file://" URLs, read at once.
    public class WWW
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            while (path.StartsWith("//"))
            {
                path = path.Substring(1);
            }
            texture = new Texture2D { bytes = File.ReadAllBytes(path), name = Path.GetFileNameWithoutExtension(path) };
        }

        public Texture2D texture { get; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes = Array.Empty<byte>();

        public byte[] data => bytes;
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// The downloaded bytes are kept as they came, not decoded, unlike Unity, which decodes the
        /// image into the texture.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) => new Texture2D { bytes = www.downloadHandler.data };
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress, Success, ConnectionError, ProtocolError, DataProcessingError
        }

        static readonly HttpClient client = new HttpClient();
        readonly string url;
        readonly HttpMethod method;
        HttpContent content;
        volatile bool done;
        volatile float up, down;

        internal UnityWebRequest(string url, HttpMethod method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, HttpMethod.Post) { content = formData.content };
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isDone => done;
        public float uploadProgress => up;
        public float downloadProgress => down;
        public Result result { get; private set; }
        public string error { get; private set; }

        /// <summary>
        /// Returns nothing, unlike Unity, which returns an async operation, so callers poll isDone.
        /// Progress also jumps from 0 to 1, where Unity reports it as data moves.
        /// </summary>
        public void SendWebRequest()
        {
            Task.Run(async () =>
            {
                try
                {
                    using var request = new HttpRequestMessage(method, url) { Content = content };
                    using HttpResponseMessage response = await client.SendAsync(request);
                    up = 1;
                    downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
                catch (Exception)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host";
                }
                down = 1;
                done = true;
            });
        }

        // The managed stand-in holds no native buffers; the downloaded bytes go with the handler.
        public void Dispose()
        {
            downloadHandler = null;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, HttpMethod.Get) { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine.Windows
{
    // The namespace is imported by a script that uses nothing from it.
    public static class Crypto
    {
    }
}
