/*
 * Holds site-wide copy/move settings as a serializable record of mostly nullable values. It is
 * built from a CopyMoveSettings instance or read back from XML or JSON. Load asks CopyMoveSettings
 * for the current request's site collection and wraps the result; it returns null outside a
 * SharePoint context or when no settings come back. The constructor copies each setting across,
 * but copies the compatible-list and site-URL arrays only when the settings report having them.
 * Equals and GetHashCode cover every member declared here and then defer to the base class, so two
 * configurations match only when the base comparison agrees as well.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using AldaTec.Collections;
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// The XML type name and the data contract namespace are fixed by these attributes, so renaming
    /// the class does not change the serialized names.
    /// </summary>
    [XmlType(TypeName = "CopyMoveSiteConfiguration"), DataContract(Namespace = "http://www.vendor.example/copymove")]
    public class CopyMoveSiteConfiguration : CopyMoveBaseConfiguration
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; here every property starts out
        /// null.
        /// </summary>
        public CopyMoveSiteConfiguration()
        { }

        /// <summary>
        /// Values are copied one to one, so a setting that is null in the source stays null here.
        /// </summary>
        public CopyMoveSiteConfiguration(CopyMoveSettings settings)
            : base(settings)
        {
            this.ShowNewFileDialog = settings.ShowNewFileDialog;
            this.CopyPropertiesOptionState = settings.CopyPropertiesOptionState;
            this.CopyVersionsOptionState = settings.CopyVersionsOptionState;
            this.CopyPermissionsOptionState = settings.CopyPermissionsOptionState;
            this.MovePropertiesOptionState = settings.MovePropertiesOptionState;
            this.MoveVersionsOptionState = settings.MoveVersionsOptionState;
            this.MovePermissionsOptionState = settings.MovePermissionsOptionState;
            this.ExportVersionsOptionState = settings.ExportVersionsOptionState;
            this.ExportPermissionsOptionState = settings.ExportPermissionsOptionState;
            this.IncludeMySite = settings.IncludeMySite;
            this.IncludeFollowedSites = settings.IncludeFollowedSites;
            this.AllowUserSites = settings.AllowUserSites;
            this.WarnOnContentTypeLoss = settings.WarnOnContentTypeLoss;
            this.WarnOnMetaDataLoss = settings.WarnOnMetaDataLoss;
            this.WarnOnVersionHistoryLoss = settings.WarnOnVersionHistoryLoss;
            this.UseBuiltInMove = settings.UseBuiltInMove;
            this.UsePermissionLevels = settings.UsePermissionLevels;
            this.UseRecycleBin = settings.UseRecycleBin;
            // The tree limits are copied as they are; no range or default is applied at this
            // point.
            this.MaxListSubFoldersInTree = settings.MaxListSubFoldersInTree;
            this.MaxRecentFoldersInTree = settings.MaxRecentFoldersInTree;
            this.CustomJSUrl = settings.CustomJSUrl;
            // Each array is assigned only when the settings report having content; otherwise it
            // stays null, and Equals treats null as different from an empty array.
            if (settings.HasCompatibleLists)
                this.CompatibleLists = settings.CompatibleLists.ToArray();
            if (settings.HasSiteCollectionUrls)
            {
                this.DestinationSites = settings.SiteUrls.ToArray();
            }

            settings.SiteUrls.ToArray();
        }

        #region Public members
        /// <summary>
        /// DataMember orders run consecutively from 9 to 31 in declaration order, and data contract
        /// serialization writes members by Order. Giving a new member 32 therefore keeps the
        /// existing output order.
        /// </summary>
        [DataMember(Order = 9)]
        public bool? ShowNewFileDialog
        {
            get;
            set;
        }

        [DataMember(Order = 10)]
        public string[] CompatibleLists
        {
            get;
            set;
        }

        [DataMember(Order = 11)]
        public string[] DestinationSites
        {
            get;
            set;
        }

        /// <summary>
        /// The limit is nullable, so an unset value stays distinct from zero in Equals and is
        /// skipped by GetHashCode.
        /// </summary>
        [DataMember(Order = 12)]
        public int? MaxListSubFoldersInTree
        {
            get;
            set;
        }

        [DataMember(Order = 13)]
        public int? MaxRecentFoldersInTree
        {
            get;
            set;
        }

        /// <summary>
        /// The eight option states pair an operation (copy, move or export) with an aspect
        /// (properties, versions or permissions); export has no properties state.
        /// </summary>
        [DataMember(Order = 14)]
        public CopyMoveOptionState? CopyPropertiesOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 15)]
        public CopyMoveOptionState? CopyVersionsOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 16)]
        public CopyMoveOptionState? CopyPermissionsOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 17)]
        public CopyMoveOptionState? MovePropertiesOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 18)]
        public CopyMoveOptionState? MoveVersionsOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 19)]
        public CopyMoveOptionState? MovePermissionsOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 20)]
        public CopyMoveOptionState? ExportVersionsOptionState
        {
            get;
            set;
        }

        [DataMember(Order = 21)]
        public CopyMoveOptionState? ExportPermissionsOptionState
        {
            get;
            set;
        }

        /// <summary>
        /// Each flag has three states: true, false or unset. Only unset is skipped when hashing.
        /// </summary>
        [DataMember(Order = 22)]
        public bool? IncludeMySite
        {
            get;
            set;
        }

        [DataMember(Order = 23)]
        public bool? IncludeFollowedSites
        {
            get;
            set;
        }

        [DataMember(Order = 24)]
        public bool? AllowUserSites
        {
            get;
            set;
        }

        [DataMember(Order = 25)]
        public bool? UseBuiltInMove
        {
            get;
            set;
        }

        [DataMember(Order = 26)]
        public bool? UsePermissionLevels
        {
            get;
            set;
        }

        [DataMember(Order = 27)]
        public bool? UseRecycleBin
        {
            get;
            set;
        }

        [DataMember(Order = 28)]
        public bool? WarnOnVersionHistoryLoss
        {
            get;
            set;
        }

        [DataMember(Order = 29)]
        public bool? WarnOnContentTypeLoss
        {
            get;
            set;
        }

        [DataMember(Order = 30)]
        public bool? WarnOnMetaDataLoss
        {
            get;
            set;
        }

        [DataMember(Order = 31)]
        public string CustomJSUrl
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Compares this class's members first, returns false at the first mismatch, and only then
        /// calls base.Equals. Any obj that is not a CopyMoveSiteConfiguration returns false before
        /// the fields are compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            CopyMoveSiteConfiguration conf2 = obj as CopyMoveSiteConfiguration;
            if (conf2 == null)
            {
                return false;
            }
            // object.Equals on boxed nullables is true when both sides are null and compares the
            // values otherwise, so a value left unset on both sides counts as equal.
            if (!object.Equals(ShowNewFileDialog, conf2.ShowNewFileDialog))
            {
                return false;
            }
            // Strings compare ordinally and case-sensitively here, so URLs that differ only in
            // case do not match.
            if (!object.Equals(CustomJSUrl, conf2.CustomJSUrl))
            {
                return false;
            }
            // A null array matches only another null array; when both are non-null, the comparison
            // is handed to Arrays.Equals.
            if (CompatibleLists == null ? conf2.CompatibleLists != null : !Arrays.Equals(CompatibleLists, conf2.CompatibleLists))
            {
                return false;
            }
            if (DestinationSites == null ? conf2.DestinationSites != null : !Arrays.Equals(DestinationSites, conf2.DestinationSites))
            {
                return false;
            }
            if (!object.Equals(MaxListSubFoldersInTree, conf2.MaxListSubFoldersInTree))
            {
                return false;
            }
            if (!object.Equals(MaxRecentFoldersInTree, conf2.MaxRecentFoldersInTree))
            {
                return false;
            }
            if (!object.Equals(CopyPropertiesOptionState, conf2.CopyPropertiesOptionState))
            {
                return false;
            }
            if (!object.Equals(CopyVersionsOptionState, conf2.CopyVersionsOptionState))
            {
                return false;
            }
            if (!object.Equals(CopyPermissionsOptionState, conf2.CopyPermissionsOptionState))
            {
                return false;
            }
            if (!object.Equals(MovePropertiesOptionState, conf2.MovePropertiesOptionState))
            {
                return false;
            }
            if (!object.Equals(MoveVersionsOptionState, conf2.MoveVersionsOptionState))
            {
                return false;
            }
            if (!object.Equals(MovePermissionsOptionState, conf2.MovePermissionsOptionState))
            {
                return false;
            }
            if (!object.Equals(ExportVersionsOptionState, conf2.ExportVersionsOptionState))
            {
                return false;
            }
            if (!object.Equals(ExportPermissionsOptionState, conf2.ExportPermissionsOptionState))
            {
                return false;
            }
            if (!object.Equals(IncludeMySite, conf2.IncludeMySite))
            {
                return false;
            }
            if (!object.Equals(IncludeFollowedSites, conf2.IncludeFollowedSites))
            {
                return false;
            }
            if (!object.Equals(AllowUserSites, conf2.AllowUserSites))
            {
                return false;
            }
            if (!object.Equals(UseBuiltInMove, conf2.UseBuiltInMove))
            {
                return false;
            }
            if (!object.Equals(UsePermissionLevels, conf2.UsePermissionLevels))
            {
                return false;
            }
            if (!object.Equals(UseRecycleBin, conf2.UseRecycleBin))
            {
                return false;
            }
            if (!object.Equals(WarnOnVersionHistoryLoss, conf2.WarnOnVersionHistoryLoss))
            {
                return false;
            }
            if (!object.Equals(WarnOnContentTypeLoss, conf2.WarnOnContentTypeLoss))
            {
                return false;
            }
            if (!object.Equals(WarnOnMetaDataLoss, conf2.WarnOnMetaDataLoss))
            {
                return false;
            }
            // The base members are checked last, only after every field declared here has matched.
            return base.Equals(obj);
        }

        /// <summary>
        /// Starts from the base hash and folds in each non-null member as result += 29 * result +
        /// h, which is result = 30 * result + h. For example, a base hash of 1 with only
        /// ShowNewFileDialog set to true (hash 1) gives 30 + 1 = 31. Null members are skipped and
        /// leave the running value unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            if (ShowNewFileDialog != null)
            {
                // In the default unchecked context the multiplication wraps on overflow instead of
                // throwing, so a configuration with many members set still yields an int.
                result += 29 * result + ShowNewFileDialog.GetHashCode();
            }
            if (CustomJSUrl != null)
            {
                result += 29 * result + CustomJSUrl.GetHashCode();
            }
            if (CompatibleLists != null)
            {
                // Arrays are hashed through Arrays.GetHashCode rather than through the array
                // reference.
                result += 29 * result + Arrays.GetHashCode(CompatibleLists);
            }
            if (DestinationSites != null)
            {
                result += 29 * result + Arrays.GetHashCode(DestinationSites);
            }
            if (MaxListSubFoldersInTree != null)
            {
                result += 29 * result + MaxListSubFoldersInTree.GetHashCode();
            }
            if (MaxRecentFoldersInTree != null)
            {
                result += 29 * result + MaxRecentFoldersInTree.GetHashCode();
            }
            if (CopyPropertiesOptionState != null)
            {
                result += 29 * result + CopyPropertiesOptionState.GetHashCode();
            }
            if (CopyVersionsOptionState != null)
            {
                result += 29 * result + CopyVersionsOptionState.GetHashCode();
            }
            if (CopyPermissionsOptionState != null)
            {
                result += 29 * result + CopyPermissionsOptionState.GetHashCode();
            }
            if (MovePropertiesOptionState != null)
            {
                result += 29 * result + MovePropertiesOptionState.GetHashCode();
            }
            if (MoveVersionsOptionState != null)
            {
                result += 29 * result + MoveVersionsOptionState.GetHashCode();
            }
            if (MovePermissionsOptionState != null)
            {
                result += 29 * result + MovePermissionsOptionState.GetHashCode();
            }
            if (ExportVersionsOptionState != null)
            {
                result += 29 * result + ExportVersionsOptionState.GetHashCode();
            }
            if (ExportPermissionsOptionState != null)
            {
                result += 29 * result + ExportPermissionsOptionState.GetHashCode();
            }
            if (IncludeMySite != null)
            {
                result += 29 * result + IncludeMySite.GetHashCode();
            }
            if (IncludeFollowedSites != null)
            {
                result += 29 * result + IncludeFollowedSites.GetHashCode();
            }
            if (AllowUserSites != null)
            {
                result += 29 * result + AllowUserSites.GetHashCode();
            }
            if (UseBuiltInMove != null)
            {
                result += 29 * result + UseBuiltInMove.GetHashCode();
            }
            if (UsePermissionLevels != null)
            {
                result += 29 * result + UsePermissionLevels.GetHashCode();
            }
            if (UseRecycleBin != null)
            {
                result += 29 * result + UseRecycleBin.GetHashCode();
            }
            if (WarnOnVersionHistoryLoss != null)
            {
                result += 29 * result + WarnOnVersionHistoryLoss.GetHashCode();
            }
            if (WarnOnContentTypeLoss != null)
            {
                result += 29 * result + WarnOnContentTypeLoss.GetHashCode();
            }
            if (WarnOnMetaDataLoss != null)
            {
                result += 29 * result + WarnOnMetaDataLoss.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// siteSettingsOnly is passed unchanged to CopyMoveSettings.Load, together with a fixed
        /// true as the third argument.
        /// </summary>
        public static CopyMoveSiteConfiguration Load(bool siteSettingsOnly = false)
        {
            if (SPContext.Current != null)
            {
                CopyMoveSettings settings = CopyMoveSettings.Load(SPContext.Current.Site, siteSettingsOnly, true);
                if (settings != null)
                {
                    return new CopyMoveSiteConfiguration(settings);
                }
            }
            // Reached outside a SharePoint request context, or when CopyMoveSettings.Load returns
            // null; callers must handle null.
            return null;
        }

        /// <summary>
        /// Wraps the generic base helper and fixes the target type, so callers get this class
        /// without naming a type argument.
        /// </summary>
        public static CopyMoveSiteConfiguration FromXml(string xml)
        {
            return FromXml<CopyMoveSiteConfiguration>(xml);
        }

        /// <summary>
        /// Works like FromXml, but for JSON input, with the result typed as this class.
        /// </summary>
        public static CopyMoveSiteConfiguration FromJson(string json)
        {
            return FromJson<CopyMoveSiteConfiguration>(json);
        }
    }
}
