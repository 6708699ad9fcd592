// Stand-in for SharePoint Server 2013: SPWeb.ProcessBatchData (CAML batches of list commands).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>
    /// Runs the Methods of a &lt;Batch&gt;: Cmd "NewWebPage" (Type WebPartPage: a page "Title.aspx" in the
    /// list's root folder, replaced when Overwrite is true), Cmd "Save" (field values
    /// "urn:schemas-microsoft-com:office:office#Field" on the item ID, or a new item for ID "New") and
    /// Cmd "Delete" (the item ID).
    /// The result has one &lt;Result ID Code&gt; per method; Code 0 is success, otherwise ErrorText says why.
    /// </summary>
    internal static class Batch
    {
        private const string FieldPrefix = "urn:schemas-microsoft-com:office:office#";

        public static string Process(SPWeb web, string batchXml)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(batchXml);
            var result = new StringBuilder("<Results>");
            foreach (XmlElement method in document.SelectNodes("//Method"))
            {
                string id = method.GetAttribute("ID");
                try
                {
                    XmlElement setList = method.SelectSingleNode("SetList") as XmlElement;
                    SPList list = setList == null ? null : web.Lists[new Guid(setList.InnerText.Trim())];
                    // Only a SetVar named Cmd is read here, so a Method using SharePoint's Cmd
                    // attribute with Field children ends as an error result.
                    string cmd = Var(method, "Cmd");
                    if (list == null)
                    {
                        throw new SPException("The method names no list.");
                    }

                    switch (cmd)
                    {
                        case "NewWebPage":
                            NewWebPage(list, method);
                            break;
                        case "Save":
                            Save(list, method);
                            break;
                        case "Delete":
                            list.GetItemById(int.Parse(Var(method, "ID"), CultureInfo.InvariantCulture)).Delete();
                            break;
                        default:
                            throw new SPException("Unknown batch command '" + cmd + "'.");
                    }

                    result.AppendFormat(CultureInfo.InvariantCulture, "<Result ID=\"{0}\" Code=\"0\"></Result>", SecurityElementEscape(id));
                }
                catch (Exception ex)
                {
                    result.AppendFormat(CultureInfo.InvariantCulture, "<Result ID=\"{0}\" Code=\"-2130575350\"><ErrorText>{1}</ErrorText></Result>", SecurityElementEscape(id), SecurityElementEscape(ex.Message));
                    // OnError "Return" keeps going here like "Continue", and only other values
                    // stop; in SharePoint, "Return" stops at the first error.
                    if (document.DocumentElement.GetAttribute("OnError") != "Continue" && document.DocumentElement.GetAttribute("OnError") != "Return")
                    {
                        break;
                    }
                }
            }

            return result.Append("</Results>").ToString();
        }

        private static void NewWebPage(SPList list, XmlElement method)
        {
            string title = Var(method, "Title");
            if (string.IsNullOrEmpty(title))
            {
                throw new SPException("The page needs a title.");
            }

            bool overwrite = "true".Equals(Var(method, "Overwrite"), StringComparison.OrdinalIgnoreCase);
            string template = Var(method, "WebPartPageTemplate") ?? "1";
            // The page is fixed minimal markup that only names the template number; SharePoint
            // copies one of its Web Part page layouts instead.
            string page = "<%@ Page Language=\"C#\" %><html><body><!-- Web Part page template " + template + " --></body></html>";
            list.RootFolder.Files.Add(title + ".aspx", Encoding.UTF8.GetBytes(page), overwrite);
        }

        private static void Save(SPList list, XmlElement method)
        {
            string idText = Var(method, "ID");
            SPListItem item = "New".Equals(idText, StringComparison.OrdinalIgnoreCase) ? list.AddItem() : list.GetItemById(int.Parse(idText, CultureInfo.InvariantCulture));
            foreach (XmlElement setVar in method.SelectNodes("SetVar"))
            {
                string name = setVar.GetAttribute("Name");
                if (name.StartsWith(FieldPrefix, StringComparison.Ordinal))
                {
                    item[name.Substring(FieldPrefix.Length)] = setVar.InnerText;
                }
            }

            item.Update();
        }

        private static string Var(XmlElement method, string name)
        {
            XmlElement setVar = method.SelectNodes("SetVar").Cast<XmlElement>().FirstOrDefault(v => v.GetAttribute("Name") == name);
            return setVar == null ? null : setVar.InnerText;
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }
    }
}
