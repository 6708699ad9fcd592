using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
    /// <summary>
    /// The list notifier decorator provides notification when a change in
    /// the wrappee list occurs using the anonymous delegation event paradigm.
    /// </summary>
    /// <typeparam name="T">Type to use as generic value.</typeparam>
    public class ListNotifier<T> : IList<T>
    {
        /// <summary>
        /// Creates a list notifier decorator.
        /// </summary>
        /// <param name="list">Genric list to wrap.</param>
        public ListNotifier(IList<T> list)
        {
            // The wrapped list is not checked for null. Direct changes to it bypass all events.
            this.wrappee = list;
        }

        /// <summary>
        /// Supresses event notifications if set to true. If set to false, event 
        /// notifications will be re-enabled.
        /// </summary>
        public bool SupressEvents
        {
            get
            {
                return this.supressEvents;
            }
            set
            {
                this.supressEvents = value;
            }
        }

        /// <summary>
        /// Occurs before an item is added to the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnBeforeAdd;
        /// <summary>
        /// Occurs after an item has been added to the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnAfterAdd;
        /// <summary>
        /// Occurs before an item is inserted into the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnBeforeInsert;
        /// <summary>
        /// Occurs after an item has been inserted into the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnAfterInsert;
        /// <summary>
        /// Occurs before an item is removed from the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnBeforeRemove;
        /// <summary>
        /// Occurs after an item has been removed from the list.
        /// </summary>
        public event ListChangedEventHandler<T> OnAfterRemove;
        /// <summary>
        /// Occurs before the list is cleared.
        /// </summary>
        public event ListChangedEventHandler<T> OnBeforeClear;
        /// <summary>
        /// Occurs after the list has been cleared.
        /// </summary>
        public event ListChangedEventHandler<T> OnAfterClear;
        /// <summary>
        /// Occurs before the list is changed.
        /// </summary>
        public event ListChangedEventHandler<T> OnBeforeAnyChange;
        /// <summary>
        /// Occurs after the list has been changes.
        /// </summary>
        public event ListChangedEventHandler<T> OnAfterAnyChange;

        #region IList<T> Members

        /// <summary>
        /// Determines the index of a specific item in the list.
        /// </summary>
        /// <param name="item">The item to locate in the list.</param>
        /// <returns>
        /// The index of the item if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(T item)
        {
            return wrappee.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the list at the specified index.
        /// Raises OnBeforeInsert and OnAfterInsert unless events are supressed.
        /// </summary>
        /// <param name="index">The index to insert item to.</param>
        /// <param name="item">The item to insert into the list.</param>
        public void Insert(int index, T item)
        {
            // Each Before event fires ahead of the change and each After event follows it. An
            // exception thrown by a Before handler prevents the change.
            if (!SupressEvents)
            {
                if (OnBeforeInsert != null)
                {
                    OnBeforeInsert(this, new ListChangedEventArgs<T>(index, item));
                }
                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new ListChangedEventArgs<T>(index, item));
                }
            }
            // If the insert throws, the Before events have already fired but no After events
            // follow.
            wrappee.Insert(index, item);
            if (!SupressEvents)
            {
                if (OnAfterInsert != null)
                {
                    OnAfterInsert(this, new ListChangedEventArgs<T>(index, item));
                }
                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new ListChangedEventArgs<T>(index, item));
                }
            }
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// Raises OnBeforeRemove and OnAfterRemove unless events are supressed.
        /// </summary>
        /// <param name="index">The index of item to remove.</param>
        public void RemoveAt(int index)
        {
            // Removal by index passes default(T) as the item, because the removed value is not
            // read first.
            if (!SupressEvents)
            {
                if (OnBeforeRemove != null)
                {
                    OnBeforeRemove(this, new ListChangedEventArgs<T>(index, default(T)));
                }
                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new ListChangedEventArgs<T>(index, default(T)));
                }
            }
            wrappee.RemoveAt(index);
            if (!SupressEvents)
            {
                if (OnAfterRemove != null)
                {
                    OnAfterRemove(this, new ListChangedEventArgs<T>(index, default(T)));
                }
                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new ListChangedEventArgs<T>(index, default(T)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return wrappee[index];
            }
            set
            {
                // Replacing an element raises only the AnyChange events, with default(T) in place
                // of either the old or the new value.
                if (!SupressEvents)
                {
                    if (OnBeforeAnyChange != null)
                    {
                        OnBeforeAnyChange(this, new ListChangedEventArgs<T>(index, default(T)));
                    }
                }
                wrappee[index] = value;
                if (!SupressEvents)
                {
                    if (OnAfterAnyChange != null)
                    {
                        OnAfterAnyChange(this, new ListChangedEventArgs<T>(index, default(T)));
                    }
                }
            }
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the list.
        /// Raises OnBeforeAdd and OnAfterAdd unless events are supressed.
        /// </summary>
        /// <param name="item">The item to add to the list.</param>
        public void Add(T item)
        {
            // Add passes index -1, because the position is not known before the add.
            if (!SupressEvents)
            {
                if (OnBeforeAdd != null)
                {
                    OnBeforeAdd(this, new ListChangedEventArgs<T>(-1, item));
                }
                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new ListChangedEventArgs<T>(-1, item));
                }
            }
            wrappee.Add(item);
            if (!SupressEvents)
            {
                if (OnAfterAdd != null)
                {
                    OnAfterAdd(this, new ListChangedEventArgs<T>(-1, item));
                }
                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new ListChangedEventArgs<T>(-1, item));
                }
            }
        }

        /// <summary>
        /// Removes all items from the list.
        /// Raises OnBeforeClear and OnAfterClear unless events are supressed.
        /// </summary>
        public void Clear()
        {
            // Clear passes an argument with index -1 and default(T).
            if (!SupressEvents)
            {
                if (OnBeforeClear != null)
                {
                    OnBeforeClear(this, new ListChangedEventArgs<T>());
                }
                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new ListChangedEventArgs<T>());
                }
            }
            wrappee.Clear();
            if (!SupressEvents)
            {
                if (OnAfterClear != null)
                {
                    OnAfterClear(this, new ListChangedEventArgs<T>());
                }
                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new ListChangedEventArgs<T>());
                }
            }
        }

        /// <summary>
        /// Determines whether the list contains a specific value.
        /// </summary>
        /// <param name="item">The item to determine whether it is contained.</param>
        /// <returns>
        /// true if the item is found in the list; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return wrappee.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the list to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from System.Collections.ICollection. The System.Array must have zero-based indexing.</param>
        /// <param name="arrayIndex">arrayIndex The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            wrappee.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the list.
        /// </summary>
        public int Count
        {
            get
            {
                return wrappee.Count;
            }
        }

        /// <summary>
        /// Gets whether the list is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return wrappee.IsReadOnly;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the list.
        /// Raises OnBeforeRemove and OnAfterRemove unless events are supressed.
        /// </summary>
        /// <param name="item">The object to remove from the list.</param>
        /// <returns>
        /// True if item was removed from the list
        /// </returns>
        public bool Remove(T item)
        {
            // The Remove events fire even when the item is absent and nothing is removed. Handlers
            // must check the returned result themselves.
            if (!SupressEvents)
            {
                if (OnBeforeRemove != null)
                {
                    OnBeforeRemove(this, new ListChangedEventArgs<T>(-1, item));
                }
                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new ListChangedEventArgs<T>(-1, item));
                }
            }
            // The result is kept so that the After events still run before the return.
            bool result = wrappee.Remove(item);
            if (!SupressEvents)
            {
                if (OnAfterRemove != null)
                {
                    OnAfterRemove(this, new ListChangedEventArgs<T>(-1, item));
                }
                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new ListChangedEventArgs<T>(-1, item));
                }
            }
            return result;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that can iterate through the list.
        /// </summary>
        /// <returns>
        /// An enumerator for the list.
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
        /// Wrapped list.
        /// </summary>
        protected readonly IList<T> wrappee;

        /// <summary>
        /// Suppression applies to every event in this class and is off by default.
        /// </summary>
        private bool supressEvents = false;
    }

    /// <summary>
    /// Event arguments for notification events.
    /// </summary>
    /// <typeparam name="T">Type of wrapped IList T.</typeparam>
    public class ListChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Instantiates empty an event argument instance.
        /// </summary>
        public ListChangedEventArgs()
        {
            // Index -1 means no position applies. The index is stored but no property exposes it.
            this.item = default(T);
            this.index = -1;
        }

        /// <summary>
        /// Instantiates an event argument instance that contains the index
        /// of the item at which the event occured.
        /// </summary>
        /// <param name="index">Index on which the event occurres</param>
        public ListChangedEventArgs(int index)
        {
            this.index = index;
            this.item = default(T);
        }

        /// <summary>
        /// Instantiates an event argument instance that contains the
        /// item at which the event occured.
        /// </summary>
        /// <param name="item">Value of the item on which the event occurres</param>
        public ListChangedEventArgs(T item)
        {
            this.index = -1;
            this.item = item;
        }

        /// <summary>
        /// Instantiates an event argument instance that contains the index and value
        /// of the item at which the event occured.
        /// </summary>
        /// <param name="index">Index on which the event occurres</param>
        /// <param name="item">Value of the item on which the event occurres</param>
        public ListChangedEventArgs(int index, T item)
        {
            this.index = index;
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

        private readonly int index;
        private readonly T item;
    }
}
