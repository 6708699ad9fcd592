/*
 * Renders the product license as an HTML status box, followed for a valid license by a details
 * table and an optional comment table. Render loads the license, and LicenseStatusInfo turns its
 * status flags into an icon kind and a message. The image-based RenderLicenseStatus overload then
 * draws that box. RenderAboutLicense emits one row per filled-in license field through the
 * RenderTableRow overloads. Displayed text comes from resource strings, relative expiry wording is
 * built by getHumanFriendlyDateTime, and a LicenseException is logged and shown as an error box.
 */
using System;
using System.Text;
using System.Web;
using System.Reflection.Emit;
using System.Diagnostics.Eventing;

using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using AldaTec.Common;
using AldaTec.Licensing;
using AldaTec.Diagnostics;


namespace AldaTec.Platform.WebControls {
    public sealed class LicenseInfo : BRIRERELWebControl {

        public LicenseInfo () : base () {
            PreRender += new EventHandler(Control_PreRender);
        }

        private static readonly ILog Logger = LogManager.GetLogger();

        /// <summary>
        /// Status values are treated as bit flags, and any bit in this mask marks an error. Errors
        /// are tested before warnings, so a status carrying both kinds shows only the error.
        /// </summary>
        private const int ErrorStatusMask = 1022;
        /// <summary>
        /// Any bit here marks a warning, which is considered only when no error bit is set.
        /// Statuses with neither kind of bit get the OK box.
        /// </summary>
        private const int WarningStatusMask = 15360;

        private void Control_PreRender(object sender, EventArgs e) {
        }

        protected override void Render(HtmlTextWriter writer) {
            try {
                BRIRERELLicense license = BRIRERELLicense.GetLicense();

                RenderLicenseStatus(writer, license);

            } catch (LicenseException ex) {
                // Only LicenseException is handled here. It is logged as fatal and its message is
                // placed into a resource template shown in an error box; any other exception
                // propagates to the caller.
                Logger.Fatal(ex.Message, ex);
                string statusMessage = string.Format(Strings.ResourceManager.GetString("LicenseInfo_LicenseException_Message_Template"), ex.Message);
                RenderLicenseStatus(writer, LicenseInfoImage.Error, statusMessage);
            }
        }

        private void RenderLicenseStatus(HtmlTextWriter output, BRIRERELLicense license) {
            // Get status image
            LicenseStatusInfo(output, license);

            // Get license info
            if (license.IsValid) {
                // Details are shown only for a valid license; an invalid one gets just the status
                // box.
                RenderAboutLicense(output, license);
            }
        }

        /// <summary>
        /// Retrieves the image label depending on the license status.
        /// </summary>
        /// <param name="output">The output.</param>
        /// <param name="license">Current license.</param>
        private void LicenseStatusInfo(HtmlTextWriter output, BRIRERELLicense license) {
            // The status is read once, and all mask and flag tests below work on this single
            // value.
            LicenseStatus status = license.GetStatus();

            if (((int)status & ErrorStatusMask) > 0) {
                // license error
                string msg = "Unknown error";
                // Among error flags, LicenseInvalid wins over LicenseExpired. Error bits with
                // neither flag keep the "Unknown error" text.
                if ((status & LicenseStatus.LicenseInvalid) > 0) {
                    msg = Strings.ResourceManager.GetString("LicenseInfo_Status_InvalidLicenseError");
                } else if ((status & LicenseStatus.LicenseExpired) > 0) {
                    msg = Strings.ResourceManager.GetString("LicenseInfo_Status_LicenseExpiredError");
                }

                RenderLicenseStatus(output, LicenseInfoImage.Error, msg);

            } else if (((int)status & WarningStatusMask) > 0) {
                // license warnings
                string msg = "Unknown warning";
                if ((status & LicenseStatus.ExpirationImminentWarning) > 0) {
                    // Warning flags are tested in this order, so only the first one set is
                    // reported. The imminent-expiry text uses Expiration, and the upgrade text
                    // uses SUExpiration plus a second resource sentence joined with ". ".
                    msg = getHumanFriendlyDateTime("LicenseInfo_Status_ExpirationImminentWarning", license.Expiration);
                } else if ((status & LicenseStatus.UpgradeExpirationImminentWarning) > 0) {
                    msg = getHumanFriendlyDateTime("LicenseInfo_Status_UpgradeExpirationImminentWarning", license.SUExpiration);
                    msg += ". " +
                        Strings.ResourceManager.GetString("LicenseInfo_Status_UpgradeExpirationImminentWarning");
                } else if ((status & LicenseStatus.UpgradeExpiredWarning) > 0) {
                    msg = Strings.ResourceManager.GetString("LicenseInfo_Status_UpgradeExpiredWarning");
                }

                RenderLicenseStatus(output, LicenseInfoImage.Warning, msg);

            } else {
                // license ok, ignore info messages
                RenderLicenseStatus(output, LicenseInfoImage.Check, Strings.ResourceManager.GetString("LicenseInfo_Status_Ok"));
            }
        }

