using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Web;

namespace AldaTec.Platform
{
    /// <summary>
    /// Define common resources used for rendering.
    /// </summary>
    public static class BRIRERELGlobalResources
    {
        /// <summary>
        /// Root for images registered with RegisterImage.
        /// </summary>
        const string IMAGES_BRIREREL_FOLDER = "/_layouts/15/images/brirerel/";
        /// <summary>
        /// Root for images registered with RegisterSharePointImage and those read from DOCICON.XML.
        /// </summary>
        const string IMAGES_FOLDER = "/_layouts/15/images/";

        private static bool _imageRegistryInit = false;
        /// <summary>
        /// Keys are stored upper-cased so lookups are case-insensitive. A Dictionary is not safe
        /// for concurrent writes, so the public Register methods must not race with loading.
        /// </summary>
        private static readonly Dictionary<string, string> _imageRegistry;

        /// <summary>
        /// Runs before any GetImage call. Entries of the same name loaded later from DOCICON.XML
        /// overwrite these.
        /// </summary>
        static BRIRERELGlobalResources()
        {

            _imageRegistry = new Dictionary<string, string>();

            // register images
            RegisterImage("keyoverlay", "keyoverlay.gif");

            RegisterSharePointImage("SPFolder", "folder.gif");
            RegisterSharePointImage("checkoutoverlay", "checkoutoverlay.gif");

            RegisterSharePointImage("STS_List_333", "itapprequests.png");
            RegisterSharePointImage("STS_List_850", "itwp.png");
            RegisterSharePointImage("STS_List_851", "itdl.png");
            RegisterSharePointImage("STS_List_Announcements", "itann.png");
            RegisterSharePointImage("STS_List_Contacts", "itcontct.png");
            RegisterSharePointImage("STS_List_DiscussionBoard", "itdisc.png");
            RegisterSharePointImage("STS_List_DocumentLibrary", "itdl.png");
            RegisterSharePointImage("STS_List_Events", "itevent.png");
            RegisterSharePointImage("STS_List_GenericList", "itgen.png");
            RegisterSharePointImage("STS_List_IssueTracking", "itissue.png");
            RegisterSharePointImage("STS_List_PictureLibrary", "itil.png");
            RegisterSharePointImage("STS_List_Posts", "itposts.gif");
            RegisterSharePointImage("STS_List_Survey", "itsurvey.png");
            RegisterSharePointImage("STS_List_WebPageLibrary", "itwp.png");
            RegisterSharePointImage("STS_List_Links", "itlink.png");
            RegisterSharePointImage("STS_List_Tasks", "ittask.png");
            RegisterSharePointImage("STS_List_GanttTasks", "ittask.png");
            RegisterSharePointImage("STS_List_TasksWithTimelineAndHierarchy", "ittask.png");
        }

