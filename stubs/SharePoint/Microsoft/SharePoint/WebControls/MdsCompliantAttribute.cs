// Stand-in for SharePoint Server 2013: marks a control as compliant with minimal download strategy.
using System;

namespace Microsoft.SharePoint.WebControls
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class MdsCompliantAttribute : Attribute
    {
        public MdsCompliantAttribute(bool isCompliant)
        {
            this.IsCompliant = isCompliant;
        }

        public bool IsCompliant { get; private set; }
    }
}
