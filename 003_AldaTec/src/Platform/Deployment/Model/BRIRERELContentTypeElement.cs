using System;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;

using AldaTec.ComponentModel;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Represents a content type markin up an application component.
    /// </summary>
    [XmlRoot(ElementName = "ContentType", Namespace = "http://www.aldatec.example/platform/deployment", IsNullable = false)]
    [Serializable]
    public class BRIRERELContentTypeElement : BRIRERELDeploymentElement
    {
        #region Fields

        private string _id;
        private string _name;
        private string _description;
        private string _parent;
        private string _group;
        private string _documentTemplate;
        private string _featureId;

        private BRIRERELFieldRefElementCollection _fieldRefs;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELContentTypeElement"/> class.
        /// </summary>
        public BRIRERELContentTypeElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELContentTypeElement"/> class.
        /// </summary>
        /// <param name="name">The element name.</param>
        /// <param name="parent">The name of the parent content type.</param>
        public BRIRERELContentTypeElement(string name, string parent)
        {
            _name = name;
            _parent = parent;
        }

        internal BRIRERELContentTypeElement(BRIRERELContentTypeElement source) : base(source.ElementId)
        {
            #region Argument Validation
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            #endregion

            _id = source._id;
            _name = source._name;
            _description = source._description;
            _parent = source._parent;
            _group = source._group;
            _documentTemplate = source._documentTemplate;
            _featureId = source._featureId;
        }

        /// <summary>
        /// Builds the element from a live content type. Optional values that are empty on the site
        /// stay null, so XmlSerializer leaves out their element or attribute.
        /// </summary>
        internal BRIRERELContentTypeElement(SPContentType source)
        {
            #region Argument Validation
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            #endregion

            _id = source.Id.ToString();
            _name = source.Name;

            if (!string.IsNullOrEmpty(source.Description))
            {
                _description = source.Description;
            }

            // The root content type has no parent, so Parent stays null. Otherwise only the
            // parent's name is kept, not its id.
            if (source.Parent != null)
            {
                _parent = source.Parent.Name;
            }

            _group = source.Group;
            _documentTemplate = source.DocumentTemplate;

            // Guid.Empty means no feature, so no featureId attribute is written.
            if (source.FeatureId != Guid.Empty)
            {
                _featureId = source.FeatureId.ToString();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parent web element.
        /// </summary>
        [XmlIgnore]
        public BRIRERELWebElement ParentWeb
        {
            get
            {
                // Walks up any number of levels and returns the nearest web ancestor. Returns null
                // when the element is not attached under a web.
                var p = ParentElement;
                while (p != null)
                {
                    if (p is BRIRERELWebElement)
                    {
                        return p as BRIRERELWebElement;
                    }

                    p = p.ParentElement;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the parent list element.
        /// </summary>
        [XmlIgnore]
        public BRIRERELListElement ParentList
        {
            get
            {
                // Only the grandparent is checked: a list content type is expected to sit in a
                // collection owned by the list. At any other depth this returns null.
                if (ParentElement == null || ParentElement.ParentElement == null)
                {
                    return null;
                }

                return ParentElement.ParentElement as BRIRERELListElement;
            }
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute(AttributeName = "id")]
        public string Id
        {
            get { return _id; }
            // Every setter calls FailIfFrozen first, so a frozen element cannot be changed.
            set { FailIfFrozen(); _id = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name
        {
            get { return _name; }
            set { FailIfFrozen(); _name = value; }
        }

        /// <summary>
        /// Gets or sets the parent content type element.
        /// </summary>
        [XmlAttribute(AttributeName = "parent")]
        public string Parent
        {
            get { return _parent; }
            set { FailIfFrozen(); _parent = value; }
        }

        /// <summary>
        /// Gets or sets the identifier of the content type's feature.
        /// </summary>
        [XmlAttribute(AttributeName = "featureId")]
        public string FeatureId
        {
            get { return _featureId; }
            set { FailIfFrozen(); _featureId = value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement(ElementName = "Description")]
        public string Description
        {
            get { return _description; }
            set { FailIfFrozen(); _description = value; }
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        [XmlElement(ElementName = "Group")]
        public string Group
        {
            get { return _group; }
            set { FailIfFrozen(); _group = value; }
        }

        /// <summary>
        /// Gets or sets the document template.
        /// </summary>
        [XmlElement(ElementName = "DocumentTemplate")]
        public string DocumentTemplate
        {
            get { return _documentTemplate; }
            set { FailIfFrozen(); _documentTemplate = value; }
        }

        /// <summary>
        /// Returns the field refs.
        /// </summary>
        [XmlArray(ElementName = "FieldRefs")]
        [XmlArrayItem(ElementName = "FieldRef")]
        public BRIRERELFieldRefElementCollection FieldRefs
        {
            get
            {
                // The collection is created on first access only while the element is not frozen.
                // After freezing with no references this returns null, so callers should test
                // HasFieldRefs.
                if (_fieldRefs == null && !IsFrozen)
                {
                    _fieldRefs = new BRIRERELFieldRefElementCollection(this);
                }

                return _fieldRefs;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the object has field references.
        /// </summary>
        public bool HasFieldRefs
        {
            // Reads the field directly so that checking never creates an empty collection.
            get { return _fieldRefs != null && _fieldRefs.Count > 0; }
        }

        /// <summary>
        /// Returns a boolean indicating whether this content type is a site level content type.
        /// </summary>
        public bool IsSiteContentType
        {
            // Also true for an element with no parent at all, since any element without a list
            // grandparent counts as site level.
            get { return ParentList == null; }
        }

        /// <summary>
        /// Returns a boolean indicating whether this content type is a List level content type.
        /// </summary>
        public bool IsListContentType
        {
            get { return ParentList != null; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the document template file, if defined and contained in the files of the parent web.
        /// </summary>
        [NonMutating]
        public BRIRERELFileElement GetDocumentTemplateFile()
        {
            // Returns null when no template is set, when there is no parent web, or when the web
            // has no files.
            BRIRERELFileElement file = null;

            if (!string.IsNullOrEmpty(_documentTemplate))
            {
                var web = ParentWeb;
                if (web != null && web.HasFiles)
                {
                    var url = String.Empty;

                    var list = ParentList;
                    if (list != null)
                    {
                        url = list.Url + "/Forms/";
                    }
                    else
                    {
                        url = "_cts/";
                    }

                    // For example, list "Docs", name "Report" and template "r.dotx" give
                    // "Docs/Forms/Report/r.dotx". At site level they give "_cts/Report/r.dotx".
                    url = url + _name + "/" + _documentTemplate;

                    file = web.Files.GetFile(url);
                }
            }

            return file;
        }

        #endregion

        #region BRIRERELDeploymentElement members

        /// <summary>
        /// Method invoked by the base implementation when the instance is frozen.
        /// </summary>
        protected override void OnFreeze()
        {
            // An empty collection is dropped when freezing, so the frozen element writes no
            // FieldRefs element and exposes no collection.
            if (HasFieldRefs)
            {
                _fieldRefs.Freeze();
            }
            else
            {
                _fieldRefs = null;
            }
        }

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
        {
            // Double dispatch: the visitor gets the concrete type without any type checks.
            visitor.Visit(this, context);
        }

        #endregion
    }
}
