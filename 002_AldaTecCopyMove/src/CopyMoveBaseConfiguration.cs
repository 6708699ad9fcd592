/*
 * Keeps the enabled actions as a nullable flags value, where null means not set and None means set
 * to no actions. The settings constructor builds the flags from four settings switches,
 * EnableAction adds or clears one flag, and Merge takes another configuration's value only when it
 * is set. Equals and GetHashCode compare just that value, so subclasses chain their own checks
 * onto them.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    [XmlType(TypeName = "CopyMoveBaseSettings")]
    [DataContract(Namespace = "http://www.vendor.example/copymove")]
    public abstract class CopyMoveBaseConfiguration : CopyMoveElement
    {
        protected CopyMoveBaseConfiguration()
        {
        }

        protected CopyMoveBaseConfiguration(CopyMoveSettings settings)
        {
            // Starts from None rather than null, so a configuration built from settings counts as
            // set even when every switch is off.
            EnabledActions = CopyMoveOperation.None;

            if (settings.CopyActionEnabled)
            {
                EnabledActions |= CopyMoveOperation.Copy;
            }
            if (settings.MoveActionEnabled)
            {
                EnabledActions |= CopyMoveOperation.Move;
            }
            if (settings.ExportActionEnabled)
            {
                EnabledActions |= CopyMoveOperation.Export;
            }
            if (settings.ImportActionEnabled)
            {
                EnabledActions |= CopyMoveOperation.Import;
            }
        }

        /// <summary>
        /// Determines whether to enable copy and move actions
        /// </summary>
        [DataMember(Order = 1)]
        public CopyMoveOperation? EnabledActions
        {
            get;
            set;
        }

        public void EnableAction(CopyMoveOperation action, bool enable)
        {
            if (enable)
            {
                // An unset value is treated as None, so enabling Copy on null gives exactly Copy.
                EnabledActions = (EnabledActions ?? CopyMoveOperation.None) | action;
            }
            else
            {
                // The lifted operator keeps null as null, so clearing a flag on an unset value
                // leaves it unset.
                EnabledActions &= ~action;
            }
        }

        /// <summary>
        /// Replaces the values of this configuration with those set in a different one
        /// </summary>
        public virtual void Merge(CopyMoveListConfiguration other)
        {
            if (other.EnabledActions.HasValue)
            {
                EnabledActions = other.EnabledActions;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var other = obj as CopyMoveBaseConfiguration;
            if (other == null)
            {
                return false;
            }

            // Nullable equality: two unset values match, but unset and None do not.
            if (!EnabledActions.Equals(other.EnabledActions))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;

            if (EnabledActions.HasValue)
            {
                hash = EnabledActions.GetHashCode();
            }

            return hash;
        }
    }
}
