// Stand-in for an AI camera's HTTP CGI (a device, not rebuilt here): serves on 127.0.0.1 at a free
// port, accepts one account by HTTP Basic authentication, answers each path it was given contents
// for and 404 otherwise, and records the path and query of every request it accepted.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CameraStandIn
{
    public class StandInCamera : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_authorization;
        private readonly Dictionary<string, string> m_contents = new Dictionary<string, string>();
        private readonly List<string> m_requests = new List<string>();

        public int Port { get; }

        /// <summary>host:port, as the code puts it into its URLs.</summary>
        public string Address => $"127.0.0.1:{Port}";

        public StandInCamera(string userId, string password)
        {
            m_authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userId + ":" + password));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            m_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            m_listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The answer to a path and query such as "/stw-cgi/system.cgi?msubmenu=deviceinfo&amp;action=view".</summary>
        public void SetContents(string pathAndQuery, string contents)
        {
            lock (m_contents)
            {
                m_contents[pathAndQuery] = contents;
            }
        }

        public List<string> Requests
        {
            get
            {
                lock (m_requests)
                {
                    return new List<string>(m_requests);
                }
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private async Task Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            string body = string.Empty;

            if (context.Request.Headers["Authorization"] != m_authorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
            }
            else
            {
                var pathAndQuery = context.Request.Url.PathAndQuery;
                lock (m_requests)
                {
                    m_requests.Add(pathAndQuery);
                }

                lock (m_contents)
                {
                    if (!m_contents.TryGetValue(pathAndQuery, out body))
                    {
                        response.StatusCode = 404;
                        body = string.Empty;
                    }
                }
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
