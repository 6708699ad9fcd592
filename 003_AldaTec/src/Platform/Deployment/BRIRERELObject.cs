using System;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Immutable identity record for a farm, web application, site, web, list, folder, file or
    /// item. Every field is readonly, and ids the chosen constructor does not set stay Guid.Empty
    /// (and zero for the item id).
    /// </summary>
    public sealed class BRIRERELObject
    {
		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="farm">The farm.</param>
		public BRIRERELObject(SPFarm farm)
		{
			this._type = BRIRERELObjectType.Farm;
			this._id = farm.Id;
			this._farmId = farm.Id;
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="webApplication">The web application.</param>
		public BRIRERELObject(SPWebApplication webApplication)
		{
			this._type = BRIRERELObjectType.WebApplication;
			this._id = webApplication.Id;
			this._farmId = webApplication.Farm.Id;
			this._webApplicationId = webApplication.Id;
			// The URL is the response URI of the Default zone; other zones are not captured.
			this._url = webApplication.GetResponseUri(SPUrlZone.Default).ToString();
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="site">The site collection</param>
		public BRIRERELObject(SPSite site)
		{
            // A site collection fills only the site id; the farm and web application ids stay
            // empty.
            this._type = BRIRERELObjectType.Site;
            this._id = site.ID;
			this._siteId = site.ID;
            this._url = site.Url;
		}

        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
        /// <param name="url">Absolute URL of the SharePoint object</param>
        public BRIRERELObject(BRIRERELObjectType type, string url)
        {
            this._type = type;
            this._url = url;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
        /// <param name="id">Unique identifier</param>
        public BRIRERELObject(BRIRERELObjectType type, Guid id)
        {
            this._type = type;
            this._id = id;

            // Only the container types store the id in their own slot as well; for other types
            // only Id is set.
            switch(type)
            {
                case BRIRERELObjectType.Farm: this._farmId = id;
                    break;
                    
                case BRIRERELObjectType.WebApplication: this._webApplicationId = id;
                    break;
                    
                case BRIRERELObjectType.Site: this._siteId = id;
                    break;
                    
                case BRIRERELObjectType.Web: this._webId = id;
                    break;
                    
                case BRIRERELObjectType.List: this._listId = id;
                    break;
            }
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
        /// <param name="web">The web site object to export.</param>
        public BRIRERELObject(Guid siteId, SPWeb web)
        {
			this._siteId = siteId;
			this._webId = web.ID;
            this._id = web.ID;
            this._type = BRIRERELObjectType.Web;
            this._url = web.Url;
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
		/// <param name="webId">Unique web identifier</param>
        /// <param name="folder">The folder object to export.</param>
        public BRIRERELObject(Guid siteId, Guid webId, SPFolder folder)
        {
			this._siteId = siteId;
			this._webId = webId;
            this._id = folder.UniqueId;
            this._type = BRIRERELObjectType.Folder;
            // Folder, file and list URLs are server-relative, not absolute, so HasAbsoluteUrl is
            // false for them.
            this._url = folder.ServerRelativeUrl;
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
		/// <param name="webId">Unique web identifier</param>
        /// <param name="file">The file object to export.</param>
        public BRIRERELObject(Guid siteId, Guid webId, SPFile file)
        {
            this._siteId = siteId;
            this._webId = webId;
            this._id = file.UniqueId;
            this._type = BRIRERELObjectType.File;
            this._url = file.ServerRelativeUrl;
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
		/// <param name="webId">Unique web identifier</param>
        /// <param name="list">The list object to export.</param>
        public BRIRERELObject(Guid siteId, Guid webId, SPList list)
        {
			this._siteId = siteId;
			this._webId = webId;
            this._listId = list.ID;
            this._id = list.ID;
            this._type = BRIRERELObjectType.List;
            this._url = list.RootFolder.ServerRelativeUrl;
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
		/// <param name="webId">Unique web identifier</param>
		/// <param name="item">List item object to export.</param>
        public BRIRERELObject(Guid siteId, Guid webId, SPListItem item)
        {
			this._siteId = siteId;
			this._webId = webId;
            this._id = item.UniqueId;
            this._itemId = item.ID;
            this._type = BRIRERELObjectType.ListItem;
            // SPListItem.Url is relative to its web, not absolute.
            this._url = item.Url;
        }

		/// <summary>
		///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
		/// </summary>
		/// <param name="siteId">Unique site collection identifier</param>
		/// <param name="webId">Unique web identifier</param>
		/// <param name="listId">Unique list identifier</param>
		/// <param name="objId">Unique file identifier</param>
        public BRIRERELObject(Guid siteId, Guid webId, Guid listId, Guid objId)
        {
            this._siteId = siteId;
            this._webId = webId;
            this._listId = listId;
            this._id = objId;
			// The type is fixed as File whatever the ids refer to, and no URL is set.
			this._type = BRIRERELObjectType.File;
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
        /// <param name="siteId">Site collection identifier</param>
        /// <param name="webId">Web site identifier</param>
        /// <param name="listId">List identifier</param>
        /// <param name="objId">File identifier</param>
        /// <param name="itemId">List item identifier</param>
        public BRIRERELObject(BRIRERELObjectType type, Guid siteId, Guid webId, Guid listId, Guid objId, int itemId)
        {
            this._type = type;
            this._siteId = siteId;
            this._webId = webId;
            this._listId = listId;
            this._id = objId;
            this._itemId = itemId;
        }
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
        /// <param name="siteId">Site collection identifier</param>
        /// <param name="webId">Web site identifier</param>
        /// <param name="objId">File identifier</param>
        /// <param name="url">Absolute URL of the SharePoint object</param>
        public BRIRERELObject(BRIRERELObjectType type, Guid siteId, Guid webId, Guid objId, string url)
        {
            this._type = type;
            this._siteId = siteId;
            this._webId = webId;
            this._id = objId;
			this._url = url;
        }
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
        /// <param name="siteId">Site collection identifier</param>
        /// <param name="webId">Web site identifier</param>
        /// <param name="listId">List identifier</param>
        /// <param name="objId">File identifier</param>
        /// <param name="itemId">List item identifier</param>
        /// <param name="url">Absolute URL of the SharePoint object</param>
        public BRIRERELObject(BRIRERELObjectType type, Guid siteId, Guid webId, Guid listId, Guid objId, int itemId, string url)
        {
            this._type = type;
            this._siteId = siteId;
            this._webId = webId;
            this._listId = listId;
            this._id = objId;
            this._itemId = itemId;
			this._url = url;
        }
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="BRIRERELObject" /> class.
        /// </summary>
        /// <param name="type">SharePoint object type</param>
		/// <param name="farmId">Farm identifier</param>
		/// <param name="webApplicationId">Web application identifier</param>
        /// <param name="siteId">Site collection identifier</param>
        /// <param name="webId">Web site identifier</param>
        /// <param name="listId">List identifier</param>
        /// <param name="objId">File identifier</param>
        /// <param name="itemId">List item identifier</param>
        /// <param name="url">Absolute URL of the SharePoint object</param>
        public BRIRERELObject(BRIRERELObjectType type, Guid farmId, Guid webApplicationId, Guid siteId, Guid webId, Guid listId, Guid objId, int itemId, string url)
        {
            this._type = type;
			this._farmId = farmId;
			this._webApplicationId = webApplicationId;
            this._siteId = siteId;
            this._webId = webId;
            this._listId = listId;
            this._id = objId;
            this._itemId = itemId;
			this._url = url;
        }
        
        /// <summary>
        ///   Get the unique identifier of this Platform object.
        /// </summary>
        public Guid Id
        {
            get { return this._id; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint farm.
        /// </summary>
        public Guid FarmId
        {
			get { return this._farmId; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint web application.
        /// </summary>
        public Guid WebApplicationId
        {
			get { return this._webApplicationId; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint site collection.
        /// </summary>
        public Guid SiteId
        {
            get { return this._siteId; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint web site.
        /// </summary>
        public Guid WebId
        {
            get { return this._webId; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint list.
        /// </summary>
        public Guid ListId
        {
            get { return this._listId; }
        }

        /// <summary>
        ///   Get the unique identifier of the SharePoint list item.
        /// </summary>
        public int ItemId
        {
            get { return this._itemId; }
        }

		/// <summary>
		///   Get the type of the SharePoint object.
		/// </summary>
		public BRIRERELObjectType Type
        {
			get { return this._type; }
        }

        /// <summary>
        ///   Get the absolute URL of the SharePoint object.
        /// </summary>
        public string Url
        {
            get { return this._url; }
        }

        /// <summary>
        ///   Identifies that the url is absolute relative and not scope relative.
        /// </summary>
        public bool HasAbsoluteUrl
        {
            get
            {
                if (this._url != null)
                {
                    int pos = this._url.IndexOf("://");
                    return pos > 0 && pos < 9;
                }
                return false;
            }
        }

        #region Public Methods
        /// <summary>
        /// Prints type and id only, since the URL is often not set.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append(this._type.ToString());
            text.Append(" ");
            text.Append(this._id.ToString());
            return text.ToString();
        }

        /// <summary>
        /// Identity is the Id alone: type, URL and container ids are ignored, and every object
        /// built with Guid.Empty is equal to every other.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj == null) return false;

            BRIRERELObject p = obj as BRIRERELObject;
            if (p == null) return false;

            // Return true if the fields match:
			if (this._id != p._id) return false;
            return true;
        }

		public override int GetHashCode()
		{
			// Matches Equals, which also uses only the id.
			return _id.GetHashCode();
		}
        #endregion

        #region Private Variables
		private readonly BRIRERELObjectType _type;
		private readonly Guid _id;
		private readonly Guid _farmId;
		private readonly Guid _webApplicationId;
		private readonly Guid _siteId;
		private readonly Guid _webId;
		private readonly Guid _listId;
		private readonly int _itemId;
		private readonly string _url;
        #endregion
    }
}
