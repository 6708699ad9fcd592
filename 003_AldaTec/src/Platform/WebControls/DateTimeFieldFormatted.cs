/*
 * Extends the SharePoint DateTimeField so that display mode writes the item's date through an
 * optional .NET format string, while every other control mode keeps the base rendering.
 */
using System;
using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace AldaTec.Platform.WebControls {
    /// <summary>
    /// This is a SharePoint DateTimeField that can be formatted in 
    /// NON-editing modes. Writing it to be FormatString complient.
    /// 
    /// FormatString:
    ///     http://msdn.microsoft.com/en-us/library/az4se3k1.aspx
    /// </summary>
    public class DateTimeFieldFormatted : DateTimeField {

        public string Format {
            get {
                return _Format;
            }
            set {
                _Format = value;
            }
        }

        protected override void Render(HtmlTextWriter output) {
            if (ControlMode == SPControlMode.Display) {
                object value = this.ItemFieldValue;
                if (value != null) {
                    // Display mode assumes the item value is a DateTime; with a null value nothing
                    // at all is written.
                    DateTime date = (DateTime) value;
                    // A null Format falls back to the culture's default DateTime.ToString output.
                    if (_Format != null) {
                        output.Write(date.ToString(_Format));
                    } else {
                        output.Write(date.ToString());
                    }
                    return;
                }
            } else {
                base.Render(output);
            }
        }

        private string _Format;
    }

}
