// Stand-in for SharePoint Server 2013: a content type's reference to a field.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPFieldLink
    {
        public SPFieldLink(SPField field)
        {
            this.Data = new FieldLinkData { Id = field.Id, Name = field.InternalName, Required = field.Required, Hidden = field.Hidden };
        }

        internal SPFieldLink(FieldLinkData data)
        {
            this.Data = data;
        }

        internal FieldLinkData Data { get; private set; }

        public Guid Id
        {
            get { return this.Data.Id; }
        }

        public string Name
        {
            get { return this.Data.Name; }
        }

        public bool Required
        {
            get { return this.Data.Required; }
            set { this.Data.Required = value; }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
            set { this.Data.Hidden = value; }
        }

        /// <summary>Whether the field shows on the display form of items of the content type (not when hidden).</summary>
        public bool ShowInDisplayForm
        {
            get { return this.Data.ShowInDisplayForm ?? !this.Data.Hidden; }
            set { this.Data.ShowInDisplayForm = value; }
        }

        public bool ReadOnly
        {
            get { return this.Data.ReadOnly; }
            set { this.Data.ReadOnly = value; }
        }

    }
}
