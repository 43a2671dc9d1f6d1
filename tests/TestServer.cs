/*
 * Local HTTP server for the tests. It counts requests and the most that are open at once, and
 * answers each one from the given function after a fixed delay. Each request is handled on its own
 * task, so delayed answers overlap.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Cytera.Manimal.Steamboat.Tests
{
    /// <summary>
    /// HttpListener on a free 127.0.0.1 port; answers each path with a status and body after a delay.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, (int, string)> _respond;
        private readonly int _delayMs;
        private int _open;

        public TestServer(Func<string, (int, string)> respond, int delayMs = 0)
        {
            _respond = respond;
            _delayMs = delayMs;
            // Binding port 0 makes the system pick a free port, which is read and released for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint) probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The accept loop hands each request off without awaiting it, and it ends when Dispose
            // closes the listener and the await throws.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public string Url { get; }
        public int Requests { get; private set; }
        public int MaxOpen { get; private set; }

        private async Task Answer(HttpListenerContext context)
        {
            // Answer runs on several tasks at once, so the counters change under a lock. The open
            // count rises before the delay, so MaxOpen captures requests waiting together.
            lock (this)
            {
                Requests++;
                MaxOpen = Math.Max(MaxOpen, ++_open);
            }
            await Task.Delay(_delayMs);
            var (status, body) = _respond(context.Request.Url.AbsolutePath);
            lock (this)
            {
                // The count drops before the response is written, so it measures requests held by
                // the delay.
                _open--;
            }
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
