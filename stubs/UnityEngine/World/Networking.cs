// Stand-in for Unity's UnityWebRequest: real HTTP through System.Net.Http on a background task, polled by coroutines.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class DownloadHandler : IDisposable
    {
        /// <summary>
        /// A background read loop passes bytes to the handler as they arrive, and result and error
        /// are set before done, so a coroutine that sees done also sees the final outcome.
        /// </summary>
        protected MemoryStream buf = new MemoryStream();
        public byte[] data { get { lock (buf) return buf.ToArray(); } }
        public string text => Encoding.UTF8.GetString(data);
        internal virtual void Receive(byte[] b, int n) { lock (buf) buf.Write(b, 0, n); }
        internal virtual void Finish(bool ok) { }
        public virtual void Dispose() { }
    }

    public partial class DownloadHandlerBuffer : DownloadHandler { }

    public partial class DownloadHandlerFile : DownloadHandler
    {
        readonly string path; FileStream fs;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) { this.path = path; }
        internal override void Receive(byte[] b, int n)
        {
            if (fs == null) { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); fs = new FileStream(path, FileMode.Create, FileAccess.Write); }
            fs.Write(b, 0, n);
        }
        internal override void Finish(bool ok)
        {
            if (fs == null && ok) Receive(new byte[0], 0);
            fs?.Dispose(); fs = null;
            if (!ok && removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly HttpRequestMessage msg;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation op;
        long total = -1, got;
        volatile bool done;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref got);
        public float downloadProgress => done ? 1f : total > 0 ? (float)Interlocked.Read(ref got) / total : 0f;

        public UnityWebRequest(string url, string method)
        {
            this.url = url; this.method = method;
            msg = new HttpRequestMessage(new HttpMethod(method), url);
        }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        /// <summary>
        /// This uses .NET's request header collection, so headers that .NET treats as content
        /// headers, such as Content-Type, are dropped without error here, while Unity accepts them.
        /// </summary>
        public void SetRequestHeader(string name, string value) => msg.Headers.TryAddWithoutValidation(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(Run);
            return op;
        }

        async Task Run()
        {
            var h = downloadHandler;
            Result r = Result.Success; string err = null;
            try
            {
                using var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)resp.StatusCode;
                total = resp.Content.Headers.ContentLength ?? -1;
                using var s = await resp.Content.ReadAsStreamAsync(cancel.Token);
                var b = new byte[81920]; int n;
                while ((n = await s.ReadAsync(b, 0, b.Length, cancel.Token)) > 0)
                {
                    try { h?.Receive(b, n); }
                    catch (Exception e) { r = Result.DataProcessingError; err = e.Message; break; }
                    Interlocked.Add(ref got, n);
                }
                if (r == Result.Success && !resp.IsSuccessStatusCode) { r = Result.ProtocolError; err = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
            }
            catch (OperationCanceledException) { r = Result.ConnectionError; err = aborted ? "Request aborted" : "Request timeout"; }
            catch (Exception e) { r = Result.ConnectionError; err = e.InnerException?.Message ?? e.Message; }
            try { h?.Finish(r == Result.Success); }
            catch (Exception e) { if (r == Result.Success) { r = Result.DataProcessingError; err = e.Message; } }
            error = err; result = r;
            Thread.MemoryBarrier();
            done = true;
            op.Complete();
        }

        bool aborted;
        public void Abort() { if (op != null && !done) { aborted = true; cancel.Cancel(); } }
        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            msg.Dispose();
        }
    }
}
