/*
 * Extends the base application license with per-client and per-server limits, localized status
 * messages, and storage of the license text in the SharePoint farm. LoadLicense reads a
 * PersistedConfigurationString named "BRIRERELLicense" under the farm and imports it with
 * LicenseKey.DefaultPublicKey, or imports the embedded default text when nothing is stored.
 * GetStatus adds flags to the base status using AcceptClient, which counts distinct user names on
 * POST requests, and AcceptServer, which records server and site pairs in the site collection's
 * root web property bag under the process account. CheckStatus turns those flags into localized
 * messages through LocalizedStrings and then applies the DEFAULT, FREE, evaluation and production
 * edition rules. Both limit checks share the per-instance _uniqueUsers dictionary. Storing or
 * removing a license writes to the farm, then calls farm.Update and pauses for 500 ms.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using Diagnostics.Internal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Common;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform
{
    /// <summary>
    /// Represents a license.
    /// </summary>
    public sealed class BRIRERELLicense : ApplicationLicense
    {
        /// <summary>
        /// Shared by every instance and by the static load, store and remove helpers for warnings
        /// and debug tracing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();
        /// <summary>
        /// Holds the keys this instance has already accepted: lowercased user names from
        /// AcceptClient and "machine_siteid" keys from AcceptServer. Both kinds live in one
        /// dictionary, so server keys also count toward the Count that AcceptClient compares with
        /// Clients. Each entry lasts as long as the license instance.
        /// </summary>
        private readonly HybridDictionary _uniqueUsers = new HybridDictionary();

        /// <summary>
        /// Instances are made by LoadLicense and StoreLicense, and as an unimported placeholder by
        /// the platform application when it has no loaded license.
        /// </summary>
        internal BRIRERELLicense() { }

        /// <overloads>
        /// Checks the status of current license.
        /// </overloads>
        /// <summary>
        /// Checks the status of current license.
        /// </summary>
        /// <param name="productName">Name of the product to check.</param>
        /// <param name="releaseDate">Date when the product was released.</param>
        /// <returns>The license status. A bitwize-or'ed combination of <see cref="LicenseStatus"/> members.
        /// Guaranteed to include <see cref="LicenseStatus.Ok"/> if no errors are found.</returns>
        /// <exception cref="AldaTec.Licensing.LicenseException"/>
        /// <remarks>
        /// <para>
        /// This overloaded method only returns the combination of <see cref="LicenseStatus"/> members and
        /// leaves it up to the caller to handle the flags.
        /// </para>
        /// <para>
        /// To get a list of error or warning messages resulted from each <see cref="LicenseStatus"/> member
        /// found in the return value, use the <see cref="CheckStatus(string, DateTime, DateTime, out string ,out string , out string)"/>
        /// method.
        /// </para>
        /// <example>
        /// <code>
        /// ApplicationLicense license = ApplicationLicense.LoadApplicationLicense();
        /// LicenseStatus status = license.GetStatus("MyProduct", new DateTime(2006, 6, 1));
        /// if ((status &amp; LicenseStatus.ProductNotSupportedError) > 0)
        /// {
        ///    Console.WriteLine("The specified product is not supported by the license.");
        /// }
        /// if ((status &amp; LicenseStatus.ServerCountExceededError) > 0)
        /// {
        ///    Console.WriteLine("The number of servers exceeds the license count.");
        /// }
        /// if ((status &amp; LicenseStatus.ExpirationImminentWarning) > 0)
        /// {
        ///    Console.WriteLine("The license will expire on {0:dd-mmm-yyyy}.", license.Expiration);
        /// }
        /// </code>
        /// </example>
        /// </remarks>
        public override LicenseStatus GetStatus(string productName, DateTime releaseDate)
        {
            // The base result is the starting point. The steps below only add the two count flags
            // and then set or clear Ok.
            LicenseStatus licenseStatus = base.GetStatus(productName, releaseDate);

            // A Clients value of 0 turns the client limit off, so AcceptClient is never consulted.
            // When it is consulted, it may add the current user to _uniqueUsers as a side effect.
            if (this.Clients > 0 && !this.AcceptClient())
            {
                licenseStatus |= LicenseStatus.ClientCountExceededError;
            }
            // A Servers value of 0 skips server tracking. Otherwise AcceptServer may write the
            // site's property bag on a POST request.
            if (this.Servers > 0 && !this.AcceptServer())
            {
                licenseStatus |= LicenseStatus.ServerCountExceededError;
            }
            // Any bit shared with the CatastrophicError mask removes Ok. Otherwise Ok is forced
            // on, so warning-only results still include Ok.
            if ((licenseStatus & LicenseStatus.CatastrophicError) > 0)
            {
                licenseStatus = licenseStatus & ~LicenseStatus.Ok;
            }
            else
            {
                licenseStatus |= LicenseStatus.Ok;
            }
            return licenseStatus;
        }


        /// <overloads>
        /// Checks the status of current license and provides detailed information about any detected error or warning.
        /// </overloads>
        /// <summary>
        /// Checks the status of current license and provides detailed information about any detected error or warning.
        /// </summary>
        /// <param name="productName">Name of the product to check.</param>
        /// <param name="releaseDate">Date when the product was released.</param>
        /// <param name="installDate">Date when the product was installed.</param>
        /// <param name="errorMessage">If at least one error condition is detected, this parameter
        /// contains a detailed description of the error.</param>
        /// <param name="warningMessage">If at least one warning condition is detected, this parameter
        /// contains a detailed description of the warning.</param>
        /// <param name="infoMessage">If there is not a catastrophic error, this parameter
        /// contains information about the license.</param>
        /// <returns>The license status. A bitwize-or'ed combination of <see cref="LicenseStatus"/> members.
        /// Guaranteed to include <see cref="LicenseStatus.Ok"/> if no errors are found.</returns>
        /// <exception cref="AldaTec.Licensing.LicenseException"/>
        public LicenseStatus CheckStatus(string productName, DateTime releaseDate, DateTime installDate,
            out string errorMessage, out string warningMessage, out string infoMessage)
        {
            // Each out value stays null unless a matching flag or edition rule below sets it, so
            // null means "nothing to report" for that category.
            errorMessage = null;
            warningMessage = null;
            infoMessage = null;

            // Calls the override, so the client and server counting and registration side effects
            // run here too.
            LicenseStatus licenseStatus = GetStatus(productName, releaseDate);

            // Only the first matching flag in this order produces a message. For example, a status
            // holding both LicenseExpiredError and ServerCountExceededError reports only the
            // expiry text.
            if ((licenseStatus & LicenseStatus.CatastrophicError) > 0)
            {
                if ((licenseStatus & LicenseStatus.SignatureError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_InvalidLicenseError");
                }
                else if ((licenseStatus & LicenseStatus.LicenseExpiredError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_LicenseExpiredError");
                }
                else if ((licenseStatus & LicenseStatus.ProductNotSupportedError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_ProductNotSupportedError");
                }
                else if ((licenseStatus & LicenseStatus.ProductVersionNotSupportedError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_ProductVersionNotSupportedError");
                }
                else if ((licenseStatus & LicenseStatus.ServerCountExceededError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_ServerCountExceededError");
                }
                else if ((licenseStatus & LicenseStatus.ClientCountExceededError) > 0)
                {
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_ClientCountExceededError");
                }
            }

            // Only one warning is reported, in this order. The date-based ones go through
            // EvaluateDateMessage, which returns null when the date is already before today.
            if ((licenseStatus & LicenseStatus.Warning) > 0)
            {
                if ((licenseStatus & LicenseStatus.LicenseExpirationImminentWarning) > 0)
                {
                    warningMessage = this.EvaluateDateMessage("License_Status_ExpirationImminentWarning", Expiration);
                }
                else if ((licenseStatus & LicenseStatus.VersionUpdateExpiredWarning) > 0)
                {
                    warningMessage = LocalizedStrings.GetLocalizedString("License_Status_UpgradeExpiredWarning");
                }
                else if ((licenseStatus & LicenseStatus.VersionUpdateExpirationImminentWarning) > 0)
                {
                    warningMessage = this.EvaluateDateMessage("License_Status_UpgradeExpirationImminentWarning", SUExpiration);
                }
            }

            // Edition rules run after the flag messages and may overwrite errorMessage or
            // warningMessage set above.
            if (IsValid)
            {
                // The DEFAULT edition gets a 30-day window counted from installDate. An
                // installDate that is not before the current UTC time skips this branch and falls
                // through to the FREE, evaluation or production checks.
                if ("DEFAULT".Equals(Edition) && installDate < DateTime.UtcNow)
                {
                    // Default license only valid for 30 days
                    DateTime expiration = installDate.AddDays(30);
                    if (DateTime.UtcNow > expiration)
                    {
                        errorMessage = LocalizedStrings.GetLocalizedString("License_Status_EvaluationPeriodExpiredError");
                        // Replaces the whole status rather than adding a flag, so Ok and every
                        // earlier flag are dropped.
                        licenseStatus = LicenseStatus.LicenseExpiredError;
                    }
                    else
                    {
                        infoMessage = GetEvaluationMessage();
                        // TimeSpan.Days truncates. For example, 2 days 5 hours left gives the
                        // DaysLeft text with 2, 1 day 23 hours gives the Tomorrow text, and 20
                        // hours gives the Today text.
                        TimeSpan ts = expiration - DateTime.Now;
                        if (ts.Days > 1)
                        {
                            warningMessage = LocalizedStrings.GetLocalizedString("License_Status_ExpirationImminentWarning_DaysLeft", ts.Days);
                        }
                        else if (ts.Days == 1)
                        {
                            warningMessage = LocalizedStrings.GetLocalizedString("License_Status_ExpirationImminentWarning_Tomorrow");
                        }
                        else
                        {
                            warningMessage = LocalizedStrings.GetLocalizedString("License_Status_ExpirationImminentWarning_Today");
                        }
                        // Sets the warning bit so callers that test flags see the evaluation
                        // countdown even though the base status did not report it.
                        licenseStatus |= LicenseStatus.LicenseExpirationImminentWarning;
                    }
                }
                else if ("FREE".Equals(Edition))
                {
                    // Only the message is set; licenseStatus keeps its flags, including Ok if it
                    // was present.
                    errorMessage = LocalizedStrings.GetLocalizedString("License_Status_ProductNotSupportedError");
                }
                else if (Evaluation)
                {
                    // Evaluation licenses of other editions report their client and server
                    // allowance instead of a countdown.
                    infoMessage = GetEvaluationMessage();
                }
                else
                {
                    // May return null when no customer name is present, leaving infoMessage null.
                    infoMessage = GetProductionMessage();
                }
            }
            return licenseStatus;
        }

        /// <summary>
        /// Gets a value indicating whether this is a license is a BelveRix product.
        /// </summary>
        public bool IsBelveRixLicense
        {
            get
            {
                // Compares the imported license Id with one fixed GUID; an unimported license
                // compares against whatever Id the base holds.
                return this.Id == new Guid("C7B888F0-8AD3-4c94-A3CE-04A6E2BE8631");
            }
        }

        #region Private methods

        /// <summary>
        /// Counts whole days from local midnight today to the given date. For example, with today
        /// at 00:00 and date three days later, it picks the "_DaysLeft" resource and formats it
        /// with 3. A date earlier than today's midnight returns null.
        /// </summary>
        private string EvaluateDateMessage(string resourceNamePrefix, DateTime date)
        {
            DateTime now = DateTime.Now;
            DateTime today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);

            if (date >= today)
            {
                TimeSpan daysLeft = date - today;
                if (daysLeft.Days == 0)
                {
                    // A date later today, or exactly midnight today, gives a Days value of 0, so
                    // the "_Today" resource name is chosen.
                    return LocalizedStrings.GetLocalizedString(resourceNamePrefix + "_Today");
                }
                if (daysLeft.Days == 1)
                {
                    return LocalizedStrings.GetLocalizedString(resourceNamePrefix + "_Tomorrow");
                }
                // The formatting happens here rather than inside LocalizedStrings, so the resource
                // text must hold a {0} placeholder for the day count.
                return String.Format(LocalizedStrings.GetLocalizedString(resourceNamePrefix + "_DaysLeft"), daysLeft.Days);
            }
            return null;
        }

        /// <summary>
        /// Gets the default license key.
        /// </summary>
        internal static string DefaultLicenseText
        {
            // Reads the embedded resource on every access, with no caching. It yields null when
            // the assembly has no resource with that name.
            get
            {
                string defaultLicenseText = null;
                Stream stream = Assembly.GetAssembly(typeof(BRIRERELLicense)).GetManifestResourceStream("AldaTec.Platform.DefaultLicense.txt");
                if (stream != null)
                {
                    // The reader is closed only on the success path; closing it also closes the
                    // underlying manifest stream.
                    StreamReader reader = new StreamReader(stream);
                    defaultLicenseText = reader.ReadToEnd();
                    reader.Close();
                }
                return defaultLicenseText;
            }
        }

        #region License management

        /// <summary>
        /// Uses the farm of the current process, so it needs a process that can reach the
        /// SharePoint configuration database.
        /// </summary>
        internal static BRIRERELLicense LoadLocalLicense()
        {
            return LoadLicense(SPFarm.Local);
        }

        /// <summary>
        /// Stored text takes precedence; the embedded default is used only when the stored text is
        /// null or empty. If both are missing, the returned license has never been imported.
        /// </summary>
        internal static BRIRERELLicense LoadLicense(SPFarm farm)
        {
            BRIRERELLicense license = new BRIRERELLicense();
            // Database and SharePoint errors arrive here as LicenseException from DBLoadKeyFile
            // and are not caught, so they propagate to the caller.
            string licenseText = DBLoadKeyFile(farm);
            if (!string.IsNullOrEmpty(licenseText))
            {
                license.Import(LicenseKey.DefaultPublicKey, licenseText);
            }
            else if (DefaultLicenseText != null)
            {
                // DefaultLicenseText is read twice on this path, once for the null test and once
                // for the import, so the resource stream is opened twice.
                license.Import(LicenseKey.DefaultPublicKey, DefaultLicenseText);
            }
            return license;
        }

        /// <summary>
        /// Loads the license of the local farm.
        /// </summary>
        internal static BRIRERELLicense LoadLicense()
        {
            return LoadLocalLicense();
        }

        /// <summary>
        /// Gets the license of the local farm as it is stored now. Neither stored nor default text
        /// gives an unimported license, which is not valid.
        /// </summary>
        public static BRIRERELLicense GetLicense()
        {
            return LoadLocalLicense();
        }

        /// <summary>
        /// Makes the platform read the farm's license again: the farm change reloads it in every
        /// process that watches the farm.
        /// </summary>
        internal static void ReloadLicense()
        {
            // Updating the farm raises SPFarm.ObjectChanged. The platform application's handler
            // matches the farm Id and reloads its cached license.
            SPFarm.Local.Update();
            // The half-second pause gives change handlers time to run before the caller continues;
            // nothing here waits on them directly.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Stores the license text in the local farm, after importing it.
        /// </summary>
        internal static void StoreLicense(string licenseText)
        {
            // Same path as Save; both import first, then persist, then update the farm.
            BRIRERELLicense.StoreLicense(SPFarm.Local, licenseText);
        }

        /// <summary>
        /// Removes the license stored in the local farm, which falls back to the free (default)
        /// license.
        /// </summary>
        internal static void RevertToFreeLicense()
        {
            // After removal, LoadLicense finds no stored text and imports the embedded default
            // instead.
            BRIRERELLicense.RemoveLocalLicense();
        }

        /// <summary>
        /// Returns raw text, stored or embedded default, without importing or checking it. The
        /// result is null when neither exists.
        /// </summary>
        internal static string LoadKeyFile()
        {
            string licenseText = DBLoadKeyFile(SPFarm.Local);
            if (string.IsNullOrEmpty(licenseText))
            {
                licenseText = DefaultLicenseText;
            }
            return licenseText;
        }

        /// <summary>
        /// Identical in effect to StoreLicense(string); both write to the local farm.
        /// </summary>
        internal static void Save(string licenseText)
        {
            BRIRERELLicense.StoreLicense(SPFarm.Local, licenseText);
        }

        internal static void StoreLicense(SPFarm farm, string licenseText)
        {
            BRIRERELLicense license = new BRIRERELLicense();
            // Import runs before the save, so an exception from Import leaves the stored text
            // unchanged. The imported instance itself is discarded.
            license.Import(LicenseKey.DefaultPublicKey, licenseText);

            // Persistence failures are not caught here and propagate as LicenseException or
            // UnauthorizedAccessException.
            DBSaveKeyFile(farm, licenseText);
            // Only the farm update and pause are guarded. A failure here is logged as a warning
            // after the text is already saved, so the store still counts as done.
            try
            {
                farm.Update();
                Thread.Sleep(500);
            }
            catch (Exception e)
            {
                Log.Warn(e.Message, e);
            }
        }

        internal static void RemoveLocalLicense()
        {
            BRIRERELLicense.RemoveLicense(SPFarm.Local);
        }

        internal static void RemoveLicense(SPFarm farm)
        {
            // Does nothing when no stored object exists, but the farm update below still runs.
            DBDeleteKeyFile(farm);
            try
            {
                // Triggers the same change notification as ReloadLicense, so watching processes
                // fall back to the default text.
                farm.Update();
                Thread.Sleep(500);
            }
            catch (Exception e)
            {
                Log.Warn(e.Message, e);
            }
        }

        #endregion

        #region Limited access and limited time usage

        /// <summary>
        /// Non-POST requests, and calls with no HTTP context, are always accepted without being
        /// counted. On a POST, a user already in _uniqueUsers is accepted without taking the lock.
        /// </summary>
        private bool AcceptClient()
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx != null && "POST".Equals(ctx.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
            {
                // Unique authenticated clients
                string user;
                // Names are lowercased, so "Alice" and "alice" share one slot. Requests with no
                // user or no name all share the single "unknown" slot.
                if (ctx.User != null && ctx.User.Identity.Name != null)
                {
                    user = ctx.User.Identity.Name.ToLower();
                }
                else
                {
                    user = "unknown";
                }
                if (!this._uniqueUsers.Contains(user))
                {
                    lock (this._uniqueUsers)
                    {
                        // One slot above Clients is kept for a system account. With Clients = 5
                        // and six entries already present, a seventh new user gives 7 > 6 and is
                        // denied, and the denial is not remembered, so the same user is tested
                        // again on each POST.
                        if (this._uniqueUsers.Count + 1 > this.Clients + /* room for system account */ 1)
                        {
                            Log.Debug("Access denied to new unique user number {0}. User name = '{1}'", this._uniqueUsers.Count, user);
                            return false;
                        }
                        // Any non-null value works, since only the key's presence is tested.
                        this._uniqueUsers[user] = "ok";
                    }
                    // Runs after the lock is released, so the logged count can include entries
                    // added by other threads.
                    Log.Debug("Access granted to new unique user number {0}. User name = '{1}'", this._uniqueUsers.Count, user);
                }
            }
            return true;
        }

        /// <summary>
        /// Non-POST requests and requests with no SharePoint context are accepted. Each machine and
        /// site collection pair is registered once per instance; after a success, later POSTs skip
        /// the property bag.
        /// </summary>
        private bool AcceptServer()
        {
            bool isAccepted = true;
            SPContext current = SPContext.Current;
            if (current != null && "POST".Equals(HttpContext.Current.Request.HttpMethod, StringComparison.OrdinalIgnoreCase))
            {
                // Unique server (WFE) and site combinations
                string server = Environment.MachineName;
                // ToString("N") renders the site Id as 32 hex digits with no dashes, giving keys
                // like "WEB01_" followed by those digits.
                string serverSite = server + "_" + current.Site.ID.ToString("N");
                if (!this._uniqueUsers.Contains(serverSite))
                {
                    lock (this._uniqueUsers)
                    {
                        // The property bag read and write run under this instance's lock, so
                        // concurrent POSTs in one process do not interleave their updates. A
                        // refusal is not cached and is retried on the next POST.
                        isAccepted = this.RegisterServer(current.Site, server);
                        if (isAccepted)
                        {
                            this._uniqueUsers[serverSite] = "ok";
                        }
                    }
                }
            }
            return isAccepted;
        }

        private bool RegisterServer(SPSite site, string serverName)
        {
            // Registered starts as true, so the result stays true unless Execute runs and sets it
            // from the property bag check.
            ServerRegistration registration = new ServerRegistration {License = this, ServerName = serverName, Registered = true, SiteId = site.ID, SiteUrl = site.Url};
            // Execute is passed as a parameterless delegate so the property bag read and write
            // happen inside BRIRERELHelper.RunAsProcessAccount.
            BRIRERELHelper.RunAsProcessAccount(registration.Execute);
            // Holds the value Execute wrote, read after RunAsProcessAccount returns.
            return registration.Registered;
        }

        /// <summary>
        /// Tracks servers in the root web property "brirerel_servers" as "ticks,server1,server2,...".
        /// Returns true when the server is already listed, when a stale list is restarted with it,
        /// or when a slot is free. Exceptions are logged and not rethrown.
        /// </summary>
        private bool RegisterServer(Guid siteId, string serverName)
        {
            bool isValid = false;
            // With CatchAccessDeniedException off, an access-denied failure raises an exception
            // that the handlers below log, instead of being handled by SharePoint. The prior
            // setting is put back in the finally block.
            bool priorSetting = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            SPSite serverSite = null;
            try
            {
                // Opens its own SPSite by Id, rather than reusing the request's object, and
                // disposes it in the finally block.
                serverSite = new SPSite(siteId);
                SPWeb rootWeb = serverSite.RootWeb;
                Log.Debug("Opened root web '{0}'", rootWeb.Url);
                string[] items;
                Hashtable props = rootWeb.AllProperties;
                if (props.ContainsKey("brirerel_servers"))
                {
                    string value = (string) props["brirerel_servers"];
                    Log.Debug("Server license tracking value for the site collection '{0}' is '{1}'", serverSite.Url, value);
                    // items[0] is the tick count of the last write and items[1..] are server
                    // names; a value such as "638...,WEB01,WEB02" splits into three items.
                    items = value.Split(new[] {','});
                    // A value with no comma has no tracked servers and is treated like a missing
                    // entry: a fresh list holding only this server.
                    if (items.Length > 1)
                    {
                        for (int i = 1; i < items.Length; i++)
                        {
                            if (serverName.Equals(items[i], StringComparison.OrdinalIgnoreCase))
                            {
                                // A server already listed is accepted with items set to null, so
                                // nothing is written and the stored timestamp is not refreshed.
                                items = null;
                                isValid = true;
                                break;
                            }
                        }
                        if (!isValid)
                        {
                            long temp;
                            DateTime initTracking;
                            // Unparsable ticks become DateTime.MinValue, which always counts as
                            // stale below.
                            if (long.TryParse(items[0], out temp))
                            {
                                initTracking = new DateTime(temp);
                            }
                            else
                            {
                                initTracking = DateTime.MinValue;
                            }
                            // If the list was last written more than a day ago, the list restarts
                            // with only this server and every other tracked server is dropped.
                            // Each later new server therefore has to fit within a day of the most
                            // recent change.
                            if (initTracking.AddDays(1) < DateTime.Now)
                            {
                                Log.Debug("Resetting server tracking for the site collection '{0}'", serverSite.Url);
                                Log.Debug("Registering the server '{0}' for the site collection '{1}'", serverName, serverSite.Url);
                                items = new string[2];
                                items[1] = serverName;
                                isValid = true;
                            }
                            else if (this.Servers >= items.Length)
                            {
                                Log.Debug("Registering the server '{0}' for the site collection '{1}'", serverName, serverSite.Url);
                                string[] itemList = new string[items.Length + 1];
                                for (int i = 0; i < items.Length; i++)
                                {
                                    itemList[i] = items[i];
                                }
                                itemList[items.Length] = serverName;
                                items = itemList;
                                isValid = true;
                            }
                            else
                            {
                                // The text after the first comma is the comma-separated list of
                                // tracked servers, used only in the warning.
                                string trackedServers = value.Substring(value.IndexOf(',') + 1);
                                if (this.Servers == 1)
                                {
                                    Log.Warn("The server '{0}' is not licensed to process requests for the site '{1}'. " +
                                        "The product is licensed for one WFE server and has recently tracked requests to the server '{2}'",
                                        serverName, serverSite.Url, trackedServers);
                                }
                                else
                                {
                                    Log.Warn("The server '{0}' is not licensed to process requests for the site '{1}'. " +
                                        "The product is licensed for {2} WFE server(s) and has recently tracked requests to the server(s) '{3}'",
                                        serverName, serverSite.Url, this.Servers, trackedServers);
                                }
                                // A refusal writes nothing, so isValid stays false and the stored
                                // list and timestamp are unchanged.
                                items = null;
                            }
                        }
                    }
                    else
                    {
                        items = new string[2];
                        items[1] = serverName;
                        isValid = true;
                    }
                }
                else
                {
                    Log.Debug("Registering the server '{0}' for the site collection '{1}'", serverName, serverSite.Url);
                    items = new string[2];
                    items[1] = serverName;
                    isValid = true;
                }

                // A write happens only when the list is new, restarted or extended, and each write
                // stamps the current local ticks. So the one-day window runs from the last change,
                // not from the last request.
                if (items != null)
                {
                    // Ticks are written with the invariant culture, as plain digits that the
                    // long.TryParse above can read back.
                    items[0] = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
                    string updatedValue = string.Join(",", items);
                    Log.Debug("Updating server license tracking value for the site collection '{0}' to '{1}'", serverSite.Url, updatedValue);
                    props["brirerel_servers"] = updatedValue;
                    rootWeb.Update();
                    Log.Debug("The server '{0}' is licensed to process requests for the site '{1}'", serverName, serverSite.Url);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Logged and not rethrown. isValid keeps the value it had when the exception
                // occurred, so a failure in rootWeb.Update after a slot was granted still returns
                // true.
                Log.Error("Could not register the server name '" + serverName + "'", e);
            }
            catch (Exception e)
            {
                Log.Error("Could not register the server name '" + serverName + "'", e);
            }
            finally
            {
                if (serverSite != null)
                {
                    serverSite.Dispose();
                }
                // Restored on every path, including after an exception, so the process-wide
                // setting is not left switched off.
                SPSecurity.CatchAccessDeniedException = priorSetting;
            }
            return isValid;
        }

        #endregion

        /// <summary>
        /// Picks a resource by Servers (0, 1, more) and Clients (0, 1, more). For example, Servers
        /// = 3 and Clients = 10 selects the ServersClients template with arguments 3 and 10, while
        /// Servers = 0 and Clients = 0 selects the Unlimited text.
        /// </summary>
        private string GetEvaluationMessage()
        {
            if (this.Servers == 0)  // Client count based licensing
            {
                if (this.Clients == 0)
                {   // Visual Studio debugging
                    return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_Unlimited");
                }
                if (this.Clients == 1)
                {
                    return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_Client");
                }
                return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_Clients_Template", Clients);
            }
            else
            {
                if (this.Servers == 1)
                {
                    if (this.Clients == 0)
                    {
                        return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_Server");
                    }
                    if (this.Clients == 1)
                    {
                        return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_ServerClient");
                    }
                    return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_ServerClients_Template", Clients);
                }
                else
                {
                    if (this.Clients == 0)
                    {
                        return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_Servers_Template", Servers);
                    }
                    if (this.Clients == 1)
                    {
                        return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_ServersClient_Template", Servers);
                    }
                    return LocalizedStrings.GetLocalizedString("License_EvaluationMessage_ServersClients_Template", Servers, Clients);
                }
            }
        }

        /// <summary>
        /// Returns null when the license has no customer name, so CheckStatus then reports no info
        /// text.
        /// </summary>
        private string GetProductionMessage()
        {
            if (!String.IsNullOrEmpty(Customer))
            {
                return LocalizedStrings.GetLocalizedString("License_ProductionMessage_Template", Customer);
            }
            return null;
        }

        #region Load and store

        /// <summary>
        /// Stored as a PersistedConfigurationString named "BRIRERELLicense" under the farm. A missing
        /// object gives null, and SharePoint or SQL errors become LicenseException.
        /// </summary>
        private static string DBLoadKeyFile(SPFarm farm)
        {
            // The object is looked up by name with the farm as parent. A missing object or a null
            // Value gives null, and an empty string is returned as is; LoadLicense treats both as
            // "nothing stored".
            string licenseText = null;
            try
            {
                object value = farm.GetObject("BRIRERELLicense", farm.Id, typeof(PersistedConfigurationString));
                PersistedConfigurationString config = value as PersistedConfigurationString;
                if (config != null && config.Value != null)
                {
                    licenseText = config.Value;
                }
            }
            catch (SPException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (System.Data.SqlClient.SqlException se)
            {
                throw new LicenseException(se.Message, se);
            }
            return licenseText;
        }

        /// <summary>
        /// Reuses the existing persisted object or creates one with the farm as parent, then saves
        /// the new text. SecurityException is turned into UnauthorizedAccessException, so
        /// permission failures stay separate from the LicenseException used for other errors.
        /// </summary>
        private static void DBSaveKeyFile(SPFarm farm, string licenseText)
        {
            try
            {
                object value = farm.GetObject("BRIRERELLicense", farm.Id, typeof(PersistedConfigurationString));
                PersistedConfigurationString config = value as PersistedConfigurationString;
                if (config == null)
                {
                    config = new PersistedConfigurationString("BRIRERELLicense", farm);
                }
                config.Value = licenseText;
                config.Update();
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPDuplicateObjectException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (ArgumentException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (InvalidOperationException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (System.Security.SecurityException e)
            {
                throw new UnauthorizedAccessException(e.Message, e);
            }
            catch (SPDeletedConcurrencyException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPUpdatedConcurrencyException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (System.Data.SqlClient.SqlException se)
            {
                throw new LicenseException(se.Message, se);
            }
        }

        /// <summary>
        /// Deletes the persisted object if present and does nothing otherwise. Errors are mapped
        /// the same way as in DBSaveKeyFile.
        /// </summary>
        private static void DBDeleteKeyFile(SPFarm farm)
        {
            try
            {
                object value = farm.GetObject("BRIRERELLicense", farm.Id, typeof(PersistedConfigurationString));
                PersistedConfigurationString config = value as PersistedConfigurationString;
                if (config != null)
                {
                    config.Delete();
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPDuplicateObjectException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (ArgumentException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (InvalidOperationException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (System.Security.SecurityException e)
            {
                throw new UnauthorizedAccessException(e.Message, e);
            }
            catch (SPDeletedConcurrencyException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPUpdatedConcurrencyException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (System.Data.SqlClient.SqlException se)
            {
                throw new LicenseException(se.Message, se);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Carries the arguments and the result across the parameterless delegate handed to
        /// RunAsProcessAccount; the License reference lets Execute reach the private overload.
        /// </summary>
        private sealed class ServerRegistration
        {
            public string ServerName;
            public string SiteUrl;
            public bool Registered;
            public Guid SiteId;
            public BRIRERELLicense License;

            internal void Execute()
            {
                Log.Debug("Licensing the server '{0}' for the site collection '{1}'", ServerName, SiteUrl);
                // Overwrites the true set at construction with the property bag outcome.
                Registered = License.RegisterServer(SiteId, ServerName);
            }
        }
    }
}
