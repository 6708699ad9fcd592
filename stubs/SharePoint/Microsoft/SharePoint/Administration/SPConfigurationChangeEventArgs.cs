// Stand-in for SharePoint Server 2013: what SPFarm.ObjectChanged tells about a changed configuration object.
using System;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPConfigurationChangeEventArgs : EventArgs
    {
        internal SPConfigurationChangeEventArgs(Guid objectId, Type objectType, SPConfigurationChangeType changeType)
        {
            this.ObjectId = objectId;
            this.ObjectType = objectType;
            this.ChangeType = changeType;
        }

        public Guid ObjectId { get; private set; }

        public Type ObjectType { get; private set; }

        public SPConfigurationChangeType ChangeType { get; private set; }
    }
}
