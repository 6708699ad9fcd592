using System;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Provides data for the BRIRERELDeployment.OnProgress event, and any Deploy event handlers assigned using AddOnProgress.
    /// </summary>
    public sealed class BRIRERELDeploymentEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed for the whole Deploy run, so handlers can compute progress as processed divided by
        /// total.
        /// </summary>
        private readonly int _objectsTotal;
        private readonly int _objectsProcessed;

        /// <summary>
        /// Both counts are stored unchecked; callers are expected to pass a processed count between
        /// zero and the total.
        /// </summary>
        internal BRIRERELDeploymentEventArgs(int objectsTotal, int objectsProcessed)
        {
            _objectsTotal = objectsTotal;
            _objectsProcessed = objectsProcessed;            
        }

        /// <summary>
        /// Gets the total number of objects that will be processed over the lifetime of the Deploy method.
        /// </summary>
        public int ObjectsTotal { get { return _objectsTotal; } }

        /// <summary>
        /// Gets the number of objects that have already been completely processed.
        /// </summary>
        public int ObjectsProcessed { get { return _objectsProcessed; } }

    }
}
