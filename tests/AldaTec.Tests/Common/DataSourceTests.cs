/*
 * Checks ObjectReflectionDataSource, which lists an object's properties as rows with Name, Value,
 * Type and CanWrite columns through a read-only DefaultView. The rows are read through the
 * callback Select takes, and each may come as a DataRow or a DataRowView.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using AldaTec.Web.UI.WebControls;
using Xunit;

namespace AldaTec.Tests.Common
{
    public class DataSourceTests
    {
        /// <summary>
        /// Title has a setter, even an empty one, and Count has none, giving one writable and one
        /// read-only property.
        /// </summary>
        public class Sample
        {
            public string Title { get { return "Report"; } set { } }
            public int Count { get { return 3; } }
        }

        [Fact]
        public void ObjectReflectionDataSourceListsThePropertiesOfItsObject()
        {
            IDataSource source = new ObjectReflectionDataSource(new Sample());
            DataSourceView view = source.GetView("DefaultView");
            IEnumerable rows = null;
            // The test reads rows right after Select, so the callback is expected to have run by
            // then.
            view.Select(DataSourceSelectArguments.Empty, data => rows = data);

            // Rows are keyed by their Name column; a DataRowView is unwrapped to its DataRow
            // first.
            var byName = rows.Cast<object>().Select(r => r is DataRowView ? ((DataRowView)r).Row : (DataRow)r)
                .ToDictionary(r => (string)r["Name"]);
            Assert.Equal(2, byName.Count);
            Assert.Equal("Report", byName["Title"]["Value"]);
            Assert.Equal(true, byName["Title"]["CanWrite"]);
            // Type holds the full type name of the property.
            Assert.Equal("System.Int32", byName["Count"]["Type"]);
            Assert.Equal(false, byName["Count"]["CanWrite"]);
            Assert.False(view.CanUpdate);
        }

        [Fact]
        public void ObjectReflectionDataSourceListsAListWithItsIndexer()
        {
            DataSourceView view = ((IDataSource)new ObjectReflectionDataSource(new List<string> { "a" })).GetView("DefaultView");
            IEnumerable rows = null;
            view.Select(DataSourceSelectArguments.Empty, data => rows = data);

            var count = rows.Cast<object>().Select(r => r is DataRowView ? ((DataRowView)r).Row : (DataRow)r).Single(r => (string)r["Name"] == "Count");
            // The Value column holds text: the list's Count of 1 reads as "1".
            Assert.Equal("1", count["Value"]);
        }
    }
}
