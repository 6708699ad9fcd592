// Stand-in for SharePoint Server 2013: marks the fields of a persisted object that the configuration database stores.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>Only fields marked [Persisted] are written to the farm.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistedAttribute : Attribute
    {
    }
}
