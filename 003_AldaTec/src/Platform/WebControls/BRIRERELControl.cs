using System;
using System.Web;
using System.Security.Permissions;

using AldaTec.Diagnostics;
using Microsoft.SharePoint.WebControls;

namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// Represents a custom web server control.
    /// </summary>
    [MdsCompliant(true)]
    public abstract class BRIRERELControl : SPControl
    {
        private bool catchErrors = false;
        private Exception error = null;

        #region Constructors

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected BRIRERELControl()
        {
            this.Load += new EventHandler(Control_Load);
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
                // With CatchErrors set, the exception is logged and swallowed so the page keeps
                // rendering; only the first one is kept in Error, and later ones are only logged.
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
                    // Without CatchErrors the exception is rethrown unchanged, keeping its stack
                    // trace.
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
        /// Building child controls at Load makes them exist before PreRender and Render, even when
        /// nothing else asks for them.
        /// </summary>
        private void Control_Load(object sender, EventArgs e)
        {
            this.EnsureChildControls();
        }

        private ILog Logger
        {
            get
            {
                return LogManager.GetLogger();
            }
        }
        #endregion Control Events
    }
}
