// Stands in for Paroxe PDF Renderer's PDFWebRequest: downloads a PDF over HTTP.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Paroxe.PdfRenderer
{
    public class PDFWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly string url;
        private Task task;
        private long received;
        private long total = -1;

        public PDFWebRequest(string url)
        {
            this.url = url;
        }

        public byte[] bytes { get; private set; }
        public string error { get; private set; }

        public bool isDone
        {
            get { return task != null && task.IsCompleted; }
        }

        public float downloadProgress
        {
            get { return isDone ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f; }
        }

        public void SendWebRequest()
        {
            task = Task.Run(Download);
        }

        private async Task Download()
        {
            try
            {
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    total = response.Content.Headers.ContentLength ?? -1;
                    using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    using (var memory = new System.IO.MemoryStream())
                    {
                        var buffer = new byte[81920];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            memory.Write(buffer, 0, n);
                            Interlocked.Add(ref received, n);
                        }
                        bytes = memory.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
        }
    }
}
