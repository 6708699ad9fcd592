/*
 * Collects the field values of one list item version. Values are added from a field id, name and
 * value triple and looked up by field name through a case-insensitive linear search.
 */
namespace AldaTec.Platform.Deployment.Model {
    using Microsoft.SharePoint;
    using System;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [Serializable()]
    public class BRIRERELFieldValueElementCollection : DeploymentElementCollection<BRIRERELFieldValueElement> {

        /// <remarks/>
        internal BRIRERELFieldValueElementCollection() { }

        /// <remarks/>
        internal BRIRERELFieldValueElementCollection(BRIRERELListItemVersionElement owner) :
            base(owner) {
        }

        /// <remarks/>
        public void Add(Guid fieldId, string name, object value) {
            this.Add(new BRIRERELFieldValueElement(fieldId, name, value));
        }

        /// <remarks/>
        public bool Contains(string name) {
            return (null != this[name]);
        }

        /// <remarks/>
        public BRIRERELFieldValueElement this[string name] {
            get {
                // Scans in collection order with an ordinal case-insensitive match, so "Title"
                // finds an entry named "TITLE". With duplicate names the first one wins, and when
                // nothing matches the result is null, which Contains relies on.
                foreach(BRIRERELFieldValueElement fieldValue in this) {
                    if(fieldValue.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                        return fieldValue;
                    }
                }
                return null;
            }
        }
    }
}
