/*
 * Holds the property elements of one deployment element and merges them into a caller-supplied
 * Hashtable, which both merge methods fill and return. Properties the optional evaluator accepts
 * are skipped. The item merge stores typed values as they are. The file merge converts each value
 * toward the type already stored under its key, keeping that type where parsing allows, and
 * decodes packed tick strings for new keys.
 */
using System;
using System.Collections;
using System.Globalization;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents a collection of Property metadata elements, as serialized in a package manifest file.
	/// </summary>
	[Serializable]
	public class BRIRERELPropertyElementCollection : DeploymentElementCollection<BRIRERELPropertyElement>
	{
		/// <exclude/>
		internal BRIRERELPropertyElementCollection()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELPropertyElementCollection(BRIRERELDeploymentElement parentElement)
			: base(parentElement)
		{
		}

		/// <summary>
		/// Gets a property element by its property name.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns>A property element or <see langword="null" />.</returns>
		public BRIRERELPropertyElement this[String name]
		{
			get
			{
				for (Int32 i = this.Count, j = 0; j < i; j++)
				{
					BRIRERELPropertyElement element = this[j];

					// Case-insensitive match that returns the first hit or null.
					if (element.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						return element;
					}
				}

				return null;
			}
		}

		public Hashtable MergeItemPropertyValues(Hashtable properties, Func<String, Object, Boolean> excludeEvaluator = null)
		{
			for (Int32 i = Count, j = 0; j < i; j++)
			{
				BRIRERELPropertyElement property = this[j];

				// The evaluator receives the name and typed value; returning true skips that
				// property.
				if ((excludeEvaluator == null) || !excludeEvaluator(property.Name, property.Value))
				{
					Object propertyValue = property.Value;

					// With a default Hashtable, key matching is case-sensitive, unlike the indexer
					// above, so "Title" and "title" become separate entries.
					if (properties.ContainsKey(property.Name))
					{
						properties[property.Name] = propertyValue;
					}
					else
					{
						properties.Add(property.Name, propertyValue);
					}
				}
			}

			return properties;
		}

		public Hashtable MergeFilePropertyValues(Hashtable properties, Func<String, Object, Boolean> excludeEvaluator = null)
		{
			for (Int32 i = Count, j = 0; j < i; j++)
			{
				BRIRERELPropertyElement property = this[j];

				if (property != null && ((excludeEvaluator == null) || !excludeEvaluator(property.Name, property.Value)))
				{
					// DateTime, Int32 and String come back typed; other kinds come back as text.
					Object propertyValue = property.ToFilePropertyValue();

					if (propertyValue == null)
					{
						// A null value is stored as a null entry whether or not the key already
						// exists.
						properties[property.Name] = null;
					}
					else
					{
						// check whether file already has property
						if (properties.ContainsKey(property.Name))
						{
							// if file already has @property
							// check whether it's a string value
							Object oldPropertyValue = properties[property.Name];

							if (oldPropertyValue is String)
							{
								// # format: DateTime are to be serialized, corresponding to XmlDateTimeSerializationMode.RoundtripKind,
								// # thus the timezone needs localization
								if (propertyValue is DateTime)
								{
									// For an existing string value, a DateTime becomes local
									// sortable text, e.g. 13:00 UTC on a UTC+2 machine gives
									// "...T15:00:00".
									properties[property.Name] = ((DateTime)propertyValue).ToLocalTime().ToString("s");
								}
								else
								{
									properties[property.Name] = propertyValue.ToString();

								}
							}
							else if (oldPropertyValue is DateTime)
							{
								if (propertyValue is DateTime)
								{
									properties[property.Name] = propertyValue;
								}
								else
								{
									DateTime date;
									// Text that does not parse as a date leaves the old DateTime
									// in place.
									if (DateTime.TryParse(propertyValue.ToString(), out date))
									{
										properties[property.Name] = date;
									}
								}
							}
							else if (oldPropertyValue is Int32)
							{
								if (propertyValue is Int32)
								{
									properties[property.Name] = propertyValue;
								}
								else
								{
									Int32 number;
									// Text that does not parse as an integer leaves the old Int32
									// in place.
									if (Int32.TryParse(propertyValue.ToString(), out number))
									{
										properties[property.Name] = number;
									}
								}
							}
							else
							{
								// Any other stored type is replaced by the new value as it is.
								properties[property.Name] = propertyValue;
							}
						}
						else
						{
							String valueString = propertyValue as String;

							const Int32 LDT = 21;

							// Same packed-ticks decoding as in BRIRERELPropertyElement, applied only to
							// new keys.
							if (valueString != null && valueString.StartsWith("0x") && valueString.Length == LDT)
							{
								String[] arr = valueString.Split('|');

								Int32 high32 = Int32.Parse(arr[0].Substring(2), System.Globalization.NumberStyles.HexNumber);
								UInt32 low32 = UInt32.Parse(arr[1].Substring(2), System.Globalization.NumberStyles.HexNumber);

								Int64 lResult = high32;
								lResult = lResult << 32;
								lResult = lResult + low32;
								DateTime res = new DateTime(lResult);
								// Unlike the decoding in BRIRERELPropertyElement, the Kind is not
								// set to UTC here.
								propertyValue = res.AddYears(1600);
							}

							// This branch runs only when the key is absent, so Add does not hit a
							// duplicate key.
							properties.Add(property.Name, propertyValue);
						}
					}
				}
			}

			return properties;
		}
	}
}
