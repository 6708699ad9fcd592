// Stand-in for SharePoint Server 2013: the ids of SharePoint's own fields.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPBuiltInFieldId
    {
        public static readonly Guid Author = new Guid("1df5e554-ec7e-46a6-901d-d85a3881cb18");
    }
}
