/*
 * Holds one named property as a raw value plus a declared type, readable both as XML text and as a
 * typed value. The value constructor converts strings to the first type that parses and sets Type
 * from the result. XML deserialization instead sets ValueStr and Type separately and leaves the
 * string raw until the Value getter converts it by Type. Setters fail once the element is frozen.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using AldaTec.ComponentModel;
using AldaTec.Xml;

namespace AldaTec.Platform.Deployment.Model
{
	[Serializable]
	[XmlRoot("Property", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)]
	public class BRIRERELPropertyElement : BRIRERELDeploymentElement
	{
		private String _name;
		private BRIRERELPropertyType _type;
		private Object _value;

		public BRIRERELPropertyElement()
			: base()
		{
		}

		public BRIRERELPropertyElement(String name, Object value)
			: base()
		{
			this._name = name;
			// A string such as "42" becomes Int32, and the type then becomes Integer; other values
			// pass through unchanged.
			this._value = this.TransformValueAfterDeserialize(value);

			this.SetTypeBasedOnValue(this._value);
		}

		/// <exclude/>
		internal BRIRERELPropertyElement(BRIRERELPropertyElement source)
			: base(source.ElementId)
		{
			this._name = source._name;
			this._type = source._type;
			this._value = source._value;
		}

		/// <summary>
		/// Gets or sets the name of the property that references this deployment element.
		/// </summary>
		[XmlAttribute(AttributeName = "name")]
		public String Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this.FailIfFrozen();

				this._name = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of value that is associated with this element.
		/// </summary>
		[XmlAttribute(AttributeName = "type")]
		public BRIRERELPropertyType Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this.FailIfFrozen();

				this._type = value;
			}
		}

		/// <summary>
		/// Gets or sets the serializable representation of the value of this element.
		/// </summary>
		[XmlText]
		public String ValueStr
		{
			get
			{
				return this.TransformValueBeforeSerialize(this._value);
			}
			set
			{
				this.FailIfFrozen();

				// Type is left untouched, so the stored text and the type attribute must agree for
				// the Value getter to convert correctly.
				this._value = value;
			}
		}

		/// <summary>
		/// Gets or sets the value that is associated with this element.
		/// </summary>
		[XmlIgnore]
		public Object Value
		{
			get
			{
				// Conversion runs on every read; a failed parse returns the original string.
				return this.TransformValueToType(this._value);
			}
			set
			{
				this.FailIfFrozen();

				this._value = value;
				// Type follows the runtime type, e.g. a Double sets Double, while null or an
				// unlisted type sets String.
				this.SetTypeBasedOnValue(value);
			}
		}

		[NonMutating]
		public Object ToFilePropertyValue()
		{
			if (this._value != null)
			{
				Object deserializedValue = this.TransformValueToType(this._value);

				// DateTime, Int32 and String values come back typed; others, e.g. Double 2.5, come
				// back as their serialized text "2.5".
				return ((deserializedValue is DateTime) || (deserializedValue is Int32) || (deserializedValue is String)) ? deserializedValue : this.TransformValueBeforeSerialize(deserializedValue);
			}

			return null;
		}

		public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
		{
			visitor.Visit(this, context);
		}

		private Object TransformValueAfterDeserialize(Object value)
		{
			String valueString = value as String;

			if (valueString != null)
			{
				Int32 intValue;
				Double doubleValue;
				DateTime dateValue;

				// 21 is the length of "0x" plus 8 hex digits, a '|', and "0x" plus 8 more digits.
				const Int32 LDT = 21;

				// Two hex halves of a 64-bit count, high then low, taken as UTC ticks and shifted
				// forward 1600 years. Example: "0x00000000|0x00000001" gives 1 tick after year 1
				// plus 1600 years. A string of the right length without '|' throws here.
				if (valueString.StartsWith("0x") & valueString.Length == LDT)
				{
					String[] arr = valueString.Split('|');

					// The low half is parsed unsigned, so values up to FFFFFFFF add to the shifted
					// high half without sign extension.
					Int32 high32 = Int32.Parse(arr[0].Substring(2), NumberStyles.HexNumber);
					UInt32 low32 = UInt32.Parse(arr[1].Substring(2), NumberStyles.HexNumber);

					Int64 lResult = high32;
					lResult = lResult << 32;
					lResult = lResult + low32;
					DateTime res = new DateTime(lResult);
					return DateTime.SpecifyKind(res.AddYears(1600), DateTimeKind.Utc);
				}

				// date time
				if (DateTime.TryParse(valueString, out dateValue))
				{
					return dateValue;
				}

				// int value
				if (Int32.TryParse(valueString, out intValue))
				{
					return intValue;
				}

				// double value
				if (Double.TryParse(valueString, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleValue))
				{
					return doubleValue;
				}

				// bool value
				if (valueString.Equals("true", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				if (valueString.Equals("false", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}

				// guid
				try
				{
					// Last attempt; a non-Guid string falls through and is returned unchanged.
					return new Guid(valueString);
				}
				catch (FormatException)
				{
				}
			}

			return value;
		}

		private Object TransformValueToType(Object value)
		{
			// Only strings with a non-String Type are converted; values that already have a type
			// pass through.
			if ((value != null) && (value is String) && (this._type != BRIRERELPropertyType.String))
			{
				String valueString = value as String;

				switch (this._type)
				{
					case BRIRERELPropertyType.Boolean:
						// Any text other than "true", in any case, gives false, so "1" reads as
						// false.
						value = valueString.Equals("true", StringComparison.OrdinalIgnoreCase);
						break;

					case BRIRERELPropertyType.DateTime:
						DateTime dateValue;
						if (DateTime.TryParse(valueString, out dateValue))
						{
							// Converted to UTC to match the "u" text that serialization writes.
							value = dateValue.ToUniversalTime();
						}
						break;

					case BRIRERELPropertyType.Double:
						Double doubleValue;
						if (Double.TryParse(valueString, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleValue))
						{
							value = doubleValue;
						}
						break;

					case BRIRERELPropertyType.Integer:
						Int32 intValue;
						if (Int32.TryParse(valueString, out intValue))
						{
							value = intValue;
						}
						break;

					case BRIRERELPropertyType.Guid:
						try
						{
							value = new Guid(valueString);
						}
						catch (FormatException)
						{
						}
						break;
				}
			}

			return value;
		}

		private String TransformValueBeforeSerialize(Object value)
		{
			String valueString = null;

			if (value != null)
			{
				if (value is DateTime)
				{
					// The "u" form, for example "2010-05-01 13:00:00Z", after conversion to UTC.
					valueString = ((DateTime)value).ToUniversalTime().ToString("u");
				}
				else if (value is Double)
				{
					// Invariant culture writes 2.5 as "2.5", which the invariant parse in
					// TransformValueToType reads back.
					valueString = ((Double)value).ToString(CultureInfo.InvariantCulture).Replace(',', '.');
				}
				else if (value is Guid)
				{
					valueString = ((Guid)value).ToString();
				}
				else
				{
					// Int32 and Boolean also take this path; Boolean gives "True", which the
					// case-insensitive compare reads back as true.
					valueString = XmlHelper.ToValidXml(value.ToString());
				}
			}

			return valueString;
		}

		/// <summary>
		/// The checks exclude one another; null or any other type maps to String.
		/// </summary>
		private void SetTypeBasedOnValue(Object value)
		{
			if (value is DateTime)
			{
				this._type = BRIRERELPropertyType.DateTime;
			}
			else if (value is Double)
			{
				this._type = BRIRERELPropertyType.Double;
			}
			else if (value is Int32)
			{
				this._type = BRIRERELPropertyType.Integer;
			}
			else if (value is Boolean)
			{
				this._type = BRIRERELPropertyType.Boolean;
			}
			else if (value is Guid)
			{
				this._type = BRIRERELPropertyType.Guid;
			}
			else
			{
				this._type = BRIRERELPropertyType.String;
			}
		}
	}
}
