/*
 * Drives the copy-move dialog pages through a LegacyPageHost the way a browser would. Each test
 * GETs a page, takes its postback form with PostBackForm, sets fields and a button, POSTs it back,
 * and follows the Location header to the next dialog. StoreAppHost runs inside the host's
 * application, so tests can read back by transaction id what a dialog stored in
 * CopyMoveOperationManager, even when the licence check then refuses the work. Fill seeds the
 * libraries and settings, while Package and Multipart build the ZIP and the upload request for the
 * import dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web;
using AldaTec.CopyMove;
using AldaTec.CopyMove.ApplicationPages;
using AldaTec.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The host's ASP.NET application with a door for the tests into its AppDomain: it tells what an
    /// export or target dialog put into the dialogs' transaction store.
    /// </summary>
    public class StoreAppHost : AppHost
    {
        /// <summary>
        /// Returns six strings in a fixed order that tests compare as whole arrays. They are the
        /// transaction's type name, its SourceUrl, its items joined by '|' (null when it is not an
        /// item transaction), IncludeFolders as text, ExportFilter, and only the file name of
        /// TargetUrl. Keeping just the file name keeps the temporary folder's path out of the
        /// comparison and leaves '&lt;id&gt;.zip'.
        /// </summary>
        public string[] StoredExport(string id)
        {
            // This runs in the host application's domain, so the manager's lookup sees the same
            // store the dialogs wrote to.
            CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(id);
            CopyMoveItemTransaction items = transaction as CopyMoveItemTransaction;
            return new[]
            {
                transaction.GetType().Name, transaction.SourceUrl, items == null ? null : string.Join("|", items.Items),
                transaction.IncludeFolders.ToString(), transaction.ExportFilter, Path.GetFileName(transaction.TargetUrl)
            };
        }

        /// <summary>The stored transaction's options: timestamps, user info, versions, permissions.</summary>
        public bool[] StoredOptions(string id)
        {
            CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(id);
            // Callers compare this array as a whole, so its order must match what they expect.
            return new[] { transaction.IncludeTimestamps, transaction.IncludeUserInfo, transaction.IncludeVersions, transaction.IncludeSecurity };
        }
    }

    /// <summary>
    /// The move, export, import, new folder and new document set dialogs served by the host's
    /// ASP.NET application, clicked through as a user does; without a licence every transaction is
    /// refused and nothing changes, while folders and document sets are created.
    /// </summary>
    [Collection("SharePoint farm")]
    public class DialogScreenTests
    {
        /// <summary>
        /// The dialogs' layouts path; request URLs are built from it as path and query on the host.
        /// </summary>
        private const string Layouts = "/_layouts/15/brirerel/";

        [Fact]
        public void MoveTakesTheCheckedItemsToTheTargetDialogAndIsRefusedWithoutALicenceLeavingTheSource()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId = Fill(host);
                // Items=1 preselects an item in the query string; the posted 'items' field below
                // replaces that choice with item 2.
                string items = Layouts + "MoveItemsDialog.aspx?List=" + listId + "&Items=1";
                string html = LegacyPageHost.Text(host.Get(items));
                Assert.Contains("Budget.txt", html);
                // The hidden 'items' field carries the checked item ids. Next redirects to the
                // target dialog with a new TID and the chosen items in its query.
                ResponseData next = host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "items", "2" }, { "NextButton", "Next" } }));
                // Location is absolute, so only the path and query are kept for the next request
                // to the host.
                string target = new Uri(LegacyPageHost.Header(next, "Location")).PathAndQuery;
                Assert.StartsWith(Layouts + "MoveTargetDialog.aspx?TID=", target);
                Assert.Contains("Items=2", target);

                html = LegacyPageHost.Text(host.Get(target));
                string refused = LegacyPageHost.Text(host.Post(target, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "TargetTextBox", LegacyPageHost.Url + "Archive" }, { "MoveButton", "Move" }
                })));
                Assert.Contains("The license is not valid.", refused);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.True(site.RootWeb.GetFile("Shared Documents/Budget.txt").Exists);
                    // Budget.txt is still in Shared Documents and Archive is still empty, so the
                    // refused move changed nothing.
                    Assert.Equal(0, site.RootWeb.Lists["Archive"].ItemCount);
                }
            }
        }

        [Fact]
        public void TheCopyTargetDialogOffersItsOptionsUntickedByDefaultAndHidesDisabledOnesAndSendsThemOff()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(StoreAppHost)))
            {
                Guid listId = Fill(host);
                // Both passes run in one host. The first uses the farm defaults, and the second
                // runs after the three option states have been set to Disabled in the farm.
                foreach (bool disabled in new[] { false, true })
                {
                    if (disabled)
                    {
                        CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
                        // The chained assignment sets all three option states to Disabled in one
                        // statement.
                        settings.CopyPropertiesOptionState = settings.CopyVersionsOptionState = settings.CopyPermissionsOptionState = CopyMoveOptionState.Disabled;
                        settings.Update();
                    }

                    string id = Guid.NewGuid().ToString("N");
                    string target = Layouts + "CopyTargetDialog.aspx?TID=" + id + "&List=" + listId + "&Items=1";
                    string html = LegacyPageHost.Text(host.Get(target));
                    Dictionary<string, string> form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "TargetTextBox", LegacyPageHost.Url + "Archive" }, { "CopyButton", "Copy" } });
                    // Input names are ASP.NET unique ids ending in '$' plus the control id, so the
                    // regex matches each box by that suffix.
                    foreach (string option in new[] { "IncludeSystemPropertiesCheckBox", "IncludeVersionsCheckBox", "IncludeSecurityCheckBox" })
                    {
                        System.Text.RegularExpressions.Match box = System.Text.RegularExpressions.Regex.Match(html, "<input[^>]*\\$" + option + "\"[^>]*>");
                        // A box is rendered only while its option is enabled, and a rendered box
                        // must never come pre-checked.
                        Assert.Equal(!disabled, box.Success);
                        Assert.DoesNotContain("checked", box.Value);
                        if (!disabled)
                        {
                            // The form key must be the full unique name under the master page's
                            // placeholder. A box is ticked only when it was rendered.
                            form["ctl00$PlaceHolderMain$" + option] = "on";
                        }
                    }

                    host.Post(target, form);
                    // Ticking three boxes sets all four stored flags, so one box sets two of them.
                    // With the boxes hidden, nothing is posted and all four flags stay false.
                    Assert.Equal(new[] { !disabled, !disabled, !disabled, !disabled }, ((StoreAppHost)host.Application).StoredOptions(id));
                }
            }
        }

        [Fact]
        public void TheItemExportDialogsStoreTheChosenItemsForAZipAndAreRefusedWithoutALicence()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(StoreAppHost)))
            {
                Guid listId = Fill(host);
                string id = Guid.NewGuid().ToString("N");
                // The TID is chosen up front so the stored transaction can be looked up by it
                // afterwards.
                string items = Layouts + "ExportItemsDialog.aspx?TID=" + id + "&List=" + listId + "&Items=1";
                string html = LegacyPageHost.Text(host.Get(items));
                // Posting '1,2' as the items selects two ids; StoredExport's join turns them into
                // '1|2'.
                string refused = LegacyPageHost.Text(host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "items", "1,2" }, { "ExportButton", "Export" } })));
                Assert.Contains("The license is not valid.", refused);
                // Although refused, the transaction was stored: an item transaction on the library
                // URL with IncludeFolders True, no filter and '<id>.zip' as its target file.
                Assert.Equal(new[] { "CopyMoveItemTransaction", LegacyPageHost.Url + "Shared Documents", "1|2", "True", null, id + ".zip" }, ((StoreAppHost)host.Application).StoredExport(id));

                // This reuses the same TID, so the options dialog overwrites the stored
                // transaction, now holding only item 2 from its query.
                string options = Layouts + "ExportOptionsDialog.aspx?TID=" + id + "&List=" + listId + "&Items=2";
                html = LegacyPageHost.Text(host.Get(options));
                refused = LegacyPageHost.Text(host.Post(options, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "ExportButton", "Export" } })));
                Assert.Contains("The license is not valid.", refused);
                Assert.Equal(new[] { "CopyMoveItemTransaction", LegacyPageHost.Url + "Shared Documents", "2", "True", null, id + ".zip" }, ((StoreAppHost)host.Application).StoredExport(id));
            }
        }

        [Fact]
        public void ExportOfAFolderInAViewStoresTheFolderWithoutSubfoldersAndTheViewsFilterAndIsRefusedWithoutALicence()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(StoreAppHost)))
            {
                Guid listId = Fill(host);
                Guid viewId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList documents = site.RootWeb.Lists[listId];
                    // Adds a view named Reports whose query filters on Title and orders by file
                    // name. The remaining arguments are a row limit of 30, paged, and not the
                    // default view.
                    viewId = documents.Views.Add("Reports", new System.Collections.Specialized.StringCollection(),
                        "<Where><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">Report</Value></Eq></Where><OrderBy><FieldRef Name=\"FileLeafRef\"/></OrderBy>", 30, true, false).ID;
                }

                string id = Guid.NewGuid().ToString("N");
                // This is the list page URL SharePoint shows inside the Projects folder, with
                // RootFolder carrying the server-relative folder path.
                string page = LegacyPageHost.Url + "Shared Documents/Forms/AllItems.aspx?RootFolder=" + Uri.EscapeDataString("/Shared Documents/Projects");
                // The whole page URL is encoded once more so it travels as a single RootFolder
                // value in the dialog's query.
                string url = Layouts + "ExportAllOptionsDialog.aspx?TID=" + id + "&List=" + listId + "&View=" + viewId + "&RootFolder=" + HttpUtility.UrlEncode(page);
                string html = LegacyPageHost.Text(host.Get(url));
                // The dialog names both the folder and the view, each in single quotes.
                Assert.Contains("'Projects'", html);
                Assert.Contains("'Reports'", html);

                string refused = LegacyPageHost.Text(host.Post(url, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "FolderScopeCheckBox", "on" }, { "ViewScopeCheckBox", "on" }, { "ExportButton", "Export" }
                })));
                Assert.Contains("The license is not valid.", refused);
                string[] stored = ((StoreAppHost)host.Application).StoredExport(id);
                // With folder scope, the item list is replaced by the folder's own URL, so
                // SourceUrl and the items string are both the Projects folder. IncludeFolders
                // becomes False, and the view's full query, OrderBy included, becomes the export
                // filter.
                Assert.Equal(new[]
                {
                    "CopyMoveItemTransaction", LegacyPageHost.Url + "Shared Documents/Projects", LegacyPageHost.Url + "Shared Documents/Projects", "False",
                    "<Where><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">Report</Value></Eq></Where><OrderBy><FieldRef Name=\"FileLeafRef\"/></OrderBy>", id + ".zip"
                }, stored);
            }
        }

        [Fact]
        public void ExportOfAViewWhoseOrderByTagHasAttributesStoresItsWhereAndIsRefusedWithoutALicence()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(StoreAppHost)))
            {
                Guid listId = Fill(host);
                const string Where = "<Where><Eq><FieldRef Name=\"Title\"/><Value Type=\"Text\">Report</Value></Eq></Where>";
                Guid viewId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // This OrderBy tag carries an Override attribute, unlike the plain tag in the
                    // test above.
                    viewId = site.RootWeb.Lists[listId].Views.Add("Sorted", new System.Collections.Specialized.StringCollection(),
                        Where + "<OrderBy Override=\"TRUE\"><FieldRef Name=\"FileLeafRef\"/></OrderBy>", 30, true, false).ID;
                }

                string id = Guid.NewGuid().ToString("N");
                string url = Layouts + "ExportAllOptionsDialog.aspx?TID=" + id + "&List=" + listId + "&View=" + viewId;
                string html = LegacyPageHost.Text(host.Get(url));
                string refused = LegacyPageHost.Text(host.Post(url, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "ViewScopeCheckBox", "on" }, { "ExportButton", "Export" } })));
                Assert.Contains("The license is not valid.", refused);
                // Index 4 is ExportFilter. With an attributed OrderBy only the Where part is
                // stored, whereas the plain OrderBy above kept the whole query.
                Assert.Equal(Where, ((StoreAppHost)host.Application).StoredExport(id)[4]);
            }
        }

        [Fact]
        public void AMoveOutOfASubfolderKeepsThatFolderAsItsSourceThroughTheTargetDialog()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(StoreAppHost)))
            {
                Guid listId = Fill(host);
                string page = LegacyPageHost.Url + "Shared Documents/Forms/AllItems.aspx?RootFolder=" + Uri.EscapeDataString("/Shared Documents/Projects");
                // RootFolder is again the encoded list page URL opened inside Projects.
                string items = Layouts + "MoveItemsDialog.aspx?List=" + listId + "&Items=1&RootFolder=" + HttpUtility.UrlEncode(page);
                string html = LegacyPageHost.Text(host.Get(items));
                // No 'items' field is set, so the selection comes from Items=1 in the query.
                ResponseData next = host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NextButton", "Next" } }));
                string target = new Uri(LegacyPageHost.Header(next, "Location")).PathAndQuery;

                html = LegacyPageHost.Text(host.Get(target));
                host.Post(target, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "TargetTextBox", LegacyPageHost.Url + "Archive" }, { "MoveButton", "Move" }
                }));
                // The TID is read from the redirect's query. Substring keeps the leading '?',
                // which ParseQueryString drops.
                string id = HttpUtility.ParseQueryString(target.Substring(target.IndexOf('?')))["TID"];
                // Index 1 is SourceUrl, which must still be the subfolder after the target
                // dialog's post.
                Assert.Equal(LegacyPageHost.Url + "Shared Documents/Projects", ((StoreAppHost)host.Application).StoredExport(id)[1]);
            }
        }

        [Fact]
        public void AnUploadedPackageIsUnpackedForTheImportItemsDialogWhoseImportIsRefusedWithoutALicence()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId = Fill(host);
                // The temporary location goes under the host's own folder so the unpacked package
                // can be inspected directly.
                string temporary = Path.Combine(host.Folder, "temp");
                CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
                settings.TemporaryFilesLocation = temporary;
                settings.Update();

                string upload = Layouts + "ImportUploadDialog.aspx?List=" + listId;
                string html = LegacyPageHost.Text(host.Get(upload));
                Dictionary<string, string> form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NextButton", "Next" } });
                // The upload control's full unique name is read from the page, because the file
                // part must carry exactly that name.
                string fileField = System.Text.RegularExpressions.Regex.Match(html, "name=\"([^\"]*\\$ZipFileUpload)\"").Groups[1].Value;
                // Multipart builds a raw RequestData, so it is handed straight to
                // Application.Process. Plain text fails as a ZIP, and the page answers with its
                // error.
                string invalid = LegacyPageHost.Text(host.Application.Process(Multipart(upload, form, fileField, Encoding.UTF8.GetBytes("no zip"))));
                Assert.Contains("The uploaded file is not a valid ZIP package.", invalid);
                // A valid package is accepted and the response redirects to the import items
                // dialog.
                ResponseData next = host.Application.Process(Multipart(upload, form, fileField, Package()));
                string items = new Uri(LegacyPageHost.Header(next, "Location")).PathAndQuery;
                Assert.StartsWith(Layouts + "ImportItemsDialog.aspx?TID=", items);
                // The path is made absolute again to read its query; TrimStart avoids a double
                // slash after the host URL.
                string id = HttpUtility.ParseQueryString(new Uri(LegacyPageHost.Url + items.TrimStart('/')).Query)["TID"];
                // The package is unpacked into a folder named by the TID under the temporary
                // location, with each file and the manifest.
                Assert.Equal("letter", File.ReadAllText(Path.Combine(temporary, id, "Letter.txt")));
                Assert.True(File.Exists(Path.Combine(temporary, id, "Manifest.xml")));

                html = LegacyPageHost.Text(host.Get(items));
                // The import dialog defaults its target to the library the upload was started
                // from.
                Assert.Contains("value=\"" + LegacyPageHost.Url + "Shared Documents\"", html);
                string refused = LegacyPageHost.Text(host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "ImportButton", "Import" } })));
                Assert.Contains("The license is not valid.", refused);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // Letter.txt from the package never reached the library after the refused
                    // import.
                    Assert.False(site.RootWeb.GetFile("Shared Documents/Letter.txt").Exists);
                }
            }
        }

        [Fact]
        public void TheTargetDialogsNewFolderButtonLeadsToNewFolderDialogWhichCreatesTheFolderAndReturnsWithIt()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId = Fill(host);
                string items = Layouts + "MoveItemsDialog.aspx?List=" + listId + "&Items=1";
                string html = LegacyPageHost.Text(host.Get(items));
                // Moves from the items dialog to the target dialog and keeps that dialog's path
                // and query.
                string target = new Uri(LegacyPageHost.Header(host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NextButton", "Next" } })), "Location")).PathAndQuery;
                html = LegacyPageHost.Text(host.Get(target));
                Dictionary<string, string> form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "TargetTextBox", LegacyPageHost.Url + "Archive" } });
                // Setting __EVENTTARGET to the text box's unique name raises its postback event,
                // so the page renders again for the Archive target.
                form["__EVENTTARGET"] = System.Text.RegularExpressions.Regex.Match(html, "name=\"([^\"]*\\$TargetTextBox)\"").Groups[1].Value;
                html = LegacyPageHost.Text(host.Post(target, form));
                // The form is taken again from the re-rendered page before the button is clicked.
                form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "TargetTextBox", LegacyPageHost.Url + "Archive" } });
                string button = System.Text.RegularExpressions.Regex.Match(html, "name=\"([^\"]*\\$NewFolderButton)\"").Groups[1].Value;
                // NewFolderButton is posted as an image button, whose click arrives as the name
                // plus '.x' and '.y' coordinates.
                form[button + ".x"] = form[button + ".y"] = "8";
                // The click carries a Referer of the target dialog's absolute URL, built from the
                // host URL without its trailing slash followed by the path.
                string newFolder = new Uri(LegacyPageHost.Header(host.Post(target, form, referer: LegacyPageHost.Url.TrimEnd('/') + target), "Location")).PathAndQuery;
                Assert.StartsWith(Layouts + "NewFolderDialog.aspx?", newFolder);

                html = LegacyPageHost.Text(host.Get(newFolder));
                // The new folder dialog shows its Archive target and an input for the folder's
                // Title field.
                Assert.Contains(LegacyPageHost.Url + "Archive", html);
                Assert.Contains("FieldValue_Title", html);
                // NameTextBox names the folder and TextField supplies its Title.
                ResponseData created = host.Post(newFolder, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "NameTextBox", "Contracts" }, { "TextField", "Signed contracts" }, { "CreateButton", "Create" }
                }));
                string back = LegacyPageHost.Header(created, "Location");
                Assert.StartsWith(LegacyPageHost.Url + "_layouts/15/brirerel/MoveTargetDialog.aspx?", back);
                // The return URL carries the new folder's escaped URL as Target, so the target
                // dialog reopens on it.
                Assert.Contains("Target=" + Uri.EscapeDataString(LegacyPageHost.Url + "Archive/Contracts"), back);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPFolder folder = site.RootWeb.GetFolder("Archive/Contracts");
                    Assert.True(folder.Exists);
                    // A real folder item must exist, and it must hold the Title entered in the
                    // form.
                    Assert.Equal(SPFileSystemObjectType.Folder, folder.Item.FileSystemObjectType);
                    Assert.Equal("Signed contracts", folder.Item["Title"]);
                }
            }
        }

        [Fact]
        public void NewFolderDialogAddsAnHourOfThe24HourClockToTheFoldersDateField()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Fill(host);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList archive = site.RootWeb.Lists["Archive"];
                    // Fields.Add returns the new field's internal name, which is then resolved
                    // back to the field.
                    SPField due = archive.Fields.GetFieldByInternalName(archive.Fields.Add("Due", SPFieldType.DateTime, false));
                    // BestMatch picks the list's folder content type, and linking Due to it gives
                    // folders the date field.
                    SPContentType folder = archive.ContentTypes[archive.ContentTypes.BestMatch(SPBuiltInContentTypeId.Folder)];
                    folder.FieldLinks.Add(new SPFieldLink(due));
                    folder.Update();
                }

                string url = Layouts + "NewFolderDialog.aspx?Target=" + HttpUtility.UrlEncode(LegacyPageHost.Url + "Archive") + "&Return=" + HttpUtility.UrlEncode(LegacyPageHost.Url + "_layouts/15/brirerel/CopyTargetDialog.aspx");
                string html = LegacyPageHost.Text(host.Get(url));
                // The hour is posted as 13, and the stored value must read 13:30, so the dialog
                // takes the hour field on the 24-hour clock.
                host.Post(url, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "NameTextBox", "Hearing" }, { "DateTimeFieldDate", "2024-05-06" }, { "DateTimeFieldDateHours", "13" }, { "DateTimeFieldDateMinutes", "30" }, { "CreateButton", "Create" }
                }));
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.Equal(new DateTime(2024, 5, 6, 13, 30, 0), site.RootWeb.GetFolder("Archive/Hearing").Item["Due"]);
                }
            }
        }

        [Fact]
        public void NewDocumentSetDialogCreatesADocumentSetOfTheListsDocumentSetTypeAndReturnsWithIt()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Fill(host);
                string caseFile;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList archive = site.RootWeb.Lists["Archive"];
                    // The new type derives from the built-in Document Set type: its id is the
                    // parent id, then '00', then a GUID in upper-case hex.
                    SPContentType type = site.RootWeb.ContentTypes.Add(new SPContentType(
                        new SPContentTypeId(SPBuiltInContentTypeId.DocumentSet + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()), site.RootWeb.ContentTypes, "Case file"));
                    // Adding the type to Archive gives the list its own copy with its own id, and
                    // that id is what the created folder must carry.
                    caseFile = archive.ContentTypes.Add(type).Id.ToString();
                }

                string returnUrl = LegacyPageHost.Url + "_layouts/15/brirerel/CopyTargetDialog.aspx";
                string url = Layouts + "NewDocumentSetDialog.aspx?Target=" + HttpUtility.UrlEncode(LegacyPageHost.Url + "Archive") + "&Return=" + HttpUtility.UrlEncode(returnUrl);
                string html = LegacyPageHost.Text(host.Get(url));
                ResponseData created = host.Post(url, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "NameTextBox", "Case 42" }, { "CreateButton", "Create" }
                }));
                string back = LegacyPageHost.Header(created, "Location");
                // The return URL is the Return parameter itself, with the Target added as its
                // query.
                Assert.StartsWith(returnUrl + "?", back);
                Assert.Contains("Target=" + Uri.EscapeDataString(LegacyPageHost.Url + "Archive/Case 42"), back);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPFolder folder = site.RootWeb.GetFolder("Archive/Case 42");
                    Assert.True(folder.Exists);
                    // The new folder's content type must be the list's document set type, not the
                    // plain folder type.
                    Assert.Equal(caseFile, folder.Item.ContentTypeId.ToString());
                }
            }
        }

        /// <summary>
        /// Documents with three files and a folder, an empty library Archive; no links list.
        /// </summary>
        private static Guid Fill(LegacyPageHost host)
        {
            Guid listId;
            using (SPSite site = new SPSite(LegacyPageHost.Url))
            {
                // The library is titled Documents but lives at the Shared Documents URL, which is
                // why the tests address files there.
                SPList documents = site.RootWeb.Lists["Documents"];
                // Passing true overwrites any file of the same name already in the library.
                documents.RootFolder.Files.Add("Report.txt", Encoding.UTF8.GetBytes("report"), true);
                documents.RootFolder.Files.Add("Budget.txt", Encoding.UTF8.GetBytes("budget"), true);
                documents.RootFolder.SubFolders.Add("Projects");
                site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                listId = documents.ID;
            }

            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            // The empty value is saved to the farm, so every dialog that loads the settings sees
            // no links list.
            settings.LinksListUrl = string.Empty;
            settings.Update();
            return listId;
        }

        /// <summary>A package as an export writes it: the manifest and the files.</summary>
        private static byte[] Package()
        {
            using (MemoryStream zip = new MemoryStream())
            {
                // leaveOpen true keeps the MemoryStream usable after the archive is disposed.
                // Disposing the archive writes the ZIP's central directory, so ToArray must come
                // after this block.
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, string> entry in new Dictionary<string, string> { { "Manifest.xml", "<SPObjects />" }, { "Letter.txt", "letter" } })
                    {
                        // Each entry is written as text through a StreamWriter and closed before
                        // the next entry is created.
                        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entry.Key).Open()))
                        {
                            writer.Write(entry.Value);
                        }
                    }
                }

                return zip.ToArray();
            }
        }

        /// <summary>The form posted as a browser posts a page with a file input.</summary>
        private static RequestData Multipart(string pathAndQuery, IDictionary<string, string> form, string fileField, byte[] file)
        {
            string boundary = "----dialogs" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            // Appends the UTF-8 bytes of a text piece, using the byte count rather than the
            // character count so that non-ASCII text is not cut short.
            Action<string> write = text => body.Write(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
            // Each form field becomes its own part, carrying only a name.
            foreach (KeyValuePair<string, string> field in form)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }

            // The file part comes last, named after the upload control and typed as a ZIP.
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"CopyMoveExport.zip\"\r\nContent-Type: application/zip\r\n\r\n");
            body.Write(file, 0, file.Length);
            // The closing boundary ends with two dashes.
            write("\r\n--" + boundary + "--\r\n");
            // The request URI is made absolute from the host URL, and the boundary is named in the
            // Content-Type.
            return LegacyPageHost.CreateRequest("POST", new Uri(new Uri(LegacyPageHost.Url), pathAndQuery), "multipart/form-data; boundary=" + boundary, body.ToArray());
        }
    }
}
