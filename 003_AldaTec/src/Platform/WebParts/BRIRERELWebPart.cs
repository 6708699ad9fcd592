using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using AldaTec.Common;
using AldaTec.Platform;
using AldaTec.Diagnostics;
using AldaTec.Platform.WebControls;

namespace AldaTec.Platform.WebParts {

    #region BRIRERELWebPart

    /// <summary>
    /// This class should be used instead of the standard WebPart
    /// for deriving web parts from.
    /// </summary>
    public abstract class BRIRERELWebPart : WebPart {

        #region Overrided from WebPart

        /// <summary>
        /// The lifecycle overrides other than OnInit are sealed so derived parts cannot skip the error
        /// capture; a part that overrides OnInit calls base.OnInit first. Any exception becomes an
        /// in-place error message, and the part still renders.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            try {
                // The platform is set up once, before base.OnInit, so it is ready for everything
                // after it.
                if (!BRIRERELPlatformApplication.IsPlatformInitialized) {
                    BRIRERELPlatformApplication.InitializePlatform();
                }

                base.OnInit(e);

            } catch (ApplicationException ex) {
                Logger.Error(ex.Message, ex);
                SetError(ex.Message, ex);
            } catch (Exception ex) {
                Logger.Fatal(ex.Message, ex);
                SetError(ex.Message, ex);
            }
        }

        protected sealed override void OnLoad(EventArgs e) {
            try {
                // Ensures that CreateChildControls() is called before events.
                // Use CreateChildControls() to create your controls.
                EnsureChildControls();

                base.OnLoad(e);

            } catch (ApplicationException ex) {
                Logger.Error(ex.Message, ex);
                SetError(ex.Message, ex);
            } catch (Exception ex) {
                Logger.Fatal(ex.Message, ex);
                SetError(ex.Message, ex);
            }
        }

        protected sealed override void OnUnload(EventArgs e) {
            try {

                base.OnUnload(e);

            } catch (ApplicationException ex) {
                Logger.Error(ex.Message, ex);
                SetError(ex.Message, ex);
            } catch (Exception ex) {
                Logger.Fatal(ex.Message, ex);
                SetError(ex.Message, ex);
            }
        }

        protected sealed override void OnPreRender(EventArgs e) {
            try {
                base.OnPreRender(e);

            } catch (ApplicationException ex) {
                Logger.Error(ex.Message, ex);
                SetError(ex.Message, ex);
            } catch (Exception ex) {
                Logger.Fatal(ex.Message, ex);
                SetError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Controls[0] assumes at least one child; with none, the resulting exception is caught
        /// below.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer) {
            try {
                BRIRERELWebControl control = Controls[0] as BRIRERELWebControl;
                // A failed child BRIRERELWebControl reports through the web part's message instead of
                // rendering itself.
                if ((control != null) && (control.Error != null)) {
                    SetError(control.Error.Message, control.Error);
                }

                // Once an error is set, only the message renders and the normal children are
                // hidden.
                if (message != null) {
                    message.RenderControl(writer);
                } else if (Controls.Count > 0) {
                    RenderChildren(writer);
                }

            } catch (ApplicationException ex) {
                Logger.Error(ex.Message, ex);
                SetError(ex.Message, ex);
            } catch (Exception ex) {
                Logger.Fatal(ex.Message, ex);
                SetError(ex.Message, ex);
            }
        }
        #endregion

        private ILog Logger {
            get {
                if (_Logger == null) {
                    _Logger = LogManager.GetLogger();
                }
                return _Logger;
            }
        }

        /// <summary>
        /// Only the first error is kept; later calls do nothing. The text is not encoded here, so
        /// callers pass HTML-safe text.
        /// </summary>
        protected void SetError(string error) {
            if (message == null) {
                message = new BRIRERELMessage(error, BRIRERELMessageType.Error);
                message.Icon = BRIRERELMessageIcon.None;

                Controls.Add(message);
            }
        }

        /// <summary>
        /// Encodes the message, and when debugging is enabled the full exception, stack trace
        /// included, in a pre block. Only the first error is kept.
        /// </summary>
        protected void SetError(string error, Exception ex) {
            if (message == null) {
                message = new BRIRERELMessage(HttpUtility.HtmlEncode(error), BRIRERELMessageType.Error);
                message.Icon = BRIRERELMessageIcon.None;
                if ((HttpContext.Current != null) && HttpContext.Current.IsDebuggingEnabled) {
                    message.Text += "<pre>";
                    message.Text += HttpUtility.HtmlEncode(ex.ToString());
                    message.Text += "</pre>";
                }

                Controls.Add(message);
            }
        }

        private BRIRERELMessage message = null;
        private ILog _Logger;
    }

    #endregion
}
