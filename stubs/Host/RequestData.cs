// Stand-in for SharePoint Server 2013: what IIS hands to ASP.NET for one request, carried into the web application's AppDomain.
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One HTTP request as the listener received it.
    /// </summary>
    [Serializable]
    public class RequestData
    {
        public string Method;
        public string Path;
        public string Query;
        public string RawUrl;
        public string Protocol;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];
        public string RemoteAddress;
        public int RemotePort;
        public string LocalAddress;
        public int LocalPort;
        public string HostName;
    }

    /// <summary>
    /// The response ASP.NET produced for one request.
    /// </summary>
    [Serializable]
    public class ResponseData
    {
        public int Status = 200;
        public string StatusDescription = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];
    }
}
