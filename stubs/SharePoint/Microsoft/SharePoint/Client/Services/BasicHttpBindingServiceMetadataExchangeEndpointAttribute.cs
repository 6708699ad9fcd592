// Stand-in for SharePoint Server 2013: marks a WCF service for which SharePoint's service host factory adds a metadata exchange endpoint.
using System;

namespace Microsoft.SharePoint.Client.Services
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BasicHttpBindingServiceMetadataExchangeEndpointAttribute : Attribute
    {
    }
}
