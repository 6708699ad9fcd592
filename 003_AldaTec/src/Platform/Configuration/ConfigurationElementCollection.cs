/*
 * Holds configuration elements of type T in an ordered list and exposes them as an ICollection<T>
 * that can be frozen. Add, Remove and Clear check the frozen state and raise a specific Before
 * event and then OnBeforeAnyChange. They then change the list and each item's parent link, and
 * finally raise the matching After event and OnAfterAnyChange; SupressEvents skips all of these
 * events. The typed enumerator listens to OnAfterAnyChange and refuses to continue once a change
 * is reported, and freezing the collection freezes each contained element.
 */
namespace AldaTec.Platform.Configuration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Permissions;

    using AldaTec.Collections.Generic;
    using AldaTec.ComponentModel;

    [Serializable]
    public class ConfigurationElementCollection<T> : ConfigurationElement, ICollection<T>
        where T : ConfigurationElement
    {
        #region Fields

        /// <summary>
        /// Stored as ConfigurationElement rather than T; readers cast back with (T) or as T.
        /// </summary>
        readonly List<ConfigurationElement> _list;

        bool _suppressEvents;

        #endregion

        #region Public constructors

        protected ConfigurationElementCollection()
        {
            _list = new List<ConfigurationElement>();
        }

        protected ConfigurationElementCollection(ConfigurationElement parent)
            : base(parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _list = new List<ConfigurationElement>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// While this is true, Add, Remove and Clear change the list silently, so the typed
        /// enumerator cannot notice those changes either.
        /// </summary>
        public bool SupressEvents
        {
            get
            {
                return _suppressEvents;
            }

            set
            {
                _suppressEvents = value;
            }
        }

        #endregion

        #region Events

        public event CollectionChangedEventHandler<T> OnBeforeAnyChange;

        public event CollectionChangedEventHandler<T> OnAfterAnyChange;

        public event CollectionChangedEventHandler<T> OnBeforeAdd;

        public event CollectionChangedEventHandler<T> OnAfterAdd;

        public event CollectionChangedEventHandler<T> OnBeforeRemove;

        public event CollectionChangedEventHandler<T> OnAfterRemove;

        public event CollectionChangedEventHandler<T> OnBeforeClear;

        public event CollectionChangedEventHandler<T> OnAfterClear;

        #endregion

        #region Public methods

        /// <summary>
        /// Freezing cascades to each element currently in the list.
        /// </summary>
        protected override void OnFreeze()
        {
            foreach (T c in _list)
            {
                c.Freeze();
            }
        }

        public void Insert(T item)
        {
            // Puts the item at index 0, ahead of all existing elements. Unlike Add, it raises no
            // change events and sets no parent link.
            _list.Insert(0, item);
        }

        public void Sort()
        {
            FailIfFrozen();
            // Without a comparer, List.Sort uses Comparer<ConfigurationElement>.Default, which
            // needs the elements to implement IComparable, otherwise it throws
            // InvalidOperationException.
            _list.Sort();
        }

        public void Sort(IComparer<ConfigurationElement> comparer)
        {
            FailIfFrozen();
            _list.Sort(comparer);
        }

        #endregion

        #region ICollection<T> Members

        public bool IsReadOnly
        {
            get
            {
                return IsFrozen;
            }
        }

        [Mutating]
        public void Add(T item)
        {
            FailIfFrozen();
            // Order for each add: OnBeforeAdd, OnBeforeAnyChange, the insert and parent link,
            // OnAfterAdd, then OnAfterAnyChange. A handler that throws in the Before phase stops
            // the item from being added.
            if (!_suppressEvents)
            {
                if (OnBeforeAdd != null)
                {
                    OnBeforeAdd(this, new CollectionChangedEventArgs<T>(item));
                }

                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new CollectionChangedEventArgs<T>(item));
                }
            }

            _list.Add(item);
            // The item records this collection as its parent; Remove and Clear reset that link to
            // null.
            item.SetParentInternal(this);

            if (!_suppressEvents)
            {
                if (OnAfterAdd != null)
                {
                    OnAfterAdd(this, new CollectionChangedEventArgs<T>(item));
                }

                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new CollectionChangedEventArgs<T>(item));
                }
            }
        }

        [Mutating]
        public void AddRange(ICollection<T> items)
        {
            // Each item goes through Add, so the events fire once per item; if one Add throws, the
            // items before it stay added.
            foreach (T item in items)
            {
                Add(item);
            }
        }

        [Mutating]
        public void Clear()
        {
            FailIfFrozen();

            if (!_suppressEvents)
            {
                if (OnBeforeClear != null)
                {
                    // Clear passes null event arguments, so handlers on OnBeforeAnyChange or
                    // OnAfterAnyChange must accept a null args object.
                    OnBeforeClear(this, null);
                }

                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, null);
                }
            }

            // This loop uses the typed enumerator. It finishes before the After events fire, so
            // its own change check does not trip.
            foreach (T item in this)
            {
                item.SetParentInternal(null);
            }

            _list.Clear();

            if (!_suppressEvents)
            {
                if (OnAfterClear != null)
                {
                    OnAfterClear(this, null);
                }

                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, null);
                }
            }
        }

        [NonMutating]
        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        [NonMutating]
        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        [Mutating]
        public bool Remove(T item)
        {
            FailIfFrozen();

            if (!_suppressEvents)
            {
                if (OnBeforeRemove != null)
                {
                    OnBeforeRemove(this, new CollectionChangedEventArgs<T>(item));
                }

                if (OnBeforeAnyChange != null)
                {
                    OnBeforeAnyChange(this, new CollectionChangedEventArgs<T>(item));
                }
            }

            // Only an item that is actually in the list loses its parent link. The Before and
            // After events still fire when the item is absent and the method returns false.
            bool retval = _list.Contains(item);
            if (retval)
            {
                item.SetParentInternal(null);
            }

            _list.Remove(item);

            if (!_suppressEvents)
            {
                if (OnAfterRemove != null)
                {
                    OnAfterRemove(this, new CollectionChangedEventArgs<T>(item));
                }

                if (OnAfterAnyChange != null)
                {
                    OnAfterAnyChange(this, new CollectionChangedEventArgs<T>(item));
                }
            }

            return retval;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path returns the List enumerator, whose version check detects any
            // list change, including changes made with events suppressed.
            return _list.GetEnumerator();
        }

        #endregion

        #region Equals and GetHashCode implementation

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ConfigurationElementCollection<T> other = obj as ConfigurationElementCollection<T>;
            if (other == null)
            {
                return false;
            }

            if (Count != other.Count)
            {
                return false;
            }

            // Elements are compared in order: [a, b] and [b, a] are not equal, while two null
            // entries at the same index count as equal.
            for (int i = 0; i < Count; i++)
            {
                T thisItem = (T)_list[i];
                T otherItem = (T)other._list[i];
                if (thisItem != null || otherItem != null)
                {
                    if (thisItem == null || otherItem == null)
                    {
                        return false;
                    }

                    if (!thisItem.Equals(otherItem))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Starts from Count and XORs in each non-null element hash, so order does not affect
            // it. Example: two elements hashing to 5 and 3 give 2 ^ 5 ^ 3 = 4.
            int hash = Count;

            for (int i = 0; i < Count; i++)
            {
                if (_list[i] != null)
                {
                    hash ^= _list[i].GetHashCode();
                }
            }

            return hash;
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Reads the live list by index and relies on its OnAfterAnyChange subscription to detect
        /// changes.
        /// </summary>
        private sealed class Enumerator : IEnumerator<T>
        {
            #region Fields

            private readonly ConfigurationElementCollection<T> _owner;

            /// <summary>
            /// Kept in a field so that Dispose and the finalizer unsubscribe the same delegate the
            /// constructor added.
            /// </summary>
            private readonly CollectionChangedEventHandler<T> _onItemChanged;

            private bool _modified;

            private int _index = -1;

            #endregion

            #region Construction

            internal Enumerator(ConfigurationElementCollection<T> owner)
            {
                _owner = owner;

                _onItemChanged = OnItemChanged;
                _owner.OnAfterAnyChange += _onItemChanged;
            }

            #endregion

            #region Private methods

            private void OnItemChanged(object sender, CollectionChangedEventArgs<T> e)
            {
                _modified = true;
            }

            #endregion

            #region Finalize

            ~Enumerator()
            {
                _owner.OnAfterAnyChange -= _onItemChanged;
            }

            #endregion

            #region IEnumerator<T> Members

            public T Current
            {
                get
                {
                    // Before the first MoveNext, _index is -1 and the List indexer throws
                    // ArgumentOutOfRangeException; an element that is not a T reads as null.
                    return _owner._list[_index] as T;
                }
            }

            #endregion
            
            #region IDisposable Members

            public void Dispose()
            {
                _owner.OnAfterAnyChange -= _onItemChanged;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get
                {
                    return _owner._list[_index] as T;
                }
            }

            public bool MoveNext()
            {
                // Once a change has been reported, MoveNext and Reset both throw, and _modified is
                // never cleared.
                if (_modified)
                {
                    throw new InvalidOperationException();
                }

                // Count is read on each call. Example: with 2 elements, _index goes from -1 to 0
                // and from 0 to 1 (both true); then 1 is not below 1, so the call returns false.
                if (_index < _owner.Count - 1)
                {
                    _index++;
                    return true;
                }

                return false;
            }

            public void Reset()
            {
                if (_modified)
                {
                    throw new InvalidOperationException();
                }

                _index = -1;
            }

            #endregion
        }

        #endregion
    }
}
