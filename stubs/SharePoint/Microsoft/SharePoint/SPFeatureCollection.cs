// Stand-in for SharePoint Server 2013: the features activated on a farm, web application, site collection or web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>Add activates a feature (calling its receiver's FeatureActivated), Remove deactivates it (FeatureDeactivating first).</summary>
    public sealed class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly object parent;
        private readonly Func<List<Guid>> ids;
        private readonly Action<Action<List<Guid>>> change;

        /// <summary>Features stored in a persisted object's list (farm or web application); a change is stored on the object as the farm holds it now, not on the caller's earlier copy.</summary>
        internal SPFeatureCollection(SPPersistedObject parent, Func<SPPersistedObject, List<Guid>> ids)
        {
            this.parent = parent;
            this.ids = () => ids(parent);
            this.change = edit =>
            {
                SPPersistedObject stored = SPPersistedObject.Materialize(parent.Id) ?? parent;
                edit(ids(parent));
                edit(ids(stored));
                stored.Update(true);
            };
        }

        /// <summary>Features stored in content (site collection or web): read and changed through the given delegates.</summary>
        internal SPFeatureCollection(object parent, Func<List<Guid>> ids, Action<Action<List<Guid>>> change)
        {
            this.parent = parent;
            this.ids = ids;
            this.change = change;
        }

        public int Count
        {
            get { return this.ids().Count; }
        }

        public SPFeature this[Guid featureId]
        {
            get { return this.ids().Contains(featureId) ? new SPFeature(featureId, this.parent) : null; }
        }

        public SPFeature Add(Guid featureId)
        {
            return this.Add(featureId, false);
        }

        /// <summary>
        /// Unlike SharePoint, which also refuses a definition whose scope does not match this
        /// collection's, checks the feature's dependencies and provisions its element manifests,
        /// this stub only records the ID, stores the definition's version and calls the receiver's
        /// FeatureActivated.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
            if (definition == null)
            {
                throw new SPException("Feature with Id '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            }

            if (this.ids().Contains(featureId) && !force)
            {
                throw new SPException("Feature '" + definition.DisplayName + "' (ID: " + featureId + ") is already activated at this scope.");
            }

            this.change(list =>
            {
                if (!list.Contains(featureId))
                {
                    list.Add(featureId);
                }
            });
            SPFeature feature = new SPFeature(featureId, this.parent);
            feature.SetVersion(definition.Version);
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureActivated(new SPFeatureReceiverProperties(definition, feature));
            }

            return feature;
        }

        public void Remove(Guid featureId)
        {
            this.Remove(featureId, false);
        }

        public void Remove(Guid featureId, bool force)
        {
            if (!this.ids().Contains(featureId))
            {
                if (force)
                {
                    return;
                }

                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            }

            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
            SPFeatureReceiver receiver = definition == null ? null : definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties(definition, new SPFeature(featureId, this.parent)));
            }

            this.change(list => list.Remove(featureId));
        }

        public IEnumerator<SPFeature> GetEnumerator()
        {
            return this.ids().ToList().Select(id => new SPFeature(id, this.parent)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
