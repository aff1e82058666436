/*
 * Serves an in-memory map of paths to bytes over real HTTP, so update-feed code can be run against
 * it. The constructor picks a port, starts the listener, and starts a background thread that
 * answers requests one at a time until Dispose closes the listener. AddFeed can run on the test
 * thread while requests are being served, which is why every access to Files holds its lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Paratext
{
    /// <summary>
    /// Serves an update feed and its files over HTTP on 127.0.0.1, on a free port, until disposed.
    /// Paths not in Files answer 404.
    /// </summary>
    sealed class FeedServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;

        /// <summary>
        /// Keys are request paths without the leading slash, because Serve trims that slash before
        /// the lookup.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string Url;

        public FeedServer()
        {
            // The URL ends with "/", which HttpListener requires of every prefix.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve);
            // A background thread doesn't keep the test process alive if Dispose is never called.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            // Port 0 asks the system for an unused port, which is read back and then released at
            // once.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A feed of one product's updates, each given as version, priority, description and file
        /// name; every file is served too.
        /// </summary>
        public string AddFeed(string path, params string[][] updates)
        {
            // For example, the update {"2.0","High","Fixes","p.zip"} adds an Update element with
            // that version and priority, an English description "Fixes", and an UpdateFile whose
            // text is Url + "p.zip". The served body of p.zip is then "package 2.0".
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<UpdateInfo>\n");
            lock (Files)
            {
                foreach (string[] update in updates)
                {
                    xml.AppendFormat("  <Update Product=\"ScrChecks\" Version=\"{0}\" Priority=\"{1}\">\n", update[0], update[1]);
                    xml.AppendFormat("    <Description LangId=\"en\">{0}</Description>\n", update[2]);
                    // {0} appears twice: once as the FileName attribute and once after the base
                    // URL, to form the download address.
                    xml.AppendFormat("    <UpdateFile FileName=\"{0}\">{1}{0}</UpdateFile>\n  </Update>\n", update[3], Url);
                    Files[update[3]] = Encoding.UTF8.GetBytes("package " + update[0]);
                }
                xml.Append("</UpdateInfo>\n");
                // The feed itself is stored after its files, under the given path, and its full
                // URL is returned.
                Files[path] = Encoding.UTF8.GetBytes(xml.ToString());
            }
            return Url + path;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. It throws once Dispose has closed
                    // the listener, and that ends the thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                lock (Files)
                    Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body);
                try
                {
                    context.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
