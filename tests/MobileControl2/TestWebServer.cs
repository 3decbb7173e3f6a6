/*
 * Runs an HttpListener on a free loopback port. It answers each request with the Files entry keyed
 * by the URL path without its leading slash, or with 404 when no entry exists. Each callback
 * queues the next BeginGetContext before answering its own request. Dispose closes the listener,
 * which makes the pending EndGetContext throw and ends the chain.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brirodor.Tests.MobileControl2
{
    /// <summary>
    /// Serves the files that a test puts into Files over HTTP on 127.0.0.1.
    /// </summary>
    public sealed class TestWebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public TestWebServer()
        {
            // Binding a TcpListener to port 0 lets the system pick an unused port, which is read
            // and then released before HttpListener claims it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            listener.Prefixes.Add(BaseUri);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public string BaseUri { get; private set; }

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public void Add(string name, string text)
        {
            Files[name] = Encoding.UTF8.GetBytes(text);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                // The next receive is queued before this request is answered, so later requests
                // are accepted while this one is served.
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return; // closed
            }

            byte[] body;
            // An unknown path leaves body null, and that choice sets both the status code and
            // whether anything is written.
            Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body);
            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }
}