        /// <summary>
        /// Writes a one-row table with an icon cell and a message cell. The message is red only for
        /// the Error kind.
        /// </summary>
        private void RenderLicenseStatus(HtmlTextWriter output, LicenseInfoImage image, string message) {
            output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
            output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
            output.AddAttribute(HtmlTextWriterAttribute.Style, "margin-bottom:20px");
            output.RenderBeginTag(HtmlTextWriterTag.Table);
            output.RenderBeginTag(HtmlTextWriterTag.Tr);

            string img;
            // Any value other than Info, Check or Warning falls through to the error icon.
            if (image == LicenseInfoImage.Info) {
                img = "Info32.gif";
            } else if (image == LicenseInfoImage.Check) {
                img = "Check32.png";
            } else if (image == LicenseInfoImage.Warning) {
                img = "Warn32.gif";
            } else {
                img = "Error32.gif";
            }

            output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            output.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            // Icons are fixed file names under /_layouts/15/images/brirerel/, chosen above.
            output.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/15/images/brirerel/" + img);
            output.RenderBeginTag(HtmlTextWriterTag.Img);
            output.RenderEndTag();
            output.RenderEndTag();

            output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            if (image == LicenseInfoImage.Error) {
                output.AddAttribute(HtmlTextWriterAttribute.Style, "padding-left:10px; color:red");
            } else {
                output.AddAttribute(HtmlTextWriterAttribute.Style, "padding-left:10px");
            }
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.Write(SPEncode.NoEncode(message));
            output.RenderEndTag();

            output.RenderEndTag();
            output.RenderEndTag();
        }

