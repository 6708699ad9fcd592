/*
 * Image control whose ImageUrl setter stores the canonical path computed by BRIRERELUrl in place
 * of the value given.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using AldaTec.Platform.WebControls;

namespace AldaTec.Platform.WebControls {
    public class LibraryImage : Image {

        public LibraryImage() {
        }

        /// <summary>
        /// Remove "?" and "#" anchors from the document location url
        /// </summary>
        public override string ImageUrl {
            get {
                // Returns the stored canonical form, not the value originally assigned.
                return base.ImageUrl;
            }
            set {
                BRIRERELUrl helper = new BRIRERELUrl(value);
                base.ImageUrl = helper.CanonicalPath;
            }
        }

    }
}
