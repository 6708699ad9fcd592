using System;
using System.Xml.Serialization;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Settings shared by export and import jobs: package location, log file, target web
    ///   application, context user, included elements and versions, error handling and the
    ///   properties left out of the deployment.
    /// </summary>
    [Serializable]
    public abstract class BRIRERELDeploymentSettings : ConfigurationElement
    {
        #region Private Instance Variables

        private string _fileLocation;
        private string _logFilePath;
        private string _webApplicationUrl;
        private string _contextUser;
        private BRIRERELDeploymentElements _includeElements = BRIRERELDeploymentElements.FullMask;
        private BRIRERELIncludeVersions _includeVersions = BRIRERELIncludeVersions.All;
        private bool _haltOnWarning;
        private bool _haltOnNonFatalError;
        private ConfigurationStringCollection _excludeProperties;

        #endregion

        #region Construction

        /// <summary>
        ///   Creates a new instance of BRIRERELDeploymentSettings
        /// </summary>
        protected BRIRERELDeploymentSettings()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Folder of the deployment package (or the path of its manifest file).
        /// </summary>
        [XmlElement(ElementName = "FileLocation")]
        public string FileLocation
        {
            get { return this._fileLocation; }
            set
            {
                this.FailIfFrozen();
                this._fileLocation = value;
            }
        }

        /// <summary>
        ///   Path of the log file written for the job.
        /// </summary>
        [XmlElement(ElementName = "LogFilePath")]
        public string LogFilePath
        {
            get { return this._logFilePath; }
            set
            {
                this.FailIfFrozen();
                this._logFilePath = value;
            }
        }

        /// <summary>
        ///   Absolute URL of the SharePoint Web Application the job works on.
        /// </summary>
        [XmlElement(ElementName = "WebApplicationUrl")]
        public string WebApplicationUrl
        {
            get { return this._webApplicationUrl; }
            set
            {
                this.FailIfFrozen();
                this._webApplicationUrl = value;
            }
        }

        /// <summary>
        ///   Login name of the user whose permissions decide what is deployed.
        /// </summary>
        [XmlElement(ElementName = "ContextUser")]
        public string ContextUser
        {
            get { return this._contextUser; }
            set
            {
                this.FailIfFrozen();
                this._contextUser = value;
            }
        }

        /// <summary>
        ///   SharePoint elements included in the deployment. Default = all.
        /// </summary>
        [XmlElement(ElementName = "IncludeElements")]
        public BRIRERELDeploymentElements IncludeElements
        {
            get { return this._includeElements; }
            set
            {
                this.FailIfFrozen();
                this._includeElements = value;
            }
        }

        /// <summary>
        ///   Versions of files and items included in the deployment. Default = all.
        /// </summary>
        [XmlElement(ElementName = "IncludeVersions")]
        public BRIRERELIncludeVersions IncludeVersions
        {
            get { return this._includeVersions; }
            set
            {
                this.FailIfFrozen();
                this._includeVersions = value;
            }
        }

        /// <summary>
        ///   Stop the job on the first warning.
        /// </summary>
        [XmlElement(ElementName = "HaltOnWarning")]
        public bool HaltOnWarning
        {
            get { return this._haltOnWarning; }
            set
            {
                this.FailIfFrozen();
                this._haltOnWarning = value;
            }
        }

        /// <summary>
        ///   Stop the job on the first non-fatal error.
        /// </summary>
        [XmlElement(ElementName = "HaltOnNonFatalError")]
        public bool HaltOnNonFatalError
        {
            get { return this._haltOnNonFatalError; }
            set
            {
                this.FailIfFrozen();
                this._haltOnNonFatalError = value;
            }
        }

        /// <summary>
        ///   Names of the metadata properties left out of the deployment; a name ending in '*'
        ///   stands for every name with that prefix.
        /// </summary>
        [XmlArray(ElementName = "ExcludeProperties")]
        [XmlArrayItem(ElementName = "Property")]
        public ConfigurationStringCollection ExcludeProperties
        {
            get
            {
                if (this._excludeProperties == null)
                {
                    this._excludeProperties = new ConfigurationStringCollection(this);
                }
                return this._excludeProperties;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Removes elements from the included elements.
        /// </summary>
        /// <param name="elements">Elements to leave out.</param>
        public void ExcludeElements(BRIRERELDeploymentElements elements)
        {
            this.IncludeElements &= ~elements;
        }

        /// <summary>
        ///   Determine whether a metadata element or a system property should be excluded from the list of
        ///   elements or properties being deployed.
        /// </summary>
        /// <param name="name">Element or property name to validate.</param>
        /// <param name="value">Element or property value to validate.</param>
        /// <returns>true if the element or property should be exlcuded. Otherwise false.</returns>
        public virtual bool ExcludeProperty(string name, object value)
        {
            if (string.IsNullOrEmpty(name) || this._excludeProperties == null)
            {
                return false;
            }

            foreach (string excluded in this._excludeProperties.ToArray())
            {
                if (excluded.EndsWith("*", StringComparison.Ordinal))
                {
                    if (name.StartsWith(excluded.Substring(0, excluded.Length - 1), StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (name.Equals(excluded, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///   Validate whether deployment settings are properly set.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            if (String.IsNullOrEmpty(this.FileLocation))
            {
                throw new BRIRERELDeploymentException(
                    "The required property FileLocation is not specified. " +
                    "Specify the folder of the deployment package.");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///   Freezes the excluded properties together with the settings.
        /// </summary>
        protected override void OnFreeze()
        {
            base.OnFreeze();

            if (this._excludeProperties != null) this._excludeProperties.Freeze();
        }

        #endregion
    }
}
