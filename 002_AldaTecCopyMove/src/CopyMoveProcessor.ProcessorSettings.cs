/*
 * Extends the nested TransactionValidator with message formatting and a check that the temporary
 * folder can be written to. It also defines ProcessorSettings, the option set a copy or move run
 * is configured with, plus two private enumerations. Validator messages come from a
 * culture-specific resource format chosen by how many subjects they name. Each message is
 * HTML-encoded and stored in either the error or the warning collection, together with per-subject
 * data. The temporary-folder check reads its location, culture and detail flag from the settings
 * object, so those must be filled in before it runs. Every settings setter except Enabled calls
 * base.FailIfFrozen before storing its value.
 */
#define CODE_ANALYSIS

namespace AldaTec.CopyMove
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Web;
    using Microsoft.SharePoint;
    using AldaTec.Diagnostics;
    using AldaTec.Licensing;
    using AldaTec.Platform.Configuration;
    using AldaTec.Platform.Deployment;
    
    #region CopyMoveProcessor

    public sealed partial class CopyMoveProcessor
    {
        #region private base class

        abstract partial class TransactionValidator
        {
            internal IEnumerable<CopyMoveMessage> Messages { get; }
            /// <summary>
            /// Settings is simply this.Request seen as ProcessorSettings; the formatting and
            /// validation helpers below read culture, temporary location and the detail flag
            /// through it.
            /// </summary>
            internal ProcessorSettings Settings => this.Request;

            // Log trace, error, warning and information messages.
            //************************************************************************
            // Log message
            //************************************************************************
            protected void LogMessage(int eventId, IEnumerable<MessageSubject> items, string singleResourceKey, string multipleResourceKey)
            {
                // LogMessage records into the error collection, while LogSimpleMessage and
                // LogDetail below record into the warning collection. When items is empty,
                // FormatMessage returns null and nothing is recorded.
                string message = FormatMessage(items, singleResourceKey, multipleResourceKey);
                if (message != null)
                {
                    this.errors.AddMessage(eventId, message, null, GetMessageData(items));
                }
            }

            //************************************************************************
            // Log simple non-internationalized message
            //************************************************************************
            protected void LogSimpleMessage(int eventId, string message)
            {
                // The text is stored exactly as given, with no resource lookup and no per-item
                // data attached.
                this.warnings.AddMessage(eventId, message);
            }

            // Log detail message
            protected void LogDetail(int eventId, IEnumerable<MessageSubject> items, string singleResourceKey, string multipleResourceKey, object argument = null)
            {
                // The optional argument is passed through to the resource format: with one item it
                // fills placeholder {1}, with several items it fills {2}.
                string message = FormatMessage(items, singleResourceKey, multipleResourceKey, argument);
                if (message != null)
                {
                    this.warnings.AddMessage(eventId, message, null, GetMessageData(items));
                }
            }

            //************************************************************************
            // Format a message detail message and header.
            //************************************************************************
            string FormatMessage(IEnumerable<MessageSubject> items, string singleResourceKey, string multipleResourceKey, object argument = null)
            {
                // Stays null if items yields nothing, which is how the logging methods know to
                // skip recording.
                string message = null;

                int count = 0;
                StringBuilder list = new StringBuilder();
                list.Append("<ul>");
                foreach (MessageSubject info in items)
                {
                    // Each display text is HTML-encoded once and used both in the single-item
                    // message and inside the list, because the list is inserted as markup.
                    string path = HttpUtility.HtmlEncode(info.GetDisplayText());
                    // Only the first item gets the single-item format; if more items follow, that
                    // text is replaced by the multiple-item message below.
                    if (count == 0)
                    {
                        string format = Resources.Format(singleResourceKey, Settings.Culture);
                        try
                        {
                            message = string.Format(format, path, argument);
                        }
                        catch (FormatException)
                        {
                            // Rethrown with the resource key and its format value so a malformed
                            // localized string can be traced; the original exception is not
                            // attached as inner exception.
                            throw new FormatException(string.Format("Message format error with resource key '{0}' and value '{1}'", singleResourceKey, format));
                        }
                    }
                    list.Append("<li>").Append(path).Append("</li>");
                    count++;
                }
                list.Append("</ul>");

                // Example: items a, b and c give count 3 and the list
                // <ul><li>a</li><li>b</li><li>c</li></ul>. The multiple-item format then receives
                // 3 as {0}, the list as {1} and argument as {2}, and its result replaces the
                // single-item message built from a.
                if (count > 1)
                {
                    string format = Resources.Format(multipleResourceKey, Settings.Culture);
                    message = string.Format(format, count, list, argument);

                    // Same rethrow as for the single-item format, this time naming the
                    // multiple-item key.
                    try
                    {
                        message = string.Format(format, count, list, argument);
                    }
                    catch (FormatException)
                    {
                        throw new FormatException(string.Format("Message format error with resource key '{0}' and value '{1}'", multipleResourceKey, format));
                    }

                }
                return message;
            }


            /// <summary>
            /// Builds one message-data entry per item in enumeration order; items is enumerated a
            /// second time here, after FormatMessage has already walked it.
            /// </summary>
            CopyMoveMessageData[] GetMessageData(IEnumerable<MessageSubject> items)
            {
                List<CopyMoveMessageData> messages = new List<CopyMoveMessageData>();
                foreach (MessageSubject info in items)
                {
                    messages.Add(info.CreateMessageData());
                }
                return messages.ToArray();
            }

            //************************************************************************
            // Verify that a directory can be created and deleted in the configured
            // temporary files location.
            //************************************************************************
            [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - temporary disk storage is required for storing files being copied, moved, exported or imported.")]
            internal bool ValidatePermissionsForTemporaryFilesLocation()
            {
                // Proves write access by actually creating and removing a throwaway directory
                // rather than inspecting permissions, and returns true only if both steps succeed.
                log.Debug("ValidatePermissionsForTemporaryFilesLocation()");
                EnsureValidating();

                bool success = false;
                Exception failure = null;

                // Only IOException and UnauthorizedAccessException are caught. Any other exception
                // reaches the caller, such as ArgumentNullException from Path.Combine when the
                // location is null.
                try
                {
                    // A GUID in N format is 32 hex digits without hyphens, giving a fresh name
                    // that will not clash with an existing folder.
                    string path = Path.Combine(this.Settings.TemporaryFilesLocation, Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(path);
                    Directory.Delete(path);
                    success = true;
                }
                catch (IOException exception)
                {
                    failure = exception;
                }
                catch (UnauthorizedAccessException exception)
                {
                    failure = exception;
                }

                if (failure != null)
                {
                    // The detailed text names the Windows identity the process runs under, falling
                    // back to Unknown, so the log shows which account lacked access to which path.
                    string userName = "Unknown";
                    WindowsIdentity identity = WindowsIdentity.GetCurrent();
                    if (identity != null)
                    {
                        userName = identity.Name;
                    }

                    string message = Resources.Format("Error_AccessDenied_TemporaryFilesLocation_Template", Settings.Culture, userName, this.Settings.TemporaryFilesLocation);
                    log.Error(message, failure);

                    // With detailed errors off, the user-facing text drops the account and path.
                    // It becomes the generic message (empty if that resource yields null) followed
                    // by the troubleshooting text, while the detailed version has already gone to
                    // the log.
                    if (!Settings.ShowDetailedErrors)
                    {
                        message = Resources.Format("Error_AccessDenied_TemporaryFilesLocation", Settings.Culture);
                        message = message ?? "";
                        message += Resources.Format("Error_TroubleshootingLink", Settings.Culture);
                    }

                    // The failure is recorded as error 208 in the validator's errors, and the
                    // method returns false rather than throwing.
                    AddError(208, message);
                }

                return success;
            }
        }
        #endregion

        #region ProcessorSettings
        partial class ProcessorSettings : AldaTec.Platform.Configuration.ConfigurationElement
        {
            /// <summary>
            /// Both mapping collections are created once in the constructor with this settings
            /// element passed as owner; only the references are readonly, not the collections'
            /// contents.
            /// </summary>
            readonly BRIRERELUrlMappingCollection urlMappings;
            readonly BRIRERELContentTypeMappingCollection contentTypeMappings;
            CopyMoveOperation operation;
            CultureInfo culture;
            CopyMoveFileExistsAction fileExistsAction;
            string temporaryFilesLocation;
            string sourceUrl;
            string targetUrl;
            string[] excludeProperties;
            /// <summary>
            /// Defaults: security is excluded, while versions, timestamps, user info, halting on
            /// warnings, required-field enforcement and detailed errors are on. The numeric limits
            /// start at zero until set.
            /// </summary>
            bool includeSecurity = false;
            bool enabled = true;
            bool includeVersions = true;
            bool includeTimestamps = true;
            bool includeUserInfo = true;
            bool haltOnWarning = true;
            bool enforceRequiredFieldValues = true;
            bool showDetailedErrors = true;

            long maxFileSize;
            int timeout;
            int batchSize;

            /// <summary>
            /// The culture is captured once from the constructing thread's current UI culture;
            /// later culture changes on that thread do not affect it unless Culture is set.
            /// </summary>
            internal ProcessorSettings()
            {
                this.urlMappings = new BRIRERELUrlMappingCollection(this);
                this.contentTypeMappings = new BRIRERELContentTypeMappingCollection(this);

                // Default culture to the current UI culture
                this.culture = CultureInfo.CurrentUICulture;
            }

            #region Properties

            internal BRIRERELUrlMappingCollection UrlMappings
            {
                get { return this.urlMappings; }
            }

            internal BRIRERELContentTypeMappingCollection ContentTypeMappings
            {
                get { return this.contentTypeMappings; }
            }

            /// <summary>
            /// Like every setter here except Enabled, this one calls base.FailIfFrozen before
            /// storing the value.
            /// </summary>
            internal CopyMoveOperation Operation
            {
                get { return this.operation; }
                set
                {
                    base.FailIfFrozen();
                    this.operation = value;
                }
            }

            internal CultureInfo Culture
            {
                get { return this.culture; }
                set
                {
                    base.FailIfFrozen();
                    this.culture = value;
                }
            }

            internal CopyMoveFileExistsAction FileExistsAction
            {
                get { return this.fileExistsAction; }
                set
                {
                    base.FailIfFrozen();
                    this.fileExistsAction = value;
                }
            }

            internal string TemporaryFilesLocation
            {
                get { return this.temporaryFilesLocation; }
                set
                {
                    base.FailIfFrozen();
                    this.temporaryFilesLocation = value;
                }
            }

            internal string SourceUrl
            {
                get { return this.sourceUrl; }
                set
                {
                    base.FailIfFrozen();
                    this.sourceUrl = value;
                }
            }

            /// <summary>
            /// MaxFileSize, Timeout and BatchSize are stored as given, with no range checks in
            /// these setters.
            /// </summary>
            internal long MaxFileSize
            {
                get { return this.maxFileSize; }
                set
                {
                    base.FailIfFrozen();

                    this.maxFileSize = value;
                }
            }

            internal int Timeout
            {
                get { return this.timeout; }
                set
                {
                    base.FailIfFrozen();

                    this.timeout = value;
                }
            }

            internal int BatchSize
            {
                get { return this.batchSize; }
                set
                {
                    base.FailIfFrozen();

                    this.batchSize = value;
                }
            }

            internal string TargetUrl
            {
                get { return this.targetUrl; }
                set
                {
                    base.FailIfFrozen();
                    this.targetUrl = value;
                }
            }

            /// <summary>
            /// Enabled is the one setter without the FailIfFrozen call, so it is not subject to the
            /// frozen-state check.
            /// </summary>
            internal bool Enabled
            {
                get { return this.enabled; }
                set
                {
                    this.enabled = value;
                }
            }

            internal bool IncludeVersions
            {
                get { return this.includeVersions; }
                set
                {
                    base.FailIfFrozen();
                    this.includeVersions = value;
                }
            }

            internal bool IncludeSecurity
            {
                get { return this.includeSecurity; }
                set
                {
                    base.FailIfFrozen();

                    this.includeSecurity = value;
                }
            }

            internal bool IncludeTimestamps
            {
                get { return this.includeTimestamps; }
                set
                {
                    base.FailIfFrozen();
                    this.includeTimestamps = value;
                }
            }

            internal bool IncludeUserInfo
            {
                get { return this.includeUserInfo; }
                set
                {
                    base.FailIfFrozen();

                    this.includeUserInfo = value;
                }
            }

            internal bool HaltOnWarning
            {
                get { return this.haltOnWarning; }
                set
                {
                    base.FailIfFrozen();

                    this.haltOnWarning = value;
                }
            }

            internal bool EnforceRequiredFieldValues
            {
                get { return this.enforceRequiredFieldValues; }
                set
                {
                    base.FailIfFrozen();

                    this.enforceRequiredFieldValues = value;
                }
            }

            /// <summary>
            /// Null is the default and is accepted; the array is stored by reference, not copied.
            /// </summary>
            internal string[] ExcludeProperties
            {
                get { return this.excludeProperties; }
                set
                {
                    base.FailIfFrozen();

                    this.excludeProperties = value;
                }
            }

            internal bool ShowDetailedErrors
            {
                get { return this.showDetailedErrors; }
                set
                {
                    base.FailIfFrozen();

                    this.showDetailedErrors = value;
                }
            }

            #endregion
        }
        #endregion

        #region Enumerations

        /// <summary>
        /// Declared in the order None, Prepare, Execute, Complete, so the underlying values run 0
        /// to 3 and None is the default value.
        /// </summary>
        internal enum OperationStage
        {
            None,
            Prepare,
            Execute,
            Complete
        }

        /// <summary>
        /// None is 0 and is therefore the value an unset field of this type holds.
        /// </summary>
        enum ItemKind
        {
            None,
            File,
            Folder,
            List
        }

        #endregion
    }

    #endregion
}