        /// <summary>
        /// Returns the resource of the provided string name for the current UI thread culture.
        /// </summary>
        /// <param name="resourceName">Resource key name. If prefixed with $Resources, resource will be resolved.</param>
        /// <returns>Value of the resource key for the current culture, or the provided resource key if value is not found.</returns>
        public static string GetString(string resourceName)
        {
            return GetString(resourceName, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Returns the resource of the provided string name for the provided culture.
        /// </summary>
        /// <param name="resourceName">Resource key name. Must be prefixed with $Resources or the provided string will be returned as-is.</param>
        /// <param name="culture">Culture to resolve the string for.</param>
        /// <returns>Value of the resource key for the provided culture, or the provided resource key if value is not found.</returns>
        public static string GetString(string resourceName, CultureInfo culture)
        {
            // Input that is null or lacks the "$Resources:" prefix is returned unchanged.
            string str = resourceName;

            if ((resourceName != null) && (resourceName.StartsWith("$Resources:", StringComparison.OrdinalIgnoreCase)))
            {
                // 11 is the length of "$Resources:". For "$Resources:core,Title;" the class is
                // "core" and the key is "Title"; without a comma the input is returned as-is.
                int index = resourceName.IndexOf(',', 11);
                if (index > 0)
                {
                    int num2 = resourceName.IndexOf(';', index);

                    // The trailing ';' is optional; without it the key runs to the end of the
                    // string.
                    if (num2 == -1) num2 = resourceName.Length;

                    string key = resourceName.Substring(11, index - 11);
                    string keyName = resourceName.Substring(index + 1, num2 - index - 1);
                    // When the resource is missing or is not a string, the input is returned as-is.
                    str = (GetResourceObject(key, keyName, culture) as string) ?? resourceName;
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the formatted resource string for the provided string name for the current UI thread culture.
        /// </summary>
        /// <param name="resourceName">Resource key name.</param>
        /// <param name="args">Additional arguments to be passed by String.Format() to the resource string.</param>
        /// <returns>Formatted value of the resource key for the current culture, or the formatted provided resource key if value is not found.</returns>
        public static string FormatString(string resourceName, params object[] args)
        {
            return FormatString(resourceName, CultureInfo.CurrentUICulture, args);
        }

        /// <summary>
        /// Returns the formatted resource string for the provided string name for the provided UI thread culture.
        /// </summary>
        /// <param name="resourceName">Resource key name.</param>
        /// <param name="culture">Culture to resolve the string for.</param>
        /// <param name="args">Additional arguments to be passed by String.Format() to the resource string.</param>
        /// <returns>Formatted value of the resource key for the provided culture, or the formatted provided resource key if value is not found.</returns>
        public static string FormatString(string resourceName, CultureInfo culture, params object[] args)
        {
            string str = GetString(resourceName, culture);

            // string.Format throws FormatException when the text has placeholders that args do not
            // cover.
            if (str != null) str = string.Format(str, args);

            return str;
        }

        /// <summary>
        /// Returns the specified resource object for the specified culture ID.
        /// </summary>
        /// <param name="classKey"></param>
        /// <param name="resourceKey"></param>
        /// <param name="culture">Culture to resolve the resource object with</param>
        /// <returns>Resource object</returns>
        public static object GetResourceObject(string classKey, string resourceKey, System.Globalization.CultureInfo culture)
        {
            object result = null;

            try
            {
                // A missing resource file is reported as null, the same as a missing key.
                result = HttpContext.GetGlobalResourceObject(classKey, resourceKey, culture);
            }
            catch (MissingManifestResourceException)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns an image file path for the image with the given name. File does not need
        /// to exist at return of the function, but should exist at render time.
        /// </summary>
        /// <param name="name">Name of image to retrieve.</param>
        /// <returns>String of file path for the provided image.</returns>
        public static string GetImage(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            // An empty name is rejected without a message.
            if (name == "") throw new ArgumentException();

            EnsureRegistryImagesLoaded();

            string ret;

            // Returns null for unregistered names; "default" is registered only if DOCICON.XML has
            // a default mapping.
            if (_imageRegistry.TryGetValue(name.ToUpper(), out ret))
            {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Registers a custom BRIREREL image within the registry.
        /// </summary>
        /// <param name="name">Name to register image with.</param>
        /// <param name="filename">Filename of image.</param>
        public static void RegisterImage(string name, string filename)
        {
            // Name must not be null, or ToUpper throws. Re-registering a name replaces its path.
            _imageRegistry[name.ToUpper()] = IMAGES_BRIREREL_FOLDER + filename;
        }

        /// <summary>
        /// Registers a SharePoint image within the registry.
        /// </summary>
        /// <param name="name">Name to register image with.</param>
        /// <param name="filename">Filename of image.</param>
        public static void RegisterSharePointImage(string name, string filename)
        {
            _imageRegistry[name.ToUpper()] = IMAGES_FOLDER + filename;
        }

        private static void EnsureRegistryImagesLoaded()
        {
            // Double-checked so the XML is loaded once per process. The flag is set only after a
            // successful load, so a failed load is retried on the next call.
            if (!_imageRegistryInit)
            {
                lock (_imageRegistry)
                {
                    if (!_imageRegistryInit)
                    {
                        LoadSharePointRegistryImages();
                        _imageRegistryInit = true;
                    }
                }
            }
        }

        private static void LoadSharePointRegistryImages()
        {
            // Runs as the process account so the account can read the SharePoint install folder.
            BRIRERELHelper.RunAsProcessAccount(() => LoadSharePointRegistryImagesElevated());
        }

        private static void LoadSharePointRegistryImagesElevated()
        {
            // 15 selects the SharePoint 2013 hive, matching the /_layouts/15 image paths.
            string filename = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\XML\DOCICON.XML", 15);
            try
            {
                XmlDocument myDocument = new XmlDocument();
                // A null resolver stops the file from pulling in external DTDs or entities.
                myDocument.XmlResolver = null;
                myDocument.Load(filename);
                foreach (XmlNode node in myDocument.SelectNodes("/DocIcons/ByExtension/Mapping"))
                {
                    // DOCICON.XML attributes may be either Key/Value or key/value, so both casings
                    // are tried.
                    XmlNode namedItem = node.Attributes.GetNamedItem("Key");
                    if (namedItem == null)
                    {
                        namedItem = node.Attributes.GetNamedItem("key");
                    }
                    XmlNode xmlNode2 = node.Attributes.GetNamedItem("Value");
                    if (xmlNode2 == null)
                    {
                        xmlNode2 = node.Attributes.GetNamedItem("value");
                    }
                    // Mappings missing either attribute are skipped silently.
                    if ((namedItem != null) && (xmlNode2 != null))
                    {
                        string str = namedItem.Value;
                        string str2 = xmlNode2.Value;
                        RegisterSharePointImage(str, str2);
                    }
                }
                XmlNode defaultMapping = myDocument.SelectSingleNode("/DocIcons/Default/Mapping");
                if (defaultMapping != null)
                {
                    XmlNode nodeValue = defaultMapping.Attributes.GetNamedItem("Value");

                    if (nodeValue == null)
                    {
                        nodeValue = defaultMapping.Attributes.GetNamedItem("value");
                    }
                    if (nodeValue != null)
                    {
                        string str = nodeValue.Value;
                        RegisterSharePointImage("default", str);
                    }
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                // Exceptions are wrapped so callers see BRIRERELPlatformException.
                throw (new BRIRERELPlatformException(ue.Message, ue));
            }
            catch (XmlException xe)
            {
                throw (new BRIRERELPlatformException(xe.Message, xe));
            }
            catch (IOException ioe)
            {
                
                throw (new BRIRERELPlatformException(ioe.Message, ioe));
            }
        }
    }
}
