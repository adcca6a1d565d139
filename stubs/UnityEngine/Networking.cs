// Stand-in for the Unity engine: UnityWebRequest and its handlers, over HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Runs on a background task once sent. Errors as the engine words them: "Request timeout"
    /// when timeout (seconds, 0 = none) runs out, "Cannot connect to destination host",
    /// "Cannot resolve destination host", "Malformed URL", and for a status of 400 or more
    /// "HTTP/1.1 404 Not Found" style text. Without a download handler the body is discarded.
    ///
    /// Setting: when the environment variable CALRORA_BACKEND_URL (for example
    /// http://127.0.0.1:8085) is set, a request to sdk.backend.example or a host ending in
    /// .adnetwork.example goes to that scheme, host and port instead, same path and query, with
    /// the original host in the header X-Original-Host. It is read at every request.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = false, UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Dispose only cancels this source; Unity's Dispose also disposes the upload and download
        /// handlers by default.
        /// </summary>
        private readonly CancellationTokenSource abort = new CancellationTokenSource();
        private Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        private UnityWebRequestAsyncOperation operation;
        private volatile bool done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// These setters, like SetRequestHeader, keep working after SendWebRequest here; Unity
        /// throws InvalidOperationException once the request has been sent.
        /// </summary>
        public string url { get; set; }

        public string method { get; set; }

        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone => done;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => done && !isNetworkError && responseCode >= 400;

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a request header with a null or empty name");
            }

            requestHeaders[name] = value ?? throw new ArgumentException("Cannot set a request header with a null value");
        }

        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var value) ? value : null;

        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its properties cannot be changed");
            }

            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(RunAsync);
            return operation;
        }

        /// <summary>Aborts a request in flight; harmless when repeated.</summary>
        public void Dispose() => abort.Cancel();

        private async Task RunAsync()
        {
            using var timeoutSource = new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort.Token, timeoutSource.Token);
            if (timeout > 0)
            {
                timeoutSource.CancelAfter(TimeSpan.FromSeconds(timeout));
            }

            try
            {
                using var request = BuildRequest();
                using var response = await Client.SendAsync(request, linked.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                responseCode = (long)response.StatusCode;
                downloadHandler?.Receive(body);
                if (responseCode >= 400)
                {
                    error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {responseCode} {response.ReasonPhrase}";
                }
            }
            catch (OperationCanceledException) when (timeoutSource.IsCancellationRequested)
            {
                Fail("Request timeout");
            }
            catch (OperationCanceledException)
            {
                Fail("Request aborted");
            }
            catch (Exception exception) when (exception is UriFormatException || exception is ArgumentException)
            {
                Fail("Malformed URL");
            }
            catch (HttpRequestException exception)
            {
                var unresolved = exception.InnerException is SocketException socket && socket.SocketErrorCode == SocketError.HostNotFound;
                Fail(unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception exception)
            {
                Fail(exception.Message);
            }
            finally
            {
                done = true;
            }
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        private HttpRequestMessage BuildRequest()
        {
            var target = new Uri(url, UriKind.Absolute);
            var request = new HttpRequestMessage(new HttpMethod(method), MapHost(target, out var originalHost));
            if (originalHost != null)
            {
                request.Headers.TryAddWithoutValidation("X-Original-Host", originalHost);
            }

            if (uploadHandler?.data != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", GetRequestHeader("Content-Type") ?? "application/octet-stream");
            }

            foreach (var header in requestHeaders.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return request;
        }

        private static Uri MapHost(Uri target, out string originalHost)
        {
            originalHost = null;
            var backend = Environment.GetEnvironmentVariable("CALRORA_BACKEND_URL");
            var host = target.Host.ToLowerInvariant();
            if (string.IsNullOrEmpty(backend) || !(host == "sdk.backend.example" || host.EndsWith(".adnetwork.example")))
            {
                return target;
            }

            var destination = new Uri(backend, UriKind.Absolute);
            originalHost = target.Authority;
            return new UriBuilder(target) { Scheme = destination.Scheme, Host = destination.Host, Port = destination.Port }.Uri;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        internal override bool IsDone() => request.isDone;
    }

    public class UploadHandler
    {
        internal UploadHandler()
        {
        }

        /// <summary>
        /// There is no public getter here; Unity's UploadHandler.data can be read by any code.
        /// </summary>
        internal byte[] data { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>Keeps the body received; data is null when no byte arrived, as in the engine.</summary>
    public abstract class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        public byte[] data { get; private set; }

        public string text => data == null ? string.Empty : Encoding.UTF8.GetString(data);

        internal void Receive(byte[] body) => data = body.Length > 0 ? body : null;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Reads WAV bytes into a clip; no clip for anything it cannot read.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType audioType;
        private AudioClip clip;

        /// <summary>
        /// This constructor is internal here; Unity's DownloadHandlerAudioClip has a public
        /// constructor taking a URL and an AudioType.
        /// </summary>
        internal DownloadHandlerAudioClip(AudioType audioType)
        {
            this.audioType = audioType;
        }

        /// <summary>
        /// Only stored here and changes nothing; in Unity it makes the clip stream, playable before
        /// the download finishes.
        /// </summary>
        public bool streamAudio { get; set; }

        /// <summary>
        /// Only WAV gives a clip here; Unity also decodes other types, such as OGGVORBIS.
        /// </summary>
        public AudioClip audioClip => clip ??= audioType == AudioType.WAV ? AudioClip.FromWav(data, string.Empty) : null;
    }

    /// <summary>Gives a texture of the size in PNG or JPEG bytes; none for other bytes (GIF included).</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D texture;

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!www.isDone)
            {
                throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            }

            if (!(www.downloadHandler is DownloadHandlerTexture handler))
            {
                throw new InvalidOperationException("Can't get content from a downloadHandler that is not a DownloadHandlerTexture");
            }

            // The texture only takes its size from the image header, so its pixels read as all
            // zero; Unity decodes the image into the texture.
            return handler.texture ??= Texture2D.FromImageHeader(handler.data, string.Empty);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(audioType) };
    }
}
