/*
 * Shows or hides its child markup during PreRender by matching the requesting browser against the
 * semicolon-separated entries in Browsers. Each entry is split on '_' into a browser name, then an
 * optional major version and an optional minor version. The control is visible when any entry
 * matches every part that entry gives. OnInit hooks the PreRender handler, so the check runs once
 * per request after property values have been applied.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace AldaTec.Platform.WebControls {
    /// <summary>
    /// Hides controls based on the user's browser
    /// e.g.: <platform:BrowserDependency Browsers="IE_8_0;IE_9_0"> [...] </platform:BrowserDependency>
    /// </summary>
    [ParseChildren(false)]
    public sealed class BrowserDependency : WebControl {

        private string _Browsers;
        public string Browsers { 
            get {
                return _Browsers;
            }
            set {
                _Browsers = value;
            }
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            PreRender += new EventHandler(Control_PreRender);
        }

        private void Control_PreRender(object sender, EventArgs e) {
            // With Browsers null or empty, Visible is left exactly as it was.
            if (!string.IsNullOrEmpty(_Browsers)) {
                bool visible = false;
                string majorVersion, minorVersion;

                string currentBrowser = Page.Request.Browser.Browser;
                majorVersion = Page.Request.Browser.MajorVersion.ToString();
                minorVersion = Page.Request.Browser.MinorVersion.ToString();

                // Can be: "IE", "IE_8_0", "IE_6_0;IE_7_0;IE_8_0;IE_9_0"
                foreach (string _browser in _Browsers.Split(';')) {
                    // Once an entry has matched, later entries are skipped so a later miss cannot
                    // reset visible. For example, "IE_8_0;IE_9_0" with IE 9.0 fails the first
                    // entry and matches the second.
                    if (visible) {
                        break;
                    }

                    // Can be: "IE", "IE_8_0", "IE_8", "IE_8_0_0"
                    string[] _versions = _browser.Split(new char[] { '_' });
                    if (_versions.Length >= 1) {
                        // The name is compared case-insensitively. Version parts must equal the
                        // ToString text exactly, and any part after the third is ignored.
                        visible = currentBrowser.Equals(_versions[0], StringComparison.OrdinalIgnoreCase);
                        if (_versions.Length >= 2) {
                            visible = visible && majorVersion.Equals(_versions[1]);
                            if (_versions.Length >= 3) {
                                visible = visible && minorVersion.Equals(_versions[2]);
                            }
                        }
                    }
                }

                this.Visible = visible;
            }
        }
    }
}
