using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace HttpDownload.Tests {
    /// <summary>
    /// An HttpListener on a free loopback port that hands every request to one handler.
    /// </summary>
    sealed class TestServer : IDisposable {
        private HttpListener listener = new HttpListener();

        public string Address { get; private set; }

        public TestServer(Action<HttpListenerContext> handle) {
            // Binding to port 0 lets the operating system pick a free port; the probe is stopped
            // again so the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            this.Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.listener.Prefixes.Add(this.Address);
            this.listener.Start();
            Task.Run(async () => {
                while (this.listener.IsListening) {
                    HttpListenerContext context = await this.listener.GetContextAsync();
                    // Each request runs on its own task, so a handler that blocks does not stop
                    // the loop from accepting the next request; exceptions from the handler or
                    // from Close are swallowed.
                    _ = Task.Run(() => {
                        try {
                            handle(context);
                            // Closing the response sends it; in the 404 branch nothing was
                            // written, so the body is empty.
                            context.Response.Close();
                        } catch (Exception) {
                        }
                    });
                }
            });
        }

        /// <summary>Serves body at /file and 404 everywhere else.</summary>
        public static TestServer Serving(byte[] body) {
            return new TestServer(context => {
                if (context.Request.Url.AbsolutePath != "/file") {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
            });
        }

        public static byte[] Body(int length) {
            byte[] body = new byte[length];
            // Seeding Random with the length means the same length always yields the same bytes.
            new Random(length).NextBytes(body);
            return body;
        }

        public void Dispose() {
            this.listener.Close();
        }
    }
}