        /// <summary>
        /// The details table is fixed at 450px. Each helper below writes its row only when the
        /// value counts as present, so missing fields leave no empty rows.
        /// </summary>
        private void RenderAboutLicense(HtmlTextWriter output, BRIRERELLicense license) {
            output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
            output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
            output.AddAttribute(HtmlTextWriterAttribute.Width, "450px");
            output.AddAttribute(HtmlTextWriterAttribute.Style, "margin-bottom:20px");
            output.RenderBeginTag(HtmlTextWriterTag.Table);

            // license details
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_LicenseId"), license.Id.ToString());
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Issued"), license.Issued);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Issuer"), license.Issuer);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Customer"), license.Customer);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Contact"), license.Contact);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Products"), license.Products);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Edition"), license.Edition);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Servers"), license.Servers);
            RenderTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Clients"), license.Clients);

            // Expiration dates use their own helper so that they can show "never" and a relative
            // countdown next to the date.
            RenderExpirationTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_Expiration"), license.Expiration);
            RenderExpirationTableRow(output, Strings.ResourceManager.GetString("LicenseInfo_Details_SUExpiration"), license.SUExpiration);

            output.RenderEndTag();

            // The comment goes into its own table after the details table is closed. It spans
            // three columns there instead of joining the label grid.
            RenderTableRow(output, license.Comment);
        }

        private void RenderTableRow(HtmlTextWriter output, string label, string value) {
            // Null or empty strings produce no row.
            if (!string.IsNullOrEmpty(value)) {
                RenderBeginTableRow(output, label);
                output.WriteEncodedText(value.ToString());
                RenderEndTableRow(output);
            }
        }

        private void RenderTableRow(HtmlTextWriter output, string label, string[] values) {
            // Values are shown one per line, separated by a line break; a null or empty array
            // produces no row.
            if ((values != null) && (values.Length > 0)) {
                RenderBeginTableRow(output, label);
                for (int i = 0; i < values.Length; i++) {
                    if (i > 0) {
                        output.WriteBreak();
                    }
                    output.WriteEncodedText(values[i]);
                }
                RenderEndTableRow(output);
            }
        }

        private void RenderTableRow(HtmlTextWriter output, string label, DateTime value) {
            // DateTime.MinValue is treated as unset and skipped.
            if (value > DateTime.MinValue) {
                RenderBeginTableRow(output, label);
                output.Write(value.ToShortDateString());
                RenderEndTableRow(output);
            }
        }

        private void RenderExpirationTableRow(HtmlTextWriter output, string label, DateTime value) {
            if (value > DateTime.MinValue) {
                RenderBeginTableRow(output, label);
                // DateTime.MaxValue is treated as no expiry and shown with the "never" resource
                // text. Other dates show the short date plus the relative phrase in parentheses,
                // e.g. a date 12 days after today's midnight gets the _DaysLeft text formatted
                // with 12.
                if (value == DateTime.MaxValue) {
                    output.Write(Strings.ResourceManager.GetString("LicenseInfo_Details_ExpirationDate_Never"));
                } else {
                    output.Write(value.ToShortDateString());
                    output.Write(" (");
                    output.Write(getHumanFriendlyDateTime("LicenseInfo_Details_ExpirationDate", value));
                    output.Write(")");
                }
                RenderEndTableRow(output);
            }
        }

        private void RenderTableRow(HtmlTextWriter output, string label, int value) {
            // Negative counts are omitted, 0 is written as the literal "unlimited", and positive
            // counts are written as numbers.
            if (value >= 0) {
                RenderBeginTableRow(output, label);
                if (value == 0) {
                    output.Write("unlimited");
                } else {
                    output.Write(value);
                }
                RenderEndTableRow(output);
            }
        }

        /// <summary>
        /// Opens a row with a bold label cell and a colon cell, then leaves a third value cell open
        /// for the caller to fill. Every call must be followed by RenderEndTableRow, which closes
        /// that cell and the row.
        /// </summary>
        private void RenderBeginTableRow(HtmlTextWriter output, string text) {
            output.RenderBeginTag(HtmlTextWriterTag.Tr);
            output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            output.AddAttribute(HtmlTextWriterAttribute.Nowrap, "nowrap");
            output.AddAttribute(HtmlTextWriterAttribute.Style, "font-weight:bold");
            output.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.WriteEncodedText(text);
            output.RenderEndTag();
            output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            output.AddAttribute(HtmlTextWriterAttribute.Valign, "top");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
            output.Write(":");
            output.RenderEndTag();
            output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            output.RenderBeginTag(HtmlTextWriterTag.Td);
        }

        private void RenderEndTableRow(HtmlTextWriter output) {
            output.RenderEndTag();
            output.RenderEndTag();
        }

        private void RenderTableRow(HtmlTextWriter output, string comment) {
            if (!string.IsNullOrEmpty(comment)) {
                output.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
                output.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
                output.AddAttribute(HtmlTextWriterAttribute.Style, "margin-bottom:20px");
                output.RenderBeginTag(HtmlTextWriterTag.Table);
                output.RenderBeginTag(HtmlTextWriterTag.Tr);
                output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
                output.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
                output.RenderBeginTag(HtmlTextWriterTag.Td);
                output.WriteEncodedText(comment);
                output.RenderEndTag();
                output.RenderEndTag();
                output.RenderEndTag();
            }
        }

        /// <summary>
        /// Builds a resource key from the prefix plus a suffix, so each prefix used needs _Never,
        /// _Today, _Tomorrow, _DaysLeft and _Expired entries.
        /// </summary>
        private string getHumanFriendlyDateTime(string prefix, DateTime datetime) {
            DateTime now = DateTime.Now;
            // Measuring from midnight makes span.Days count day boundaries. At 10:00, a date
            // tomorrow at 09:00 gives 1 day 9 hours, so Days is 1 and _Tomorrow is chosen.
            DateTime today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            if (datetime == DateTime.MaxValue) {
                return Strings.ResourceManager.GetString(prefix + "_Never");
            }

            // Any time before today's midnight counts as expired, while any time later today, even
            // one already past, gives _Today.
            if (datetime >= today) {
                TimeSpan span = datetime - today;

                if (span.Days == 0) {
                    return Strings.ResourceManager.GetString(prefix + "_Today");
                }
                if (span.Days == 1) {
                    return Strings.ResourceManager.GetString(prefix + "_Tomorrow");
                }

                // The resource text takes the day count as {0}, e.g. 5 for a date five days after
                // today's midnight.
                return string.Format(Strings.ResourceManager.GetString(prefix + "_DaysLeft"), span.Days);
            }

            return Strings.ResourceManager.GetString(prefix + "_Expired");
        }

        /// <summary>
        /// Selects the icon file, and Error also turns the message text red.
        /// </summary>
        private enum LicenseInfoImage {
            Info    = 0,
            Check   = 1,
            Warning = 2,
            Error   = 3
        }
    }

}
