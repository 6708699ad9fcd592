// Stand-in for SharePoint Server 2013: the result tables of a search query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Server.Search.Query
{
    public sealed class ResultTableCollection : IEnumerable<ResultTable>
    {
        private readonly List<ResultTable> tables;

        internal ResultTableCollection(List<ResultTable> tables)
        {
            this.tables = tables;
        }

        public int Count
        {
            get { return this.tables.Count; }
        }

        /// <summary>The tables whose property has the value (e.g. "TableType", KnownTableTypes.RelevantResults).</summary>
        public IEnumerable<ResultTable> Filter(string property, object value)
        {
            if (property != "TableType")
            {
                throw new ArgumentException("Result tables can be filtered by TableType only.", "property");
            }

            return this.tables.Where(t => Equals(t.TableType, value)).ToList();
        }

        public IEnumerator<ResultTable> GetEnumerator()
        {
            return this.tables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
