using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Represents a strongly typed collection of objects.
	/// </summary>
	public class Collection<T> : ICollection<T>
	{
		/// <summary>
		/// Every member forwards to this list, so List&lt;T&gt; behaviour for null, duplicates and
		/// bounds applies as it stands.
		/// </summary>
		private readonly List<T> internalList;

		/// <summary>
		/// Initializes a new instance of the <see cref="AldaTec.Collections.Collection"/> class that is
		/// empty and has the default initial capacity.
		/// </summary>
		public Collection()
			: base() {
			this.internalList = new List<T>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AldaTec.Collections.Collection"/> class that
		/// is empty and has the specified initial capacity.
		/// </summary>
		public Collection(int capacity): base() {
			this.internalList = new List<T>(capacity);
		}

		#region ICollection<T> Members

		/// <summary>
		/// Adds an object to the end of the <see cref="AldaTec.Collections.Collection"/>.
		/// </summary>
		/// <param name="item">
		/// The object to be added to the end of the 
		/// <see cref="AldaTec.Collections.Collection"/>. The value can be null.
		/// </param>
		public void Add(T item) {
			// Accepts null and duplicates without checks; there are no events and no freezing
			// here.
			this.internalList.Add(item);
		}

		/// <summary>
		/// Removes all elements from the <see cref="AldaTec.Collections.Collection">
		/// </see></summary>
		public void Clear() {
			this.internalList.Clear();
		}

		/// <summary>
		/// Determines whether an element is in the <see cref="AldaTec.Collections.Collection">
		/// </see>.
		/// </summary>
		/// <param name="item">
		/// The object to locate in the 
		/// <see cref="AldaTec.Collections.Collection"/>. The value can be null.
		/// </param>
		/// <returns>
		/// <c>true</c> if item is found in the 
		/// <see cref="AldaTec.Collections.Collection"/>; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(T item) {
			// Uses the default equality comparer of T, so overridden Equals decides membership.
			return this.internalList.Contains(item);
		}

		/// <summary>
		/// Copies the entire <see cref="AldaTec.Collections.Collection"/> to a compatible 
		/// one-dimensional array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional array that is the destination of the elements copied from 
		/// <see cref="AldaTec.Collections.Collection"/>. The array must have 
		/// zero-based indexing.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in array at which copying begins.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="array"/> is null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="arrayIndex"/> is less than 0.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// The number of elements in the 
		/// <see cref="AldaTec.Collections.Collection"/> is greater than the available space from 
		/// index to the end of the destination array.
		/// </exception>
		public void CopyTo(T[] array, int arrayIndex) {
			// Throws ArgumentNullException, ArgumentOutOfRangeException or ArgumentException
			// straight from List<T> as the docs list.
			this.internalList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="AldaTec.Collections.Collection"/>. 
		/// </summary>
		/// <returns>
		/// The number of elements contained in the <see cref="AldaTec.Collections.Collection"/>. 
		/// </returns>
		public int Count {
			get {
				return this.internalList.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="AldaTec.Collections.Collection"/> is read-only.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the <see cref="AldaTec.Collections.Collection"/> is read-only; otherwise, 
		/// <c>false</c>. In the default implementation, this property always returns false.
		/// </returns>
		public bool IsReadOnly {
			// Always false; this collection has no frozen state, unlike ElementCollection.
			get { return false;  }
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the 
		/// <see cref="AldaTec.Collections.Collection"/>.
		/// </summary>
		/// <param name="item">
		/// The object to remove from the <see cref="AldaTec.Collections.Collection"/>. 
		/// The value can be null.
		/// </param>
		/// <returns>
		/// <c>true</c> if item is successfully removed; otherwise, <c>false</c>. This method also returns 
		/// false if item was not found in the <see cref="AldaTec.Collections.Collection"/>.
		/// </returns>
		/// <remarks>
		/// This method determines equality of item by using the default equality comparer. 
		/// </remarks>
		public bool Remove(T item) {
			// Removes only the first equal item; later duplicates stay in the list.
			return this.internalList.Remove(item);
		}

		#endregion

		#region IEnumerable<T> Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			// Both enumerators come from List<T>, so changing the collection during a foreach
			// throws on the next step.
			return this.internalList.GetEnumerator();
		}
		/// <summary>
		/// Returns an enumerator that iterates through the Object
		/// <see cref="AldaTec.Collections.Collection"/>.
		/// </summary>
		/// <returns>
		/// An <see cref="IEnumerator"/> object that can be used to iterate through 
		/// the <see cref="AldaTec.Collections.Collection"/>.
		/// </returns>
		public IEnumerator<T> GetEnumerator() {
			// Returns the List<T> enumerator itself, so its version check is what guards against
			// changes during enumeration.
			return this.internalList.GetEnumerator();
		}
		#endregion
	}
}
