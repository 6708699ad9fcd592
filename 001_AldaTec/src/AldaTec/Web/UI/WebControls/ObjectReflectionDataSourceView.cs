/*
 * Presents the public properties of the owner's SelectedObject as a sortable table for data-bound
 * controls. ExecuteSelect builds a DataTable with one row per property, holding its name, type
 * name, value as text, and whether it can be read or written. It then wraps the table in a
 * DataView and applies the caller's sort expression. Insert, update and delete throw
 * NotSupportedException, and paging is not offered. When the owner has no selected object, the
 * select returns null.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web.UI;

namespace AldaTec.Web.UI.WebControls
{
    public class ObjectReflectionDataSourceView : DataSourceView
    {
        // Ability to change View name to "Default" is present in 
        // System.Web.UI.WebControls.SqlDataSource.
        // SharePoint's DataFormWebPart has emulation function
        // which will work only with default view name.
        public static string DefaultViewName = "DefaultView";

        /// <summary>
        /// Read on every select, so each select uses the owner's current SelectedObject rather than
        /// one captured at construction.
        /// </summary>
        private ObjectReflectionDataSource _owner;

        public ObjectReflectionDataSourceView(ObjectReflectionDataSource owner,
            string name)
            : base(owner, name)
        {
            _owner = owner;
        }

        public override bool CanInsert
        {
            get { return false; }
        }

        public override bool CanDelete
        {
            get { return false; }
        }

        public override bool CanUpdate
        {
            get { return false; }
        }

        /// <summary>
        /// True because the select applies arguments.SortExpression to the returned DataView.
        /// </summary>
        public override bool CanSort
        {
            get { return true; }
        }

        /// <summary>
        /// False: the select returns every property row at once and ignores any paging arguments.
        /// </summary>
        public override bool CanPage
        {
            get { return false; }
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments
            arguments)
        {
            // With no selected object the select returns null rather than an empty table.
            if (_owner.SelectedObject != null)
            {
                return SelectObjectProperrties(arguments);
            }
            return null;
        }

        protected override int ExecuteInsert(IDictionary values)
        {
            throw new NotSupportedException();
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values,
            IDictionary oldValues)
        {
            throw new NotSupportedException();
        }

        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
        {
            throw new NotSupportedException();
        }

        private IEnumerable SelectObjectProperrties(DataSourceSelectArguments
            arguments)
        {
            IEnumerable resultSet = null;


            // The five columns are added in this order because each row below is filled by index 0
            // to 4.
            DataTable objectProperrties = new DataTable();

            DataColumn name = new DataColumn("Name", typeof(string));
            name.ReadOnly = true;
            objectProperrties.Columns.Add(name);

            DataColumn type = new DataColumn("Type", typeof(string));
            type.ReadOnly = true;
            objectProperrties.Columns.Add(type);

            DataColumn value = new DataColumn("Value", typeof(string));
            // Only Name and Type are marked read-only in the table; the view still refuses updates
            // through ExecuteUpdate.
            value.ReadOnly = false;
            objectProperrties.Columns.Add(value);

            DataColumn canRead = new DataColumn("CanRead", typeof(bool));
            canRead.ReadOnly = false;
            objectProperrties.Columns.Add(canRead);

            DataColumn canWrite = new DataColumn("CanWrite", typeof(bool));
            canWrite.ReadOnly = false;
            objectProperrties.Columns.Add(canWrite);

            object selectedObject = _owner.SelectedObject;
            // Public instance properties only, which includes indexers; static and non-public
            // properties are left out.
            PropertyInfo[] properties = selectedObject.GetType().GetProperties
                (BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                DataRow dr = objectProperrties.NewRow();
                dr[0] = property.Name;
                dr[1] = property.PropertyType.ToString();
                // Indexers have index parameters and cannot be read with a null index list, so
                // their value is taken as null.
                Object propVal = property.GetIndexParameters().Length == 0
                    ? property.GetValue(selectedObject, null) : null;
                if (propVal != null)
                {
                    dr[2] = propVal.ToString();
                }
                else
                {
                    // A null value and an indexer both show up as the text "null".
                    dr[2] = "null";
                }
                dr[3] = property.CanRead;
                dr[4] = property.CanWrite;

                objectProperrties.Rows.Add(dr);
            }

            // Marks every added row as unchanged, so the table starts with no pending edits.
            objectProperrties.AcceptChanges();

            DataView dv = new DataView(objectProperrties);
            // The sort works on the column types. For example, "Value ASC" compares text, so "10"
            // comes before "9".
            if (arguments.SortExpression != String.Empty)
            {
                dv.Sort = arguments.SortExpression;
            }

            resultSet = dv;
            return resultSet;
        }
    }
}
