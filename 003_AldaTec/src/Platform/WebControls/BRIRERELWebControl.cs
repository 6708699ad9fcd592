using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using AldaTec.Diagnostics;

using Microsoft.SharePoint.WebControls;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Web-control twin of BRIRERELControl, with the same platform start-up and CatchErrors handling.
    /// </summary>
    [MdsCompliant(true)]
    public abstract class BRIRERELWebControl : WebControl
    {
        private readonly ILog Logger = LogManager.GetLogger();
        private bool catchErrors = false;
        private Exception error = null;

        #region Constructors

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected BRIRERELWebControl()
        {
            this.Load += new EventHandler(WebControl_Load);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to catch and log the starting errors.
        /// </summary>
        public bool CatchErrors
        {
            get { return catchErrors; }
            set { catchErrors = value; }
        }
        /// <summary>
        /// Gets the first error that occurred while the control was initializing or rendering.
        /// </summary>
        public Exception Error
        {
            get { return error; }
        }

        #endregion Properties

        #region Control Events

        /// <summary>
        /// Raises the <see cref="P:System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        sealed protected override void OnInit(EventArgs e)
        {
            try
            {
                if (!BRIRERELPlatformApplication.IsPlatformInitialized)
                {
                    BRIRERELPlatformApplication.InitializePlatform();
                }

                base.OnInit(e);
            }
            catch (Exception exception)
            {
                // With CatchErrors, the error is logged and swallowed and only the first one is
                // kept; otherwise it is rethrown unchanged.
                if (catchErrors)
                {
                    Logger.Error(exception.Message, exception);
                    if (error == null)
                    {
                        error = exception;
                    }
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Raises the <see cref="P:System.Web.UI.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        sealed protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
            }
            catch (Exception exception)
            {
                if (catchErrors)
                {
                    Logger.Error(exception.Message, exception);
                    if (error == null)
                    {
                        error = exception;
                    }
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Raises the <see cref="P:System.Web.UI.Control.Unload"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        sealed protected override void OnUnload(EventArgs e)
        {
            try
            {
                base.OnUnload(e);
            }
            catch (Exception exception)
            {
                if (catchErrors)
                {
                    Logger.Error(exception.Message, exception);
                    if (error == null)
                    {
                        error = exception;
                    }
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Raises the <see cref="P:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        sealed protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
            }
            catch (Exception exception)
            {
                if (catchErrors)
                {
                    Logger.Error(exception.Message, exception);
                    if (error == null)
                    {
                        error = exception;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates child controls at Load, before PreRender and Render.
        /// </summary>
        private void WebControl_Load(object sender, EventArgs e)
        {
            this.EnsureChildControls();
        }
        #endregion Control Events
    }
}
