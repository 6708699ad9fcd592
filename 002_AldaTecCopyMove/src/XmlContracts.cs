/*
 * Defines the data contracts exchanged by copy/move operations and the internal lists that collect
 * them. Each contract carries both XmlSerializer attributes and DataContract members, so the same
 * object can be written as XML or as JSON under one namespace. CopyMoveItem identifies an item by
 * integer id, unique id, URL and title. CopyMoveMessage reports an outcome by numeric id, with
 * text, optional exception text and id/type/value data entries. CopyMoveItemList and
 * CopyMoveMessageList build these objects from loose arguments, and the message list can be
 * searched by id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Serialization;
using AldaTec.Xml;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Id and UniqueId serialize as the id and uid attributes, and Url and Title as child elements.
    /// For JSON, every property is a data member.
    /// </summary>
    [XmlType(TypeName = "CopyMoveItem")]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public class CopyMoveItem : CopyMoveElement
    {
        #region Fields

        private int id;
        private Guid uniqueId;
        private string url;
        private string title;

        #endregion

        #region Constructors

        public CopyMoveItem() { }

        #endregion

        #region Public properties

        [DataMember]
        [XmlAttribute(AttributeName = "id")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        [XmlAttribute(AttributeName = "uid")]
        public Guid UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        [DataMember]
        [XmlElement(ElementName = "Url")]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        [DataMember]
        [XmlElement(ElementName = "Title")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        #endregion
    }
}

namespace AldaTec.CopyMove.Internal
{
    using AldaTec.CopyMove;
    /// <summary>
    /// Adds only AddItem on top of List&lt;CopyMoveItem&gt;, so ordering and duplicates follow List
    /// behaviour and nothing is deduplicated.
    /// </summary>
    internal sealed class CopyMoveItemList : List<CopyMoveItem>
    {
        #region Constructors

        public CopyMoveItemList() { }

        #endregion

        #region Internal methods

        internal void AddItem(Guid uniqueId, int id, string url, string title)
        {
            // The parameter order (uniqueId, id, url, title) differs from the property order of
            // CopyMoveItem, so callers must pass the Guid first.
            Add(new CopyMoveItem { UniqueId = uniqueId, Id = id, Url = url, Title = title });
        }

        #endregion
    }
}

namespace AldaTec.CopyMove
{
    /// <summary>
    /// CopyMoveMessage is a result entry. Id holds one of the constants below and Text the readable
    /// message. Data is a free-form string set only through its property, Exception the text of a
    /// caught exception, and Items structured details. It does not derive from CopyMoveElement, so
    /// it has no ToXml or ToJson of its own.
    /// </summary>
    [XmlType(TypeName = "CopyMoveMessage")]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public sealed class CopyMoveMessage
    {
        #region Public constants

        // Sucess message identifiers.
        public const int Success = 0;

        // Warning message identifiers.
        public const int Warning = 1;
        /// <summary>
        /// The ids fall into bands: 0 is success, 1 the general warning, 101 to 146 the specific
        /// warnings, 2 the general error, and 200 to 260 plus 301 the specific errors. Ids are
        /// compared exactly, so 2 never matches a specific error id.
        /// </summary>
        public const int Warning_FileExist = 101;
        public const int Warning_FilesExist = 102;
        public const int Warning_LossOfMajorVersionHistory = 110;
        public const int Warning_LossOfMinorVersionHistory = 111;
        public const int Warning_LossOfContentType = 112;
        public const int Warning_LossOfListFieldValue = 113;
        public const int Warning_LossOfPageLayout = 115;
        public const int Warning_LossOfPartialMajorVersionHistory = 116;
        public const int Warning_LossOfWebPart = 117;
        public const int Warning_MoveInPlaceRecord = 145;
        public const int Warning_MoveItemOnHold = 146;

        // Error message identifiers.
        public const int Error = 2;

        /// <summary>
        /// The specific error ids leave gaps: 213, 214, 222 to 229 and 233 are unused. A new id
        /// must not reuse any existing value, because messages are told apart only by id.
        /// </summary>
        public const int Error_InvalidTarget = 200;
        public const int Error_SiteNotFound = 201;
        public const int Error_ListNotFound = 202;
        public const int Error_FolderNotFound = 203;
        public const int Error_ItemNotFound = 204;
        public const int Error_SourceNotFound = 205;
        public const int Error_InvalidSource = 206;
        public const int Error_MissingManifest = 207;
        public const int Error_SQL = 208;
        public const int Error_IO = 209;
        public const int Error_AccessDenied_OpenSite = 210;
        public const int Error_AccessDenied_CopyItem = 211;
        public const int Error_AccessDenied_MoveItem = 212;
        public const int Error_AccessDenied_ExportItem = 215;
        public const int Error_AccessDenied_ImportItem = 216;
        public const int Error_AccessDenied_SourceList = 217;
        public const int Error_AccessDenied_SourceFolder = 218;
        public const int Error_AccessDenied_TargetList = 219;
        public const int Error_AccessDenied_TargetFolder = 220;
        public const int Error_AccessDenied_OverwriteTargetItem = 221;
        public const int Error_FileTargetUrlTooLong = 230;
        public const int Error_FolderTargetUrlTooLong = 231;
        public const int Error_IncompatibleTargetList = 232;
        public const int Error_TransactionItemCountExceeded = 234;
        public const int Error_TransactionFileCountExceeded = 235;
        public const int Error_TransactionFolderCountExceeded = 236;
        public const int Error_TransactionFileSizeExceeded = 237;
        public const int Error_TargetFolderIsLinkStub = 238;
        public const int Error_CannotCreateFoldersInDocumentSet = 239;
        public const int Error_OverwriteCheckedOutFile = 240;
        public const int Error_OverwriteLockedFile = 241;
        public const int Error_OverwriteInPlaceRecord = 242;
        public const int Error_MoveCheckedOutFile = 243;
        public const int Error_MoveLockedFile = 244;
        public const int Error_MoveInPlaceRecord = 245;
        public const int Error_MoveFolderToSelf = 246;
        public const int Error_MoveItemOnHold = 247;
        public const int Error_TargetFolderCreationNotAllowed = 248;
        public const int Error_DuplicateTargetFiles = 249;
        public const int Error_CannotDeleteSourceItem = 250;
        public const int Error_ConcurrentMove = 251;
        public const int Error_NoItems = 252;
        public const int Error_CannotExportWebPart = 253;
        public const int Error_CannotImportWebPart = 254;
        public const int Error_FileSizeExceeded = 255;
        public const int Error_FileVersionSizeExceeded = 256;
        public const int Error_StorageQuotaExceeded = 257;
        public const int Error_BlockedFile = 258;
        public const int Error_OperationCancelled = 259;
        public const int Error_TargetSiteNoPublishing = 260;
        public const int Error_MissingRequiredField = 301;

        #endregion

        #region Constructors

        public CopyMoveMessage() { }

        public CopyMoveMessage(int id, string text)
        {
            Id = id;
            Text = text;
        }

        /// <summary>
        /// The exception is kept only as its ToString() text, including type, message and stack
        /// trace, so the message stays serializable. A null exception leaves Exception null, and
        /// items may be null.
        /// </summary>
        public CopyMoveMessage(int id, string text, Exception exception, CopyMoveMessageData[] items)
        {
            Id = id;
            Text = text;
            if (exception != null)
            {
                Exception = exception.ToString();
            }
            Items = items;
        }

        #endregion

        #region Public properties

        [DataMember]
        [XmlAttribute(AttributeName = "id")]
        public int Id { get; set; }

        [DataMember]
        [XmlElement(ElementName = "Text")]
        public string Text { get; set; }

        [DataMember]
        [XmlElement(ElementName = "Data")]
        public string Data { get; set; }

        [DataMember]
        [XmlElement(ElementName = "Exception")]
        public string Exception { get; set; }

        /// <summary>
        /// Serialized as an Items element that wraps one Item element for each CopyMoveMessageData.
        /// </summary>
        [DataMember]
        [XmlArray(ElementName = "Items")]
        [XmlArrayItem(ElementName = "Item")]
        public CopyMoveMessageData[] Items { get; set; }

        #endregion
    }

    /// <summary>
    /// Id and Type become attributes of the Item element, and Value becomes that element's text
    /// content.
    /// </summary>
    [XmlType(TypeName = "CopyMoveMessageData")]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public class CopyMoveMessageData : CopyMoveElement
    {
        #region Fields

        private string id;
        private string type;
        private string value;

        #endregion

        #region Constructors

        public CopyMoveMessageData() { }

        public CopyMoveMessageData(string id, string type, string value)
        {
            Id = id;
            Type = type;
            Value = value;
        }

        #endregion

        #region Public properties

        [DataMember]
        [XmlAttribute(AttributeName = "id")]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        [XmlAttribute(AttributeName = "type")]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [DataMember]
        [XmlText]
        public string Value
        {
            // In the setter, this.value names the field while plain value is the incoming
            // argument, because the field shares the keyword's name.
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion
    }
}

namespace AldaTec.CopyMove.Internal
{

    using AldaTec.CopyMove;
    /// <summary>
    /// Messages are appended in call order, and several messages with the same id are allowed.
    /// </summary>
    internal sealed class CopyMoveMessageList : List<CopyMoveMessage>
    {
        #region Constructors

        public CopyMoveMessageList() : base() { }

        #endregion

        #region Internal overloaded methods

        /// <summary>
        /// Leaves Exception and Items null.
        /// </summary>
        internal void AddMessage(int id, string text)
        {
            Add(new CopyMoveMessage(id, text));
        }

        /// <summary>
        /// Passes null items, so only the exception text is recorded.
        /// </summary>
        internal void AddMessage(int id, string text, Exception exception)
        {
            Add(new CopyMoveMessage(id, text, exception, null));
        }

        internal void AddMessage(int id, string text, Exception exception, CopyMoveMessageData[] items)
        {
            Add(new CopyMoveMessage(id, text, exception, items));
        }

        /// <summary>
        /// A linear scan that stops at the first message whose Id equals id exactly. For example,
        /// with messages 101 and 249, HasMessage(249) is true but HasMessage(2) is false, because
        /// category ids are not derived from specific ones. An empty list returns false.
        /// </summary>
        internal bool HasMessage(int id)
        {
            foreach (CopyMoveMessage m in this)
            {
                if (m.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
