// Stand-in for SharePoint Server 2013: an area of diagnostics logging with its categories.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
            : this(name, 0, 0, false, categories)
        {
        }

        /// <summary>
        /// messageId and hidden are dropped in this stub, while SharePoint's class keeps them as
        /// MessageId and Hidden.
        /// </summary>
        public SPDiagnosticsArea(string name, uint id, uint messageId, bool hidden, IEnumerable<SPDiagnosticsCategory> categories)
        {
            this.Name = name;
            this.Id = id;
            this.Categories = new SPDiagnosticsCategoryCollection(categories);
            foreach (SPDiagnosticsCategory category in this.Categories)
            {
                category.Area = this;
            }
        }

        public string Name { get; private set; }

        public uint Id { get; private set; }

        public SPDiagnosticsCategoryCollection Categories { get; private set; }
    }
}
