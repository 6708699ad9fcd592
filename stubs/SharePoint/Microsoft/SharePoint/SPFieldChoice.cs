// Stand-in for SharePoint Server 2013: a field whose value is one of its choices.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldChoice : SPFieldMultiChoice
    {
        public SPFieldChoice(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldChoice(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldChoice(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public string FillinChoiceJumpTo
        {
            get { return this.Data.Attribute("FillInChoiceJumpTo"); }
            set { this.Data.Attributes["FillInChoiceJumpTo"] = value; }
        }

        public SPChoiceFormatType EditFormat
        {
            get { return this.Data.Attribute("Format") == "RadioButtons" ? SPChoiceFormatType.RadioButtons : SPChoiceFormatType.Dropdown; }
            set { this.Data.Attributes["Format"] = value.ToString(); }
        }
    }
}
