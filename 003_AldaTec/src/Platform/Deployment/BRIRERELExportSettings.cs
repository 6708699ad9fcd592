using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Settings of an export job: the objects to export and leave out, the package format and
    ///   generator, the item filter and the permissions the context user needs on each item.
    /// </summary>
    [Serializable]
    [XmlRoot("ExportSettings", Namespace = "http://www.deployvendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELExportSettings : BRIRERELDeploymentSettings
    {
        #region Private Instance Variables

        private BRIRERELExportObjectCollection _exportObjects;
        private BRIRERELExportObjectCollection _excludeObjects;
        private BRIRERELDeploymentFormat _format = BRIRERELDeploymentFormat.BRIREREL;
        private string _generator;
        private string _filter;
        private bool _keepFilenames;
        private ulong _requiredUserItemItemPermissions;

        #endregion

        #region Construction

        /// <summary>
        ///   Creates a new instance of BRIRERELExportSettings
        /// </summary>
        public BRIRERELExportSettings()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   The SharePoint objects to export.
        /// </summary>
        [XmlArray(ElementName = "ExportObjects")]
        [XmlArrayItem(ElementName = "ExportObject")]
        public BRIRERELExportObjectCollection ExportObjects
        {
            get
            {
                if (this._exportObjects == null && this.IsFrozen == false)
                {
                    this._exportObjects = new BRIRERELExportObjectCollection(this);
                }
                return this._exportObjects;
            }
        }

        /// <summary>
        ///   The SharePoint objects left out of the export, matched by type and URL suffix.
        /// </summary>
        [XmlArray(ElementName = "ExcludeObjects")]
        [XmlArrayItem(ElementName = "ExcludeObject")]
        public BRIRERELExportObjectCollection ExcludeObjects
        {
            get
            {
                if (this._excludeObjects == null && this.IsFrozen == false)
                {
                    this._excludeObjects = new BRIRERELExportObjectCollection(this);
                }
                return this._excludeObjects;
            }
        }

        /// <summary>
        ///   Format of the written package.
        /// </summary>
        [XmlElement(ElementName = "Format")]
        public BRIRERELDeploymentFormat Format
        {
            get { return this._format; }
            set
            {
                this.FailIfFrozen();
                this._format = value;
            }
        }

        /// <summary>
        ///   Name of the program written into the manifest.
        /// </summary>
        [XmlElement(ElementName = "Generator")]
        public string Generator
        {
            get { return this._generator; }
            set
            {
                this.FailIfFrozen();
                this._generator = value;
            }
        }

        /// <summary>
        ///   Query expression that selects the list items to export.
        /// </summary>
        [XmlElement(ElementName = "Filter")]
        public string Filter
        {
            get { return this._filter; }
            set
            {
                this.FailIfFrozen();
                this._filter = value;
            }
        }

        /// <summary>
        ///   Keep the original file names of the content files in the package.
        /// </summary>
        [XmlElement(ElementName = "KeepFilenames")]
        public bool KeepFilenames
        {
            get { return this._keepFilenames; }
            set
            {
                this.FailIfFrozen();
                this._keepFilenames = value;
            }
        }

        /// <summary>
        ///   Permission mask the context user must hold on an item for it to be exported (0 = none).
        /// </summary>
        [XmlElement(ElementName = "RequiredUserItemItemPermissions")]
        public ulong RequiredUserItemItemPermissions
        {
            get { return this._requiredUserItemItemPermissions; }
            set
            {
                this.FailIfFrozen();
                this._requiredUserItemItemPermissions = value;
            }
        }

        /// <summary>
        ///   Identifies that export objects have been added.
        /// </summary>
        public bool HasExportObjects
        {
            get { return this._exportObjects != null && this._exportObjects.Count > 0; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Validate whether deployment settings are properly set.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            if (!this.HasExportObjects)
            {
                throw new BRIRERELExportException(
                    "The required property BRIRERELExportSettings.ExportObjects is empty. " +
                    "Add the SharePoint objects to export.");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///   Freezes the object collections with the settings; empty ones are dropped.
        /// </summary>
        protected override void OnFreeze()
        {
            base.OnFreeze();

            if (this.HasExportObjects) this._exportObjects.Freeze();
            else this._exportObjects = null;

            if (this._excludeObjects != null && this._excludeObjects.Count > 0) this._excludeObjects.Freeze();
            else this._excludeObjects = null;
        }

        #endregion
    }
}
