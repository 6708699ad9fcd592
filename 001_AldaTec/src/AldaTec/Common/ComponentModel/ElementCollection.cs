using System;
using System.Collections;
using System.Collections.Generic;

using AldaTec.Collections.Generic;

namespace AldaTec.ComponentModel
{
	/// <summary>
	/// Base <see cref="IElement" /> collection.
	/// </summary>
	[Serializable]
	public class ElementCollection<T> : Element, ICollection<T> where T : Element
	{
		/// <summary>
		/// Holds items as Element rather than T, so every typed read casts back to T; only Add and
		/// the indexer setter put items in, and both take T.
		/// </summary>
		private readonly List<Element> internalList;
		private bool supressEvents;

		#region Events

		private CollectionChangedEventHandler<T> onBeforeAnyChange;
		public event CollectionChangedEventHandler<T> OnBeforeAnyChange {
			add { this.onBeforeAnyChange += value; }
			remove { this.onBeforeAnyChange -= value; } 
		}

		private CollectionChangedEventHandler<T> onAfterAnyChange;
		public event CollectionChangedEventHandler<T> OnAfterAnyChange {
			add { this.onAfterAnyChange += value; }
			remove { this.onAfterAnyChange -= value; } 
		}

		private CollectionChangedEventHandler<T> onBeforeAdd;
		public event CollectionChangedEventHandler<T> OnBeforeAdd {
			add { this.onBeforeAdd += value; }
			remove { this.onBeforeAdd -= value; } 
		}

		private CollectionChangedEventHandler<T> onAfterAdd;
		public event CollectionChangedEventHandler<T> OnAfterAdd {
			add { this.onAfterAdd += value; }
			remove { this.onAfterAdd -= value; } 
		}

		private CollectionChangedEventHandler<T> onBeforeRemove;
		public event CollectionChangedEventHandler<T> OnBeforeRemove {
			add { this.onBeforeRemove += value; }
			remove { this.onBeforeRemove -= value; } 
		}

		private CollectionChangedEventHandler<T> onAfterRemove;
		public event CollectionChangedEventHandler<T> OnAfterRemove {
			add { this.onAfterRemove += value; }
			remove { this.onAfterRemove -= value; } 
		}

		private CollectionChangedEventHandler<T> onBeforeClear;
		public event CollectionChangedEventHandler<T> OnBeforeClear {
			add { this.onBeforeClear += value; }
			remove { this.onBeforeClear -= value; } 
		}

		private CollectionChangedEventHandler<T> onAfterClear;
		public event CollectionChangedEventHandler<T> OnAfterClear {
			add { this.onAfterClear += value; }
			remove { this.onAfterClear -= value; } 
		}

		#endregion
		
