/*
 * Serves HTTP on a free loopback port for tests: the constructor finds a port, starts an
 * HttpListener on it and runs a background loop. For each request the loop stores the body and the
 * method with path and query, then writes the handler's status, optional Retry-After header and
 * body. Requests and Bodies are filled in step, so the same index belongs to the same request.
 * Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TestHelpers
{
    /// <summary>
    /// HTTP listener on 127.0.0.1 that answers each request with the handler's reply and records
    /// "METHOD /path?query" and the body of every request.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public delegate (int Status, byte[] Body, string RetryAfter) Handler(HttpListenerRequest request);

        private readonly HttpListener _listener = new HttpListener();
        public string Url { get; }
        public List<string> Requests { get; } = new List<string>();
        public List<string> Bodies { get; } = new List<string>();

        public TestServer(Handler handler)
        {
            // Port 0 lets the system pick a free port; the probe is stopped before the
            // HttpListener takes that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes the pending wait throw, and the loop then returns
                    // quietly.
                    try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    using (var reader = new StreamReader(context.Request.InputStream)) Bodies.Add(reader.ReadToEnd());
                    Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    var reply = handler(context.Request);
                    context.Response.StatusCode = reply.Status;
                    // A null RetryAfter sends no header at all.
                    if (reply.RetryAfter != null) context.Response.AddHeader("Retry-After", reply.RetryAfter);
                    context.Response.ContentLength64 = reply.Body.Length;
                    context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                    context.Response.Close();
                }
            });
        }

        public static (int, byte[], string) Text(int status, string body, string retryAfter = null) => (status, Encoding.UTF8.GetBytes(body), retryAfter);

        public void Dispose() => _listener.Close();
    }
}
