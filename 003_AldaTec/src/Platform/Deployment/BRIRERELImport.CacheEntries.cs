using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Platform.Deployment
{
	public partial class BRIRERELImport
	{
		private partial class ObjectModelImporter
		{
			/// <summary>
			/// The Web Parts placed on one page during an import: the package id of each part, the
			/// storage key it got on the page and the XML it was imported from. Field values that
			/// embed a part's package id are remapped to its storage key through it.
			/// </summary>
			private class CacheEntries : IEnumerable<CacheEntries.Entry>
			{
				private readonly List<Entry> entries = new List<Entry>();

				internal int Count
				{
					get { return entries.Count; }
				}

				/// <summary>
				/// The entry of the part with the specified package id, or null.
				/// </summary>
				internal Entry Get(Guid webPartId)
				{
					return entries.Find(e => e.WebPartId == webPartId);
				}

				/// <summary>
				/// The entry of the part with the specified storage key on the page, or null.
				/// </summary>
				internal Entry GetByStorageKey(Guid webPartKey)
				{
					return entries.Find(e => e.WebPartKey == webPartKey);
				}

				internal void Add(Guid webPartId, Guid webPartKey, string definition)
				{
					entries.Add(new Entry(webPartId, webPartKey, definition));
				}

				internal void Remove(Guid webPartId)
				{
					entries.RemoveAll(e => e.WebPartId == webPartId);
				}

				public IEnumerator<Entry> GetEnumerator()
				{
					return entries.GetEnumerator();
				}

				IEnumerator IEnumerable.GetEnumerator()
				{
					return entries.GetEnumerator();
				}

				internal sealed class Entry
				{
					private readonly Guid _webPartId;
					private readonly Guid _webPartKey;
					private readonly string _definition;

					internal Entry(Guid webPartId, Guid webPartKey, string definition)
					{
						_webPartId = webPartId;
						_webPartKey = webPartKey;
						_definition = definition;
					}

					internal Guid WebPartId
					{
						get { return _webPartId; }
					}

					internal Guid WebPartKey
					{
						get { return _webPartKey; }
					}

					internal string Definition
					{
						get { return _definition; }
					}
				}
			}
		}
	}
}