		/// <summary>
		/// Default protected constructor.
		/// </summary>
		protected internal ElementCollection(): base() {
			this.internalList = new List<Element>();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ElementCollection"/> class with a given capacity.
		/// </summary>
		/// <param name="capacity">Number of collection items.</param>
		protected internal ElementCollection(int capacity) : base() {
			this.internalList = new List<Element>(capacity);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ElementCollection"/> class.
		/// </summary>
		/// <param name="parent">Parent element.</param>
		protected internal ElementCollection(Element parent) : base(parent) {
			this.internalList = new List<Element>();
		}

		#region ICollection<T> Members
		/// <summary>
		/// Adds an element to the current collection.
		/// </summary>
		/// <param name="item">The element to add.</param>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="item"/> parameter is <c>null</c>.</exception>
		/// <exception cref="FrozenElementException">Thrown when attempting to modify an elements state after it has been frozen.</exception>
		[Mutating]
		public void Add(T item) {
			// Runs before any event so a frozen collection raises no Before events for a change
			// that will never happen.
			this.FailIfFrozen();
			if (!this.supressEvents) {
				if (this.onBeforeAdd != null) {
					this.onBeforeAdd(this, new CollectionChangedEventArgs<T>(item));
				}
				if (this.onBeforeAnyChange != null) {
					this.onBeforeAnyChange(this, new CollectionChangedEventArgs<T>(item));
				}
			}

			// The item is in the list before AttachParent runs, so an After handler sees both the
			// new count and the new parent.
			this.internalList.Add(item);
			item.AttachParent(this);

			if (!this.supressEvents) {
				if (this.onAfterAdd != null) {
					this.onAfterAdd(this, new CollectionChangedEventArgs<T>(item));
				}
				if (this.onAfterAnyChange != null) {
					this.onAfterAnyChange(this, new CollectionChangedEventArgs<T>(item));
				}
			}
		}
		/// <summary>
		/// Clears all items in this collection.
		/// </summary>
		/// <exception cref="FrozenElementException">Thrown when attempting to modify an elements state after it has been frozen.</exception>
		[Mutating]
		public void Clear() {
			this.FailIfFrozen();
			if (!this.supressEvents) {
				if(this.onBeforeClear!=null) {
					// Clear, Reverse and the int indexer setter pass null (or an empty item) as
					// event args, so handlers must not assume args carries an item.
					this.onBeforeClear(this, null);
				}
				if(this.onBeforeAnyChange!=null) {
					this.onBeforeAnyChange(this,null);
				}	
			}

			// Runs through the change-safe enumerator, which is fine here because the list is only
			// cleared after the loop ends.
			foreach (T item in this) {
				item.AttachParent(null);
			}

			this.internalList.Clear();

			if (!this.supressEvents) {
				if (this.onAfterClear != null) {
					this.onAfterClear(this, null);
				}
				if (this.onAfterAnyChange != null) {
					this.onAfterAnyChange(this, null);
				}	
			}
		}
		/// <summary>
		/// Removes a given item from this collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <returns><c>true</c> if the element was removed from the list, <c>false</c> if not.</returns>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="item"/> parameter is <c>null</c>.</exception>
		/// <exception cref="FrozenElementException">Thrown when attempting to modify an elements state after it has been frozen.</exception>
		[Mutating]
		public bool Remove(T item) {
			this.FailIfFrozen();
			if (!this.supressEvents) {
				if (this.onBeforeRemove != null) {
					this.onBeforeRemove(this, new CollectionChangedEventArgs<T>(item));
				}
				if(this.onBeforeAnyChange!=null) {
					this.onBeforeAnyChange(this, new CollectionChangedEventArgs<T>(item));
				}
			}

			// The parent is detached only when the item was really present, so removing a stranger
			// never clears the parent of an item held by another collection.
			bool isInList = this.internalList.Contains(item);
			if (isInList) {
				item.AttachParent(null);
			}
			this.internalList.Remove(item);

			// After events fire even when nothing was removed; handlers that need to know must
			// check Contains themselves.
			if (!this.supressEvents) {
				if (this.onAfterRemove != null) {
					this.onAfterRemove(this, new CollectionChangedEventArgs<T>(item));
				}
				if(this.onAfterAnyChange!=null) {
					this.onAfterAnyChange(this, new CollectionChangedEventArgs<T>(item));
				}
			}

			return isInList;
		}

		/// <summary>
		/// Indicates if an element is contained in the list.
		/// </summary>
		/// <param name="item">The element to test for.</param>
		[NonMutating]
		public bool Contains(T item) {
			return this.internalList.Contains(item);
		}

		/// <summary>
		/// Copies the content of this list to an array.
		/// </summary>
		[NonMutating]
		public void CopyTo(T[] array, int arrayIndex) {
			this.internalList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the number of items in this collection.
		/// </summary>
		public int Count {
			get {
				return this.internalList.Count;
			}
		}

		/// <summary>
		/// Returns an <see cref="IEnumerator&lt;T&gt;"/> to iterate through the collection.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<T> GetEnumerator() {
			// Each enumerator subscribes to onAfterAnyChange until it is disposed; an enumerator
			// left undisposed stays referenced by the collection.
			return new ElementEnumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			// The non-generic path hands back the List enumerator, so it does not use the change
			// tracking of ElementEnumerator.
			return this.internalList.GetEnumerator();
		}

		/// <summary>
		/// Checks if the collection is read only (or frozen).
		/// </summary>
		public new bool IsReadOnly {
			get {
				// Hides the base IsReadOnly so that ICollection callers see a frozen collection as
				// read-only.
				return this.IsFrozen;
			}
		}

		/// <summary>
		/// Indicates wether the collection notifies events or not.
		/// </summary>
		public bool SupressEvents {
			get { return this.supressEvents; }
			// While true, no Before or After event fires, and so open ElementEnumerators are not
			// told about changes either.
			set { this.supressEvents = value; }
		}

		#endregion

		/// <summary>
		/// Checks if the collection contains an element with a given id.
		/// </summary>
		/// <param name="elementId">The target element id.</param>
		/// <returns><c>true</c> if contained, <c>false</c> if not.</returns>
		[NonMutating]
		public bool Contains(Guid elementId) {
			foreach (T item in this) {
				if (item.ElementId == elementId) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the element with the given element id (or <c>null</c> if not found).
		/// </summary>
		/// <param name="elementId">The target element id.</param>
		/// <returns>The element if found, <c>null</c> if not.</returns>
		public T this[Guid elementId] {
			get {
				foreach (Element item in this.internalList) {
					T res = (T)item;
					if (res.ElementId == elementId) {
						return res;
					}
				}
				return default(T);
			}
		}

		/// <summary>
		/// Replaces or gets the given element at the specified position.
		/// </summary>
		/// <param name="index">The specified position.</param>
		/// <returns>The element at the specified position.</returns>         
		public T this[int index] {
			get {
				// The as cast returns null instead of throwing if a stored element is not a T.
				return this.internalList[index] as T;
			}
			set {
				this.FailIfFrozen();
				// The replaced element keeps its parent; only the new value is attached here.
				if (!this.supressEvents && this.onBeforeAnyChange!=null) {
					this.onBeforeAnyChange(this, new CollectionChangedEventArgs<T>(default(T)));
				}

				this.internalList[index] = value;
				// A null value passes the list assignment and then throws here, after the list
				// slot has already changed.
				value.AttachParent(this);

				if (!this.supressEvents && this.onAfterAnyChange!=null) {
					this.onAfterAnyChange(this, new CollectionChangedEventArgs<T>(default(T)));
				}
			}
		}

		/// <summary>
		/// Removes the item with the given id.
		/// </summary>
		/// <param name="elementId">The id of the element to be removed from the list.</param>
		/// <returns><c>true</c> if the element was removed, <c>false</c> if not.</returns>
		[Mutating]
		public bool Remove(Guid elementId) {
			this.FailIfFrozen();

			T element = this[elementId];
			// Relies on short-circuiting so Remove(T) is never called with null when the id is not
			// found.
			return element != null && this.Remove(element);
		}

		/// <summary>
		/// Sorts the elements contained in this list with a comparer of the element type.
		/// </summary>
		/// <param name="comparer">The comparer.</param>
		public void Sort(IComparer<T> comparer) {
			this.FailIfFrozen();
			this.internalList.Sort((x, y) => comparer.Compare((T)x, (T)y));
		}

		/// <summary>
		/// Sorts the elements contained in this list.
		/// </summary>
		/// <param name="comparer">The <see cref="IComparer&lt;Element&gt;"/> to use.</param>
		public void Sort(IComparer<Element> comparer) {
			this.FailIfFrozen();
			// Sort raises no events, so open enumerators keep running across a reordering.
			this.internalList.Sort(comparer);
		}


		#region IElement Members

		#region Visitor pattern

		/// <summary>
		/// Accepts a visitor for the visitor pattern.
		/// </summary>
		/// <param name="visitor">The <see cref="IElementVisitor"/> to accept.</param>
		/// <param name="context">The context on which to operate.</param>
		public override void Accept(IElementVisitor visitor, object context) {
			foreach (Element item in this) {
				item.Accept(visitor, context);
			}
		}

		#endregion

		/// <summary>
		/// Upgrades the object to the current version.
		/// </summary>
		public override void Upgrade() {
			base.Upgrade();
			foreach (Element item in this.internalList) {
				T element = (T)item;
				element.Upgrade();
			}
		}

		/// <summary>
		/// Validates the object.
		/// </summary>
		public sealed override void Validate() {
			foreach (Element item in this.internalList) {
				T element = (T)item;
				element.Validate();
			}
		}
		#endregion

		/// <summary>
		/// Gets the index of the element with the given id.
		/// </summary>
		/// <param name="elementId">The target element id.</param>
		/// <returns>The index of the target element (or <c>-1</c> if not found).</returns>
		[NonMutating]
		public int IndexOf(Guid elementId) {
			for (int i = 0; i < this.internalList.Count; ++i) {
				if (this.internalList[i].ElementId == elementId) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets the index of the specified element.
		/// </summary>
		/// <param name="item">The element.</param>
		/// <returns>The index of the element (or <c>-1</c> if not found).</returns>
		[NonMutating]
		public int IndexOf(T item) {
			return this.internalList.IndexOf(item);
		}

		/// <summary>
		/// Adds a range of items of already properly typed to the collection.
		/// </summary>
		/// <param name="items"></param>
		[Mutating]
		public void AddRange(IEnumerable<T> items) {
			this.FailIfFrozen();
			// Each item goes through Add, so every item raises its own events; a failure partway
			// leaves the earlier items added.
			foreach (T item in items) {
				this.Add(item);
			}
		}

		/// <summary>
		/// Reverses the collection.
		/// </summary>
		[Mutating]
		public void Reverse() {
			this.FailIfFrozen();
			if (!this.supressEvents && this.onBeforeAnyChange != null) {
				this.onBeforeAnyChange(this, null);
			}
			this.internalList.Reverse();
			if (!this.supressEvents && this.onAfterAnyChange != null) {
				this.onAfterAnyChange(this, null);
			}
		}

		/// <summary>
		/// Reverses the collection inside a specified range of indexes.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="count"></param>
		[Mutating]
		public void Reverse(int index, int count) {
			this.FailIfFrozen();
			if (!this.supressEvents && this.onBeforeAnyChange != null) {
				this.onBeforeAnyChange(this, null);
			}
			this.internalList.Reverse(index, count);
			if (!this.supressEvents && this.onAfterAnyChange != null) {
				this.onAfterAnyChange(this, null);
			}
		}

		private sealed class ElementEnumerator : IEnumerator<T> {
			private readonly ElementCollection<T> parent;
			private readonly CollectionChangedEventHandler<T> collectionChangedEh;
			
			/// <summary>
			/// Starts at -1 so the first MoveNext moves to index 0.
			/// </summary>
			private int currentIndex = -1;
			private bool invalidBehaviorDetected;

			internal ElementEnumerator(ElementCollection<T> parent) {
				this.parent = parent;
				this.collectionChangedEh = new CollectionChangedEventHandler<T>(this.OnCollectionChange);

				// registering for collection changed events
				this.parent.onAfterAnyChange += this.collectionChangedEh;
			}

			private void OnCollectionChange(ICollection<T> sender, CollectionChangedEventArgs<T> args) {
				// Any After event counts, including Add and Remove made by this enumerator's own
				// loop body.
				this.invalidBehaviorDetected = true;
			}
			#region IEnumerator<T> Members

			public T Current {
				get {
					return this.parent[this.currentIndex];
				}
			}

			public void Dispose() {
				this.parent.onAfterAnyChange -= this.collectionChangedEh;
			}

			#endregion

			#region IEnumerator Members

			object System.Collections.IEnumerator.Current {
				get {
					return this.parent[this.currentIndex];
				}
			}

			public bool MoveNext() {
				if (this.invalidBehaviorDetected) {
					// Fails fast on the first MoveNext after a change instead of returning items
					// from a shifted list.
					throw new InvalidOperationException();
				}
				// Reads Count each time, so Count 3 yields indexes 0, 1, 2 and then false.
				if (this.currentIndex < this.parent.Count - 1) {
					++this.currentIndex;
					return true;
				}
				return false;
			}

			public void Reset() {
				if (this.invalidBehaviorDetected) {
					throw new InvalidOperationException();
				}
				this.currentIndex = -1;
			}

			#endregion
		}

		/// <summary>
		/// Freezes the object.
		/// </summary>
		protected override void OnFreeze() {
			foreach (Element item in this.internalList) {
				T element = (T)item;
				element.Freeze();
			}
		}
		/// <summary>
		/// Compares the object to another object.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns><c>true</c> if the objects are equal, <c>false</c> if not.</returns>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			ElementCollection<T> other = obj as ElementCollection<T>;
			if (other == null) {
				return false;
			}

			if (this.Count != other.Count) {
				return false;
			}
			
			bool result = true;
			for (int i = 0; i < this.Count; i++) {
				T left = this[i];
				T right = other[i];

				// Two null slots count as equal, while null against non-null ends the comparison
				// at once.
				if (left != null || right != null) {
					if (left == null || right == null) {
						return false;
					}
					result &= left.Equals(right);
				}
			}
			return result;
		}
		/// <summary>
		/// Gets the hash code for this object.
		/// </summary>
		/// <returns>The hash code for this object.</returns>
		public override int GetHashCode() {
			// Starts from Count and folds by 29 with null slots skipped; for items with hash 5 and
			// 7: 2 becomes 29*2+5=63, then 29*63+7=1834.
			int result = this.Count;
			for (int i = 0; i < this.Count; i++) {
				T element = this[i];
				if (element != null) {
					// Can overflow; unchecked int arithmetic wraps, which is harmless for a hash.
					result = 29 * result + this[i].GetHashCode();
				}
			}
			return result;
		}
	}
}
