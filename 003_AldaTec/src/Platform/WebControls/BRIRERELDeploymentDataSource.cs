/*
 * Provides a base for read-only data source controls over deployment model elements. Derived
 * controls set DefaultSortExpression, which their views fall back to when a select request carries
 * no sort expression. They build their views on the nested view class, which refuses inserts,
 * updates and deletes and reports every capability as off until a derived view overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Web.UI;

using AldaTec.Platform.Deployment.Model;

namespace AldaTec.Platform.WebControls
{
    public abstract class BRIRERELDeploymentDataSource : DataSourceControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance, 
        /// </summary>
        protected BRIRERELDeploymentDataSource()
        {
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Null until set; a derived view passes it to its DataView only when the select arguments
        /// have no sort expression of their own.
        /// </summary>
        private string defaultSortExpression;
        /// <summary>
        /// Gets or sets the sort expression used when the select arguments carry none.
        /// </summary>
        public string DefaultSortExpression
        {
            get { return defaultSortExpression; }
            set { defaultSortExpression = value; }
        }

        #endregion Properties

        #region ListItemsView

        /// <summary>
        /// Represents base method for deployment view interface.
        /// </summary>
        protected abstract class BRIRERELElementDataSourceView : DataSourceView
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance.
            /// </summary>
            protected BRIRERELElementDataSourceView(IDataSource dataSource, string name)
                : base(dataSource, name)
            {
            }

            #endregion Constructor

            #region Properties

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
            /// Sorting is off in this base; a derived view that sorts its own result overrides this
            /// to true, as ListItemsView does.
            /// </summary>
            public override bool CanSort
            {
                get { return false; }
            }
            /// <summary>
            /// Paging is not offered by this base, and no derived view shown turns it on.
            /// </summary>
            public override bool CanPage
            {
                get { return false; }
            }

            #endregion Properties

            #region Execute

            /// <summary>
            /// Not supported.
            /// </summary>
            protected override int ExecuteInsert(IDictionary values)
            {
                // All three write operations throw, matching CanInsert, CanUpdate and CanDelete
                // returning false, so these views only ever select.
                throw new NotSupportedException();
            }
            /// <summary>
            /// Not supported.
            /// </summary>
            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                throw new NotSupportedException();
            }
            /// <summary>
            /// Not supported.
            /// </summary>
            protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
            {
                throw new NotSupportedException();
            }

            #endregion Execute
        }

        #endregion ListItemsView
    }
}
