/*
 * Base for layout pages built on UnsecuredLayoutsPageBase. On each page init it initializes
 * CopyMoveApplication if that has not happened yet, then attaches a Load handler that does
 * nothing. Derived pages call base.OnInit first, so this initialization comes before their own
 * setup.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.CopyMove.Configuration;
using AldaTec.Platform;

namespace AldaTec.CopyMove.WebPages {
    public abstract class UserPageBase : UnsecuredLayoutsPageBase {

        #region Constructors (1) 

        protected UserPageBase() { }

        #endregion Constructors 

        #region Methods (2) 

        // Protected Methods (1) 

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            if (!CopyMoveApplication.IsInitialized) {
                CopyMoveApplication.Initialize();
            }
            Load += Page_Load;
        }

        // Private Methods (1) 

        private void Page_Load(object sender, EventArgs e) {
        }

        #endregion Methods 
    }
}
