/*
 * Converts these file-save options into SharePoint's SPFileSaveBinaryParameters. The check-in
 * comment, required-field check and versioning flag are copied across directly. When an editor or
 * a modification time is given, non-public properties for the editor, the time and a migrate flag
 * are also set. Their setters are looked up by reflection once, when the class is initialised, and
 * are then shared by every conversion.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Extensions {
    public class BRIRERELFileSaveBinaryParameters : BRIRERELFileParameters {
        /// <summary>
        /// Defaults to true, so a version is created unless a caller turns it off.
        /// </summary>
        private bool _createVersion = true;

        public bool CreateVersion {
            get => _createVersion;
            set => _createVersion = value;
        }

        public SPFileSaveBinaryParameters ToSPFileSaveBinaryParameters() {
            var parameters = new SPFileSaveBinaryParameters {
                CheckInComment = CheckInComment,
                CheckRequiredFields = CheckRequiredFields,
                CreateVersion = CreateVersion
            };

            // DateTime.MinValue counts as an unset time. If either value is set, all three hidden
            // properties are written, so an unset one goes in as null or MinValue.
            if (ModifiedBy != null || ModifiedTime > DateTime.MinValue) {
                SetModifiedPropertyDelegate(parameters, ModifiedBy);
                SetModifiedTimeDelegate(parameters, ModifiedTime);
                SetIsMigrateDelegate(parameters, true);
            }

            return parameters;
        }

        /// <summary>
        /// Built once in static initialisation and shared by all instances.
        /// </summary>
        private static readonly Action<SPFileSaveBinaryParameters, SPUser> SetModifiedPropertyDelegate = GetPropertySetter<SPUser>("ModifiedBy");
        private static readonly Action<SPFileSaveBinaryParameters, DateTime> SetModifiedTimeDelegate = GetPropertySetter<DateTime>("TimeLastModified");
        private static readonly Action<SPFileSaveBinaryParameters, bool> SetIsMigrateDelegate = GetPropertySetter<bool>("IsMigrate");

        /// <summary>
        /// This SharePoint feature is not available. We need to set the setter using Reflection
        /// </summary>
        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030202:DoNotUseReflectionToAccessSharePointAPI",
            Justification = "Needed to set the properties ModifiedBy and TimeLastModified when moving a file version")]
        private static Action<SPFileSaveBinaryParameters, T> GetPropertySetter<T>(string name) {
            // Searches only non-public instance properties with the given name.
            var setValueProperty = typeof(SPFileSaveBinaryParameters).GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var setter = (Action<SPFileSaveBinaryParameters, T>)Delegate.CreateDelegate(typeof(Action<SPFileSaveBinaryParameters, T>), setValueProperty.SetMethod);
            // The typed delegate is wrapped in a lambda that calls it through DynamicInvoke with
            // the target object and the value.
            return (obj, value) => setter.DynamicInvoke(obj, value);
        }
    }
}
