namespace AldaTec.Query
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using AldaTec.Collections;

	/// <summary>
	/// Defines a base type for query expressions that can contain one or more subexpressions.
	/// </summary>
	public abstract class QueryCompositeExpression :
		QueryExpression,
		IList<QueryExpression>
	{
		#region Variables

		/// <summary>
		/// Holds the subexpressions in insertion order; duplicates and null entries are accepted
		/// because no add path checks them.
		/// </summary>
		private readonly List<QueryExpression> items;

		#endregion // Variables

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryCompositeExpression"/> class.
		/// </summary>
		public QueryCompositeExpression()
		{
			this.items = new List<QueryExpression>();
		}

		#endregion // Constructors

		#region Operators

		/// <summary>
		/// Appends the specified expression to the end of the list of expressions.
		/// </summary>
		/// <param name="expression">The expression to append.</param>
		public void Add(QueryExpression expression)
		{
			// Every mutator checks the frozen flag before touching the list, so a frozen composite
			// keeps its children fixed.
			this.FailIfFrozen();
			this.items.Add(expression);
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.FailIfFrozen();
			this.items.Clear();
		}

		/// <summary>
		/// Determines whether a is the specified element is in this collection.
		/// </summary>
		/// <param name="expression">The element to seek.</param>
		/// <returns>
		/// <b>True</b> if the specfied elemnt is a member of this collection; otherwise <b>false</b>.
		/// </returns>
		public bool Contains(QueryExpression expression)
		{
			// Membership uses the list's equality, so a keyword expression with the same value as
			// one already held counts as contained.
			return this.items.Contains(expression);
		}

		/// <summary>
		/// Copies all the elements to the specified array.
		/// </summary>
		/// <param name="array">The array to copy to.</param>
		/// <param name="arrayIndex">Index of the array.</param>
		public void CopyTo(QueryExpression[] array, int arrayIndex)
		{
			this.items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns the number of expressions in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		/// <summary>
		/// Indicates whether the list is read only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				// The collection reports read only exactly when the expression is frozen, so
				// callers can test before mutating.
				return this.IsFrozen;
			}
		}

		/// <summary>
		/// Gets the index of an expression.
		/// </summary>
		/// <param name="expression">The expression to find.</param>
		/// <returns>
		/// The location of the specifeid value within the collection, or -1 if it doesn't exist.
		/// </returns>
		public int IndexOf(QueryExpression expression)
		{
			return this.items.IndexOf(expression);
		}

		/// <summary>
		/// Inserts an expression at the specified index.
		/// </summary>
		/// <param name="index">The index at which to insert the expression.</param>
		/// <param name="expression">The expression to insert.</param>
		public void Insert(int index, QueryExpression expression)
		{
			this.FailIfFrozen();
			this.items.Insert(index, expression);
		}

		/// <summary>
		/// Removes the expression from the specified index.
		/// </summary>
		/// <param name="index">The index from which to remove the expression.</param>
		public void RemoveAt(int index)
		{
			this.FailIfFrozen();
			this.items.RemoveAt(index);
		}

		/// <summary>
		/// Gets or sets an expression from the collection at the specified index.
		/// </summary>
		public QueryExpression this[int index]
		{
			get
			{
				return this.items[index];
			}

			set
			{
				this.FailIfFrozen();
				this.items[index] = value;
			}
		}

		/// <summary>
		/// Removes the specified expression.
		/// </summary>
		/// <param name="expression">The expression to remove.</param>
		/// <returns>
		///   <b>True</b> if the expression was found and removed, otherwise <b>false</b>.
		/// </returns>
		public bool Remove(QueryExpression expression)
		{
			this.FailIfFrozen();
			return this.items.Remove(expression);
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used for traversing the list.
		/// </returns>
		public IEnumerator<QueryExpression> GetEnumerator()
		{
			// The enumerator comes from the inner list; changing the collection while enumerating
			// makes the next step throw.
			return this.items.GetEnumerator();
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used for traversing the list.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		/// <summary>
		/// Determines whether a value is in the expression collection based on the provided value provider.
		/// </summary>
		/// <param name="provider">The <see cref="IValueProvider"/> that is used to match data.</param>
		/// <returns>
		///   <c>true</c> if a value is contained in the collection and satisfies the property match; otherwise, <c>false</c>.
		/// </returns>
		public override bool Evaluate(IValueProvider provider)
		{
			// Every child must evaluate true, so this base evaluation behaves as a logical AND for
			// every subclass that does not override it. An empty composite evaluates true.
			foreach (var item in this.items)
			{
				if (!item.Evaluate(provider))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Freezing cascades to every child, so a frozen tree cannot be changed through any node
		/// reached from it.
		/// </summary>
		protected override void OnFreeze()
		{
			foreach (var expression in this.items)
			{
				expression.Freeze();
			}
		}

		#endregion // Operators
	}
}
