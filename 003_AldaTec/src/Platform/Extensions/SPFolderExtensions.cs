namespace AldaTec.Platform.Extensions
{
    using System;
    using System.Collections;

    using Microsoft.Office.DocumentManagement.DocumentSets;
    using Microsoft.SharePoint;

    /// <summary>
    /// Defines the extension methods to the <see cref="SPFolder"/> class.
    /// </summary>
    public static class SPFolderExtensions
    {
        /// <summary>
        /// List of reserved and illegal characters, that must be removed before the creation of the folder.
        /// </summary>
        private const string ReservedAndIllegalFolderCharacters = "~#%&*{}\\:<>?/|\"";

        /// <summary>
        /// Gets a value indicating whether the folder is a document set.
        /// </summary>
        /// <param name="folder">The instance calling the extension method.</param>
        /// <returns>True or false.</returns>
        public static bool IsDocumentSet(this SPFolder folder)
        {
            // A URL with no slash is a top-level folder, such as a list root, and cannot be a
            // document set.
            if (folder.Url.IndexOf('/') == -1)
            {
                return false;
            }

            // Folders outside a list have no item and so cannot be document sets.
            if (folder.ParentListId == System.Guid.Empty)
            {
                return false;
            }

            var item = folder.Item;
            if (item != null)
            {
                // IsChildOf also matches the DocumentSet id itself, so derived document set types
                // count too.
                if (item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the folder is a document set or is under a document set.
        /// </summary>
        /// <param name="folder">The instance calling the extension method.</param>
        /// <returns>True or false.</returns>
        public static bool IsDocumentSetOrDocumentSetFolder(this SPFolder folder)
        {
            // A missing folder would fail when its item is read, so the recursion stops here.
            if (!folder.Exists)
            {
                return false;
            }

            if (folder.Url.IndexOf('/') == -1)
            {
                return false;
            }

            if (folder.ParentListId == System.Guid.Empty)
            {
                return false;
            }

            var item = folder.Item;
            if (item == null)
            {
                return false;
            }

            if (item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
            {
                return true;
            }

            // This walks up through the parents. It ends at a folder with no slash in its URL, at
            // an empty list id, or at a missing folder.
            return folder.ParentFolder.IsDocumentSetOrDocumentSetFolder();
        }

        /// <summary>
        /// Validates if the given name is a valid name for a new folder
        /// This method does validation for existing folder with the same name
        /// as well as checking for invalid characters not allowed in folders.
        /// </summary>
        /// <param name="folder">The folder to use as parent.</param>
        /// <param name="name">The new name to set.</param>
        /// <param name="errorMessage">The error message describing any error.</param>
        /// <returns>True or false.</returns>
        public static bool ValidateNewFolder(this SPFolder folder, string name, out string errorMessage)
        {
            errorMessage = null;

            if (string.IsNullOrEmpty(name))
            {
                // An empty name is reported before any character or duplicate checks run.
                errorMessage = Texts.GetText("SPFolderExtensions_ErrorMissingFolderName");
            }
            else
            {
                string invalidCharacters;
                if (!ValidateFolderName(name, out invalidCharacters))
                {
                    // the folder contains non-valid characters, return this error.
                    if (invalidCharacters.Length == 1)
                    {
                        errorMessage = Texts.GetText("SPFolderExtensions_IllegalCharcter_Template", invalidCharacters);
                    }
                    else
                    {
                        errorMessage = Texts.GetText("SPFolderExtensions_IllegalCharcters_Template", invalidCharacters);
                    }
                }
                else if (folder.ParentWeb.GetFolder(Common.Url.Combine(folder.ServerRelativeUrl, name)).Exists)
                {
                    // the folder already exists, return this error
                    errorMessage = Texts.GetText("SPFolderExtensions_ErrorDuplicateFolderName_Template", name);
                }
            }

            // Success means no error message was set.
            return errorMessage == null;
        }

        /// <summary>
        /// Validates if the given name is a valid name for a new file in the folder:
        /// no existing file or folder with the same name and no invalid characters.
        /// </summary>
        /// <param name="folder">The folder to use as parent.</param>
        /// <param name="name">The new file name, with its extension.</param>
        /// <param name="errorMessage">The error message describing any error.</param>
        /// <returns>True or false.</returns>
        public static bool ValidateNewFile(this SPFolder folder, string name, out string errorMessage)
        {
            errorMessage = null;

            if (string.IsNullOrEmpty(name))
            {
                errorMessage = Texts.GetText("SPFolderExtensions_ErrorMissingFileName");
            }
            else
            {
                string invalidCharacters;
                if (!ValidateFolderName(name, out invalidCharacters))
                {
                    errorMessage = Texts.GetText(invalidCharacters.Length == 1 ? "SPFolderExtensions_IllegalCharcter_Template" : "SPFolderExtensions_IllegalCharcters_Template", invalidCharacters);
                }
                else
                {
                    string url = Common.Url.Combine(folder.ServerRelativeUrl, name);
                    if (folder.ParentWeb.GetFile(url).Exists || folder.ParentWeb.GetFolder(url).Exists)
                    {
                        errorMessage = Texts.GetText("SPFolderExtensions_ErrorDuplicateFolderName_Template", name);
                    }
                }
            }

            return errorMessage == null;
        }

        /// <summary>
        /// Validates if this is a valid name for a new folder.
        /// </summary>
        /// <param name="name">The name to validate.</param>
        /// <param name="invalidCharacters">The characters that are invalid.</param>
        /// <returns>True or false.</returns>
        public static bool ValidateFolderName(string name, out string invalidCharacters)
        {
            // start with an empty variable
            invalidCharacters = "";

            // cannot start with an underscore
            if (name.StartsWith("_"))
            {
                // A leading and a trailing dot can both be reported, so a name like ".a." collects
                // "..".
                invalidCharacters += "_";
            }

            // cannot start with a dot
            if (name.StartsWith("."))
            {
                invalidCharacters += ".";
            }

            // check for invalid or reserved characters
            foreach (char c in name.ToCharArray())
            {
                int index = ReservedAndIllegalFolderCharacters.IndexOf(c);
                if (index >= 0)
                {
                    // A character is added once for each time it appears, so "a##b" reports "##".
                    invalidCharacters += ReservedAndIllegalFolderCharacters[index].ToString();
                }
            }

            // cannot end with a dot
            if (name.EndsWith("."))
            {
                invalidCharacters += ".";
            }

            // cannot contain two dots
            if (name.Contains(".."))
            {
                invalidCharacters += "..";
            }

            return invalidCharacters.Length == 0;
        }

        /// <summary>
        /// Adds a new folder under the <paramref name="folder"/> using the given <paramref name="name"/> as the name, using a folder Content Type of the list.
        /// </summary>
        /// <param name="folder">The folder to add the new folder to.</param>
        /// <param name="name">The name of the new folder.</param>
        /// <returns>The newly created folder or null.</returns>
        public static SPFolder AddFolder(this SPFolder folder, string name)
        {
            // Lists[...] throws if the folder is not in a list, for example when ParentListId is
            // empty.
            var list = folder.ParentWeb.Lists[folder.ParentListId];
            var contentTypeId = SPContentTypeId.Empty;
            foreach (SPContentType ct in list.ContentTypes)
            {
                // ID: 0x0120, Name: Folder
                if (ct.Id.Parent == SPBuiltInContentTypeId.Folder)
                {
                    // Folder creation must be enabled on the list.
                    if (!list.EnableFolderCreation)
                    {
                        continue;
                    }

                    contentTypeId = ct.Id;
                    break;
                }

                // Skip all document sets and use one of the other available... 
                if (ct.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                {
                    if (!ct.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                    {
                        // The first non-document-set folder descendant is kept as a fallback, and
                        // a later direct child replaces it.
                        if (contentTypeId == SPContentTypeId.Empty)
                        {
                            contentTypeId = ct.Id;
                        }
                    }
                }
            }

            if (contentTypeId != SPContentTypeId.Empty)
            {
                return folder.AddFolder(name, contentTypeId);
            }
            else
            {
                // Null means the list has no folder content type that can be used.
                return null;
            }
        }

        /// <summary>
        /// Adds a new folder under the <paramref name="folder"/> using the given <paramref name="name"/> as the name, using the Content Type given in the <paramref name="contentTypeId"/>.
        /// </summary>
        /// <param name="folder">The folder to add the new folder to.</param>
        /// <param name="name">The name of the new folder.</param>
        /// <param name="contentTypeId">The ContentType id that should be used when creating the new folder.</param>
        /// <returns>The newly created folder.</returns>
        public static SPFolder AddFolder(this SPFolder folder, string name, SPContentTypeId contentTypeId)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            string errorMessage;
            if (!folder.ValidateNewFolder(name, out errorMessage))
            {
                throw new BRIRERELPlatformException(errorMessage);
            }

            var list = folder.ParentWeb.Lists[folder.ParentListId];
            // The item is created in the parent folder's URL, so the new folder sits under it. The
            // content type is set before the single Update call.
            var result = list.AddItem(folder.ServerRelativeUrl, SPFileSystemObjectType.Folder, name);
            // Setting ContentTypeId through the indexer changes the content type of the created
            // item.
            result["ContentTypeId"] = contentTypeId;
            result.Update();
            return result.Folder;
        }

        /// <summary>
        /// Adds a new document set folder under the <paramref name="folder"/> using the given <paramref name="name"/> as the name.
        /// </summary>
        /// <remarks>
        /// The content type to be used with document sets is configured by a site collection feature.
        /// </remarks>
        /// <param name="folder">The folder to add the new folder to.</param>
        /// <param name="name">The name of the new folder.</param>
        /// <returns>The newly created folder.</returns>
        public static SPFolder AddDocumentSet(this SPFolder folder, string name)
        {
            var list = folder.ParentWeb.Lists[folder.ParentListId];
            var contentTypeId = SPContentTypeId.Empty;
            foreach (SPContentType ct in list.ContentTypes)
            {
                // The loop does not break, so the last document set content type in the list wins.
                if (ct.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                {
                    contentTypeId = ct.Id;
                }
            }

            if (contentTypeId != SPContentTypeId.Empty)
            {
                return folder.AddDocumentSet(name, contentTypeId);
            }
            else
            {
                throw new BRIRERELPlatformException("The list does not have the DocumentSet Content Type installed");
            }
        }

        /// <summary>
        /// Adds a new document set folder under the <paramref name="folder"/> using the given <paramref name="name"/> as the name, using the Content Type given in the <paramref name="contentTypeId"/>.
        /// </summary>
        /// <remarks>
        /// The content type to be used with document sets is configured by a site collection feature.
        /// </remarks>
        /// <param name="folder">The folder to add the new folder to.</param>
        /// <param name="name">The name of the new folder.</param>
        /// <param name="contentTypeId">The ContentType id that should be used when creating the new document set.</param>
        /// <returns>The newly created folder.</returns>
        public static SPFolder AddDocumentSet(this SPFolder folder, string name, SPContentTypeId contentTypeId)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            string errorMessage;
            if (!folder.ValidateNewFolder(name, out errorMessage))
            {
                throw new BRIRERELPlatformException(errorMessage);
            }

            var properties = new Hashtable();
            // An empty property table leaves the new set's fields at their defaults.
            var documentSet = DocumentSet.Create(folder, name, contentTypeId, properties, true);
            return documentSet.Folder;
        }

        /// <summary>
        /// Gets the allowed contenttypes.
        /// </summary>
        /// <param name="folder">The instance calling the extension metod.</param>
        /// <returns>A collection or null.</returns>
        public static SPContentTypeIdCollection GetAllowedContentTypes(this SPFolder folder)
        {
            SPContentTypeIdCollection result = null;

            // Folders that are not document sets return null rather than an empty collection.
            if (IsDocumentSet(folder))
            {
                result = GetAllowedContentTypesForDocumentSet(folder);
            }

            return result;
        }

        /// <summary>
        /// Gets the allowed contenttypes; with <paramref name="explicitOnly"/> only those the
        /// document set names itself, without the folder content type added for folder creation.
        /// </summary>
        /// <param name="folder">The instance calling the extension metod.</param>
        /// <param name="explicitOnly">True to leave out the folder content type.</param>
        /// <returns>A collection or null.</returns>
        public static SPContentTypeIdCollection GetAllowedContentTypes(this SPFolder folder, bool explicitOnly)
        {
            SPContentTypeIdCollection result = GetAllowedContentTypes(folder);
            if (explicitOnly && result != null && folder.DocumentLibrary.EnableFolderCreation)
            {
                result.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Gets a collection of allowed content types for a given document set folder.
        /// </summary>
        /// <remarks>
        /// The collection is built from the allowed content types of the document set template,
        /// including the folder content type when folder creation is enabled.
        /// If the template has no allowed content types <code>null</code> is returned.
        /// </remarks>
        /// <param name="folder">The folder to get the collection for.</param>
        /// <returns>A collection or null reference.</returns>
        private static SPContentTypeIdCollection GetAllowedContentTypesForDocumentSet(SPFolder folder)
        {
            SPContentTypeIdCollection result = null;

            DocumentSet documentSet = DocumentSet.GetDocumentSet(folder);
            // A null template or a null AllowedContentTypes gives null; an empty
            // AllowedContentTypes gives an empty collection.
            if (documentSet.ContentTypeTemplate != null)
            {
                if (documentSet.ContentTypeTemplate.AllowedContentTypes != null)
                {
                    result = new SPContentTypeIdCollection();
                    // The Folder type is listed first and only when the library allows folders.
                    if (folder.DocumentLibrary.EnableFolderCreation)
                    {
                        result.Add(SPBuiltInContentTypeId.Folder);
                    }

                    foreach (SPContentTypeId contentTypeId in documentSet.ContentTypeTemplate.AllowedContentTypes)
                    {
                        result.Add(contentTypeId);
                    }
                }
            }

            return result;
        }
    }
}
