using System;
using System.IO;
using System.Text;
using AldaTec.CopyMove;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Tests.CopyMove
{
    /// <summary>
    /// A stand-in farm for the processor's jobs: the root site collection and a second one at
    /// /sites/target, each a team site with its "Documents" library, and CopyMove's farm settings
    /// with a temporary files folder of this test.
    /// </summary>
    internal sealed class ProcessorFarm : IDisposable
    {
        internal const string Root = "http://localhost:8080";

        internal const string User = "SHAREPOINT\\system";

        internal ProcessorFarm()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "cmcore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            SPFarm.Create(Path.Combine(this.Folder, "farm.bin"));
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content",
                new Uri(Root + "/"), Path.Combine(this.Folder, "web"));
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", User, "System Account", "");
            app.Sites.Add("/sites/target", "Target", "", 1033, "STS#0", User, "System Account", "");

            CopyMoveSettings farm = CopyMoveSettings.Load(SPFarm.Local);
            farm.TemporaryFilesLocation = Path.Combine(this.Folder, "temp");
            farm.Update();
        }

        internal string Folder { get; private set; }

        /// <summary>CopyMove's temporary files folder (packages, ZIP files).</summary>
        internal string Temporary
        {
            get { return Path.Combine(this.Folder, "temp"); }
        }

        internal CopyMoveProcessor CreateProcessor()
        {
            return new CopyMoveProcessor(CopyMoveSettings.Load(SPFarm.Local), User);
        }

        /// <summary>
        /// Adds a document with the given versions (one text each) to a library folder; the title is
        /// set on the last version.
        /// </summary>
        internal static void AddDocument(SPWeb web, string folderUrl, string name, string title, params string[] versions)
        {
            SPFolder folder = web.GetFolder(folderUrl);
            SPFile file = null;
            foreach (string text in versions)
            {
                file = folder.Files.Add(name, Encoding.UTF8.GetBytes(text), true);
            }

            SPListItem item = file.Item;
            item["Title"] = title;
            item.SystemUpdate(false);
        }

        internal static string ReadText(SPFile file)
        {
            return Encoding.UTF8.GetString(file.OpenBinary());
        }

        public void Dispose()
        {
            try { Directory.Delete(this.Folder, true); } catch (IOException) { }
        }
    }
}
