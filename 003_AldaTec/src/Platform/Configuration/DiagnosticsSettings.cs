/*
 * Holds the diagnostics options (log file level, log file folder, retention days and Windows event
 * log level) as an XML-serializable configuration element. The constructor fills in defaults, and
 * each setter calls FailIfFrozen before assigning. Equals compares all four values before
 * deferring to the base comparison.
 */
namespace AldaTec.Platform.Configuration
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using Microsoft.SharePoint.Utilities;

    using AldaTec.Diagnostics;

    /// <summary>
    /// Encapsulates configuration settings for diagnostics.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform", IsNullable = false)]
    public class DiagnosticsSettings : ConfigurationElement
    {
        #region Fields

        private int _maxDaysToKeepLogFiles;

        private string _logFileLocation;

        private LogLevel _logFileLevel;

        private LogLevel _windowsEventLogLevel;

        #endregion

        #region Ctor

        public DiagnosticsSettings() : base(new Guid("C771FEBE-D0FF-4486-984C-C09D45EDAACB"))
        {
            // Defaults: keep log files 30 days, write them to an AldaTec folder under the 15
            // hive's LOGS directory, use Info as the file level and Warn as the event log level.
            _maxDaysToKeepLogFiles = 30;

            string genericSetupPath = SPUtility.GetVersionedGenericSetupPath("LOGS", 15);
            _logFileLocation = Path.Combine(genericSetupPath, "AldaTec");
            _logFileLevel = LogLevel.Info;
            _windowsEventLogLevel = LogLevel.Warn;
        }

        #endregion

        #region Public properties

        public LogLevel LogFileLevel
        {
            get
            {
                return _logFileLevel;
            }

            set
            {
                FailIfFrozen();
                _logFileLevel = value;
            }
        }

        public int MaxDaysToKeepLogFiles
        {
            get
            {
                return _maxDaysToKeepLogFiles;
            }

            set
            {
                FailIfFrozen();
                // No range check is made, so zero or negative retention values are stored as
                // given.
                _maxDaysToKeepLogFiles = value;
            }
        }

        public string LogFileLocation
        {
            get
            {
                return _logFileLocation;
            }

            set
            {
                FailIfFrozen();
                _logFileLocation = value;
            }
        }

        public LogLevel WindowsEventLogLevel
        {
            get
            {
                return _windowsEventLogLevel;
            }

            set
            {
                FailIfFrozen();
                _windowsEventLogLevel = value;
            }
        }

        #endregion

        #region Object overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DiagnosticsSettings other = obj as DiagnosticsSettings;
            if (other == null)
            {
                return false;
            }

            if (_maxDaysToKeepLogFiles != other._maxDaysToKeepLogFiles)
            {
                return false;
            }

            // Null-aware comparison: two null locations match, a null and a non-null location do
            // not, and non-null paths are compared ordinally and case-sensitively.
            if (_logFileLocation != null ? !_logFileLocation.Equals(other._logFileLocation) : other._logFileLocation != null)
            {
                return false;
            }

            if (_logFileLevel != other._logFileLevel)
            {
                return false;
            }

            if (_windowsEventLogLevel != other._windowsEventLogLevel)
            {
                return false;
            }

            // The base comparison runs last, only after all four fields match.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
