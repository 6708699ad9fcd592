using System;
using System.IO;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Tests.Deployment
{
    /// <summary>
    /// A stand-in farm in a temporary folder with a team site at "/" and a second site collection at
    /// "/sites/target"; the source library "Docs" (versioning on) holds the folder "Reports" with two
    /// files that have two versions each, a text field "Category" and a user field "Reviewer".
    /// </summary>
    internal sealed class DeploymentFarm : IDisposable
    {
        internal const string Url = "http://localhost:8080";

        internal DeploymentFarm()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            SPFarm.Create(Path.Combine(this.Folder, "farm.bin"));
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri(Url + "/"), Path.Combine(this.Folder, "web"));
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
            app.Sites.Add("/sites/target", "Target", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
        }

        internal string Folder { get; private set; }

        internal string Package
        {
            get { return Path.Combine(this.Folder, "package"); }
        }

        /// <summary>Makes the source library and returns the id of the reviewer.</summary>
        internal int CreateSourceLibrary()
        {
            using (var site = new SPSite(Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPUser reviewer = web.EnsureUser("CONTOSO\\reviewer");
                Guid id = web.Lists.Add("Docs", "Source documents", SPListTemplateType.DocumentLibrary);
                SPList list = web.Lists[id];
                list.EnableVersioning = true;
                list.Update();
                list.Fields.Add("Category", SPFieldType.Text, false);
                list.Fields.Add("Reviewer", SPFieldType.User, false);

                SPFolder folder = list.RootFolder.SubFolders.Add("Reports");
                AddFile(web, folder, "a.txt", "alpha", "Finance", reviewer);
                AddFile(web, folder, "b.txt", "beta", "Sales", reviewer);
                return reviewer.ID;
            }
        }

        /// <summary>Makes the custom list "Notes" (versioning on, field "Category") in the site collection and returns it.</summary>
        internal static SPList CreateNotesList(SPWeb web)
        {
            Guid id = web.Lists.Add("Notes", "Notes", SPListTemplateType.GenericList);
            SPList list = web.Lists[id];
            list.EnableVersioning = true;
            list.Update();
            list.Fields.Add("Category", SPFieldType.Text, false);
            return list;
        }

        private static void AddFile(SPWeb web, SPFolder folder, string name, string text, string category, SPUser reviewer)
        {
            SPFile file = folder.Files.Add(name, Encoding.UTF8.GetBytes(text + " 1"));
            SPListItem item = file.Item;
            item["Category"] = category;
            item["Reviewer"] = new SPFieldUserValue(web, reviewer.ID, reviewer.Name);
            item.Update();
            file = web.GetFile(file.ServerRelativeUrl);
            file.SaveBinary(Encoding.UTF8.GetBytes(text + " 2"));
        }

        public void Dispose()
        {
            try
            {
                if (Environment.GetEnvironmentVariable("DEPLOY_KEEP") == null) Directory.Delete(this.Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
