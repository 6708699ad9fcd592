// Stand-in for SharePoint Server 2013: IIS, serving one web application on a localhost port through Mono's System.Web.
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web.Hosting;

    /// <summary>
    /// An HttpListener on localhost that hands each request to the web application's ASP.NET host.
    /// </summary>
    internal class WebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly AppHost host;
        private readonly int port;

        public WebServer(int port, string physicalRoot)
        {
            this.port = port;
            this.host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", physicalRoot);
            // Only requests sent to localhost on this port are accepted, whereas an IIS site
            // binding can also take other addresses and host names.
            this.listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true, Name = "http:" + this.port }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => this.Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                var data = new RequestData
                {
                    Method = req.HttpMethod,
                    Path = Uri.UnescapeDataString(req.Url.AbsolutePath),
                    Query = req.Url.Query.TrimStart('?'),
                    RawUrl = req.RawUrl,
                    Protocol = "HTTP/" + req.ProtocolVersion,
                    RemoteAddress = req.RemoteEndPoint.Address.ToString(),
                    RemotePort = req.RemoteEndPoint.Port,
                    LocalAddress = req.LocalEndPoint.Address.ToString(),
                    LocalPort = req.LocalEndPoint.Port,
                    HostName = req.Url.Host
                };
                foreach (string name in req.Headers.AllKeys)
                {
                    data.Headers.Add(new KeyValuePair<string, string>(name, req.Headers[name]));
                }
                if (req.HasEntityBody)
                {
                    using (var body = new MemoryStream())
                    {
                        req.InputStream.CopyTo(body);
                        data.Body = body.ToArray();
                    }
                }

                ResponseData answer = this.host.Process(data);

                res.StatusCode = answer.Status;
                res.StatusDescription = answer.StatusDescription ?? string.Empty;
                foreach (var header in answer.Headers)
                {
                    if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase) || string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        res.ContentType = header.Value;
                    }
                    else if (string.Equals(header.Key, "Location", StringComparison.OrdinalIgnoreCase))
                    {
                        res.RedirectLocation = header.Value;
                    }
                    else
                    {
                        res.AppendHeader(header.Key, header.Value);
                    }
                }
                res.ContentLength64 = answer.Body.Length;
                res.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0} {1}: {2}", req.HttpMethod, req.RawUrl, ex);
                try
                {
                    res.StatusCode = 500;
                }
                catch (ObjectDisposedException)
                {
                    // The listener answered and closed the response itself (Mono's 411 for a POST without a body).
                }
            }
            finally
            {
                try
                {
                    res.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
