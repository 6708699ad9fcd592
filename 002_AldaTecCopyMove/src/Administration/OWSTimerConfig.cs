/*
 * Adds an authorizedType entry for a workflow type to the timer service's configuration file,
 * creating the file, its root and the elements of the path below it when they are absent. The file
 * is saved only when an entry was added, so repeated calls for the same type leave it untouched.
 */
namespace AldaTec.CopyMove.Administration
{
    using System;
    using System.IO;
    using System.Xml;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// Authorises workflow types for the timer service in its configuration file
    /// (BIN\OWSTIMER.EXE.CONFIG), as the web.config modification does for the web applications.
    /// </summary>
    internal static class OWSTimerConfig
    {
        /// <summary>
        /// Element names from below the root down to the element that holds the authorizedType
        /// entries, separated by '/'.
        /// </summary>
        private const string TargetFxPath = "System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes/targetFx";

        /// <summary>
        /// Adds an authorizedType entry for the assembly, namespace and type name unless one is
        /// there already; true when the file was changed.
        /// </summary>
        internal static bool UpdateConfigFile(string assembly, string typeNamespace, string typeName)
        {
            // The second argument selects the versioned setup folder, here 15.
            string path = SPUtility.GetVersionedGenericSetupPath(@"BIN\OWSTIMER.EXE.CONFIG", 15);
            var document = new XmlDocument();
            // A missing file leaves the document empty, and the steps below build it from scratch.
            if (File.Exists(path))
            {
                document.Load(path);
            }

            XmlElement configuration = document.DocumentElement;
            if (configuration == null)
            {
                configuration = document.CreateElement("configuration");
                document.AppendChild(configuration);
            }

            XmlElement targetFx = configuration;
            // Each missing step is created. A new targetFx gets version v4.0, but an existing one
            // keeps its own attributes.
            foreach (string name in TargetFxPath.Split('/'))
            {
                XmlElement child = targetFx[name];
                if (child == null)
                {
                    child = document.CreateElement(name);
                    if (name == "targetFx")
                    {
                        child.SetAttribute("version", "v4.0");
                    }

                    targetFx.AppendChild(child);
                }

                targetFx = child;
            }

            // GetElementsByTagName searches all descendants of targetFx, not only its direct
            // children.
            foreach (XmlElement existing in targetFx.GetElementsByTagName("authorizedType"))
            {
                // The assembly name matches regardless of case, while the namespace and type name
                // must match exactly.
                if (string.Equals(existing.GetAttribute("Assembly"), assembly, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(existing.GetAttribute("Namespace"), typeNamespace, StringComparison.Ordinal)
                    && string.Equals(existing.GetAttribute("TypeName"), typeName, StringComparison.Ordinal))
                {
                    return false;
                }
            }

            XmlElement authorizedType = document.CreateElement("authorizedType");
            authorizedType.SetAttribute("Assembly", assembly);
            authorizedType.SetAttribute("Namespace", typeNamespace);
            authorizedType.SetAttribute("TypeName", typeName);
            authorizedType.SetAttribute("Authorized", "True");
            targetFx.AppendChild(authorizedType);

            // Ensures the BIN folder exists before saving.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
            return true;
        }
    }
}
