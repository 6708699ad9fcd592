using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
    /// <summary>
    /// The collection notifier decorator provides notification when a change in
    /// the wrappee collection occurs using the anonymous delegation event paradigm.
    /// </summary>
    /// <typeparam name="T">Type to use as generic value.</typeparam>
    public class CollectionNotifier<T> : ICollection<T>
    {
        /// <summary>
        /// Creates a collection notifier decorator.
        /// </summary>
        /// <param name="collection">Genric collection to wrap.</param>
        public CollectionNotifier(ICollection<T> collection)
        {
            // The wrapped collection is not checked for null. Changes made to it directly raise no
            // events.
            this.wrappee = collection;
        }
    
        /// <summary>
        /// Occurs before an item is added to the collection.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnBeforeAdd;
        /// <summary>
        /// Occurs after an item has been added to the collection.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnAfterAdd;
        /// <summary>
        /// Occurs before an item is removed in the collection.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnBeforeRemove;
        /// <summary>
        /// Occurs after an item has been removed in the collection.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnAfterRemove;
        /// <summary>
        /// Occurs before the collection is cleared.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnBeforeClear;
        /// <summary>
        /// Occurs after the collection has been cleared.
        /// </summary>
        public event CollectionChangedEventHandler<T> OnAfterClear;

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the collection.
        /// Raises OnBeforeAdd and OnAfterAdd.
        /// </summary>
        /// <param name="item">The item to add to the collection.</param>
        public void Add(T item)
        {
            // Before runs ahead of the change, so a handler that throws prevents the add.
            if (OnBeforeAdd != null)
            {
                OnBeforeAdd(this, new CollectionChangedEventArgs<T>(item));
            }
            wrappee.Add(item);
            if (OnAfterAdd != null)
            {
                OnAfterAdd(this, new CollectionChangedEventArgs<T>(item));
            }
        }

        /// <summary>
        /// Removes all items from the collection.
        /// Raises OnBeforeClear and OnAfterClear.
        /// </summary>
        public void Clear()
        {
            if (OnBeforeClear != null)
            {
                // The Clear events receive a null argument, so handlers must not read Item from
                // it.
                OnBeforeClear(this, null);
            }
            wrappee.Clear();
            if (OnAfterClear != null)
            {
                OnAfterClear(this, null);
            }
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="item">The item to determine whether it is contained.</param>
        /// <returns>
        /// true if the item is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return wrappee.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from System.Collections.ICollection. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">arrayIndex The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            wrappee.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return wrappee.Count;
            }
        }

        /// <summary>
        /// Gets whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return wrappee.IsReadOnly;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// Raises OnBeforeRemove and OnAfterRemove.
        /// </summary>
        /// <param name="item">The object to remove from the collection.</param>
        /// <returns>
        /// True if item was removed from the collection
        /// </returns>
        public bool Remove(T item)
        {
            // Both Remove events fire even when the item is absent; only the returned result shows
            // whether anything was removed.
            if (OnBeforeRemove != null)
            {
                OnBeforeRemove(this, new CollectionChangedEventArgs<T>(item));
            }
            bool result = wrappee.Remove(item);
            if (OnAfterRemove != null)
            {
                OnAfterRemove(this, new CollectionChangedEventArgs<T>(item));
            }
            return result;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>
        /// A Enumerator for the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return wrappee.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return wrappee.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Wrapped collection.
        /// </summary>
        protected readonly ICollection<T> wrappee;
    }

    /// <summary>
    /// Event parameters for notification events.
    /// </summary>
    /// <typeparam name="T">Type of wrapped ICollection T.</typeparam>
    public class CollectionChangedEventArgs<T>
    {
        /// <summary>
        /// Instantiates an event argument instance that contains the 
        /// item to be added or removed at which the event occured.
        /// </summary>
        /// <param name="item">Item at which the event occurres</param>
        public CollectionChangedEventArgs(T item)
        {
            this.item = item;
        }

        /// <summary>
        /// Gets the item for which this event occurres.
        /// </summary>
        public T Item
        {
            get
            {
                return this.item;
            }
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        private readonly T item;
    }
}
