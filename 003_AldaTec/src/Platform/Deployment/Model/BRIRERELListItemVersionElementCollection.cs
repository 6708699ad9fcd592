/*
 * Holds the version elements of one list item and lets callers find a version by its string, sort
 * versions by parsed version number, and prune empty field values. RemoveNullValueFields keeps one
 * set of field names across all versions, so its result depends on the order of the versions.
 * Sorting first puts that order by version number.
 */
using System;
using System.Collections.Generic;

namespace AldaTec.Platform.Deployment.Model
{
	[Serializable]
	public class BRIRERELListItemVersionElementCollection : DeploymentElementCollection<BRIRERELListItemVersionElement>
	{
		/// <exclude/>
		internal BRIRERELListItemVersionElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELListItemVersionElementCollection(BRIRERELListItemElement parentElement)
			: base(parentElement)
		{
		}

		/// <summary>
		/// Linear scan with ordinal string equality that returns the first match or null, so "1.0"
		/// and "1.00" do not match.
		/// </summary>
		public BRIRERELListItemVersionElement GetVersion(String version)
		{
			for (Int32 i = this.Count, j = 0; j < i; j++)
			{
				BRIRERELListItemVersionElement element = this[j];

				if (element.Version == version)
				{
					return element;
				}
			}

			return null;
		}

		public void Sort()
		{
			this.Sort(new ListItemVersionComparer());
		}

		#region Nested type: ListItemVersionComparer

		private class ListItemVersionComparer : IComparer<BRIRERELListItemVersionElement>
		{
			#region IComparer<BRIRERELListItemVersionElement> Members

			/// <summary>
			/// Either side null counts as equal. System.Version compares numerically, so "1.10"
			/// sorts after "1.9"; a string Version cannot parse throws during the sort.
			/// </summary>
			public Int32 Compare(BRIRERELListItemVersionElement x, BRIRERELListItemVersionElement y)
			{
				if ((x == null) || (y == null))
				{
					return 0;
				}

				Version v1 = new Version(x.Version);
				Version v2 = new Version(y.Version);

				return v1.CompareTo(v2);
			}

			#endregion
		}

		#endregion

		/// <summary>
		/// An empty field is kept only when it clears a value that an earlier version set. Example:
		/// v1 Title="a" adds Title to the set; v2 Title empty is kept and takes Title out of the
		/// set; v3 Title empty is then removed.
		/// </summary>
		public void RemoveNullValueFields()
		{
			HashSet<String> names = new HashSet<String>();
			List<Guid> idsToRemove = new List<Guid>();

			for (Int32 i = this.Count, j = 0; j < i; j++)
			{
				BRIRERELListItemVersionElement version = this[j];
				
				// Ids are collected and removed after the inner loop so the indexed walk over
				// Fields does not shift.
				idsToRemove.Clear();

				for (Int32 k = version.Fields.Count, l = 0; l < k; l++)
				{
					BRIRERELFieldValueElement field = version.Fields[l];

					if (!field.HasValue)
					{
						if (!names.Contains(field.Name))
						{
							idsToRemove.Add(field.ElementId);
						}
						else
						{
							names.Remove(field.Name);
						}
					}
					else if (!names.Contains(field.Name))
					{
						names.Add(field.Name);
					}
				}

				foreach(Guid fieldId in idsToRemove)
				{
					version.Fields.Remove(fieldId);
				}
			}
		}
	}
}
