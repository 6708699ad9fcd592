// Stand-in for SharePoint Server 2013: the IIS side of one request, handed to Mono's System.Web.
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using System.Web.Hosting;

    /// <summary>
    /// Hands a <see cref="RequestData"/> to ASP.NET (method, URL, headers, body) and collects the
    /// response it writes.
    /// </summary>
    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly RequestData request;
        private readonly ResponseData response = new ResponseData();
        private readonly MemoryStream body = new MemoryStream();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private readonly string physicalRoot;

        public WorkerRequest(RequestData request, string physicalRoot)
            : base("/", physicalRoot, request.Path.TrimStart('/'), request.Query, TextWriter.Null)
        {
            this.request = request;
            this.physicalRoot = physicalRoot;
        }

        public ResponseData Run()
        {
            HttpRuntime.ProcessRequest(this);
            this.ended.WaitOne(TimeSpan.FromMinutes(5));
            this.response.Body = this.body.ToArray();
            return this.response;
        }

        public override string GetUriPath() { return this.request.Path; }
        public override string GetFilePath() { return this.request.Path.Substring(0, this.request.Path.Length - this.GetPathInfo().Length); }

        /// <summary>
        /// What follows a handler's file in the URL, as IIS hands it on: "/Version" of
        /// "/_vti_bin/x.svc/Version".
        /// </summary>
        public override string GetPathInfo()
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(this.request.Path, @"^.*?\.(svc|asmx|ashx|aspx)(/.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[2].Value : string.Empty;
        }
        public override string GetRawUrl() { return this.request.RawUrl; }
        public override string GetQueryString() { return this.request.Query ?? string.Empty; }
        public override string GetHttpVerbName() { return this.request.Method; }
        public override string GetHttpVersion() { return this.request.Protocol; }
        /// <summary>
        /// The scheme is always http and the request never counts as secure, unlike IIS, which
        /// reports https for a request that came in over a TLS binding.
        /// </summary>
        public override string GetProtocol() { return "http"; }
        public override bool IsSecure() { return false; }
        public override string GetRemoteAddress() { return this.request.RemoteAddress; }
        public override int GetRemotePort() { return this.request.RemotePort; }
        public override string GetLocalAddress() { return this.request.LocalAddress; }
        public override int GetLocalPort() { return this.request.LocalPort; }
        public override string GetServerName() { return this.request.HostName; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return this.physicalRoot; }

        public override string GetFilePathTranslated()
        {
            return this.MapPath(this.GetFilePath());
        }

        /// <summary>
        /// Every virtual path maps to a folder under the site's root, whereas IIS maps a path under
        /// a virtual directory to that directory's own folder.
        /// </summary>
        public override string MapPath(string virtualPath)
        {
            string relative = (virtualPath ?? "/").TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(this.physicalRoot, relative);
        }

        public override string GetKnownRequestHeader(int index)
        {
            return this.GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            var values = this.request.Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).ToArray();
            return values.Length == 0 ? null : string.Join(",", values);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            return this.request.Headers
                .Where(h => GetKnownRequestHeaderIndex(h.Key) < 0)
                .Select(h => new[] { h.Key, h.Value })
                .ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return this.request.Body; }
        public override int GetPreloadedEntityBodyLength() { return this.request.Body.Length; }
        public override int GetTotalEntityBodyLength() { return this.request.Body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.response.Status = statusCode;
            this.response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            this.response.Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            this.body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(buffer, 0, buffer.Length);
                this.body.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Flushing sends nothing, so nothing reaches the client until the request ends, unlike
        /// IIS, where a flush sends the output written so far.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            this.ended.Set();
        }
    }
}
