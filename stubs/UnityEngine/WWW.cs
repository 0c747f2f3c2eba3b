// Stands in for UnityEngine.WWW: a real HTTP GET (HttpClient) that a coroutine can yield on.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private byte[] body = new byte[0];
        private string failure;
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        private Texture2D image;

        private readonly string url;

        public WWW(string url)
        {
            this.url = url;
            Fetch();
        }

        private WWW(string url, int status, string text)
        {
            this.url = url;
            Finish(status, new HttpResponseMessage((System.Net.HttpStatusCode)status).ReasonPhrase, Encoding.UTF8.GetBytes(text ?? string.Empty), null);
        }

        /// <summary>An already finished request, for other stand-ins that answer locally.</summary>
        internal static WWW CreateFinished(string url, int status, string text)
        {
            return new WWW(url, status, text);
        }

        private async void Fetch()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, cancel.Token).ConfigureAwait(false))
                {
                    byte[] bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    Dictionary<string, string> h = new Dictionary<string, string>();
                    foreach (var pair in response.Headers) h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
                    foreach (var pair in response.Content.Headers) h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
                    Finish((int)response.StatusCode, response.ReasonPhrase, bytes, h);
                }
            }
            catch (Exception e)
            {
                failure = e is OperationCanceledException ? "Request aborted" : e.Message;
                done = true;
            }
        }

        private void Finish(int status, string reason, byte[] bytes, Dictionary<string, string> h)
        {
            if (h != null) headers = h;
            headers["STATUS"] = string.Format("HTTP/1.1 {0} {1}", status, reason);
            body = bytes;
            if (status < 200 || status >= 300) failure = string.Format("{0} {1}", status, reason);
            done = true;
        }

        public override bool keepWaiting { get { return !done; } }

        /// <summary>Null on success; otherwise the status ("404 Not Found") or the transport error.</summary>
        public string error { get { return done ? failure : null; } }

        public byte[] bytes { get { return done ? body : new byte[0]; } }

        public string text { get { return done ? Encoding.UTF8.GetString(body) : string.Empty; } }

        /// <summary>Header names in upper case; "STATUS" holds the status line.</summary>
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>A texture of the PNG's size when the body is a PNG, else null.</summary>
        public Texture2D texture
        {
            get
            {
                // Only a PNG header is read, giving a blank texture of its size, cached for later
                // reads; JPEG or undecodable data gives null here, while Unity decodes JPEG and
                // PNG, shows a small question-mark image otherwise, and allocates a new texture on
                // each access.
                if (image == null && done && body.Length >= 24 && body[0] == 0x89 && body[1] == 'P' && body[2] == 'N' && body[3] == 'G')
                    image = new Texture2D(BigEndian(body, 16), BigEndian(body, 20));
                return image;
            }
        }

        private static int BigEndian(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }
}
