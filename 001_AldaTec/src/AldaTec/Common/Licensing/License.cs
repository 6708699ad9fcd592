/*
 * Holds a set of named, typed license parameters that subclasses read and write through
 * GetParameter and SetParameter, and turns them into and out of a signed text license. Export
 * signs the parameters' text form with a LicenseKey. It then packs a header, the signature and the
 * parameters into a binary blob and writes its Base64 form under a readable summary. Import
 * reverses this: it finds the Base64 block, decodes it, checks the header, reads the parameters
 * and verifies the signature over the same text form. If any of that fails, the earlier parameters
 * are put back. After a successful import the parameter set is read-only and IsValid is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using AldaTec.Diagnostics;
using Caching;

namespace AldaTec.Licensing
{
	public abstract class License
	{
		private static readonly ILog log = LogManager.GetLogger("License");

		/// <summary>
		/// Kept in insertion order, and that order fixes both the signed text from ToText and the
		/// binary layout written by WriteParameters.
		/// </summary>
		private readonly ParameterCollection parameters;

		/// <summary>
		/// Becomes true only at the very end of a successful Import; a throwing import leaves it
		/// false.
		/// </summary>
		private bool isValid;

		protected License()
		{
			this.parameters = new ParameterCollection();
		}

		public bool IsValid
		{
			get
			{
				return this.isValid;
			}
		}

		public void Import(LicenseKey key, string license)
		{
			if (license == null)
			{
				throw new ArgumentNullException("license", "License is a null reference");
			}

			if (license == "")
			{
				throw new ArgumentException("License is empty", "license");
			}

			// Reset before parsing, so an exception from ImportCore leaves IsValid false rather
			// than keeping the result of an earlier import.
			this.isValid = false;
			this.ImportCore(key, license);

			// From here on every mutator of the collection throws NotSupportedException, so
			// SetParameter can no longer change values that were just verified against the
			// signature.
			this.parameters.MarkReadOnly();

			this.isValid = true;
		}

		/// <summary>
		/// Signs and writes the current parameters whether or not an import has happened or
		/// succeeded.
		/// </summary>
		public string Export(LicenseKey key)
		{
			return this.ExportCore(key);
		}

		/// <summary>
		/// With formatted set the writer indents; either way the result is a single License element
		/// with one Parameter child per parameter, in list order.
		/// </summary>
		public string GetXml(bool formatted)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);

			if (formatted)
			{
				xw.Formatting = Formatting.Indented;
			}

			this.WriteXml(xw);

			return sw.ToString();
		}

		/// <summary>
		/// Only the parameter sets are compared, in any order, so two different License subclasses
		/// holding the same parameters are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			License license = obj as License;

			if (license == null)
			{
				return false;
			}

			if (!this.parameters.Equals(license.parameters))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// The collection's hash is built from a name-sorted copy, so it agrees with the
		/// order-independent Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.parameters.GetHashCode();
		}

		/// <summary>
		/// Returns null when the name is absent, so callers cannot tell a missing parameter from a
		/// stored null.
		/// </summary>
		protected object GetParameter(string name)
		{
			LicenseParameter parameter = this.parameters.Find(name);

			if (parameter != null)
			{
				return parameter.GetValue();
			}

			return null;
		}

		/// <summary>
		/// A null value removes the parameter. Otherwise an existing parameter of that name is
		/// replaced in its current position, or a new one is appended; position matters because
		/// ToText concatenates in list order.
		/// </summary>
		protected void SetParameter(string name, object value)
		{
			if (value == null)
			{
				this.parameters.RemoveByName(name);
			}
			else
			{
				this.parameters.SetByName(name, new LicenseParameter(name, value));
			}
		}

		private void ImportCore(LicenseKey key, string license)
		{
			License.log.Debug("Importing license");

			// The clone is a new list holding the same LicenseParameter objects, which is enough
			// to restore because those objects are never changed after construction.
			ParameterCollection backup = (ParameterCollection)this.parameters.Clone();

			// Stays true until verification passes, so the finally block restores the backup on
			// every failure path, including LicenseVerificationException and a LicenseException
			// from ReadValue.
			bool restore = true;

			try
			{
				byte[] signatureData;

				using (StringReader sr = new StringReader(license))
				{
					string line;

					// Human-readable lines are skipped up to the first line starting with the
					// marker (the Base64 form of the header that ExportCore writes first). That line
					// is kept because the do-while appends it first.
					while ((line = sr.ReadLine()) != null)
					{
						if (line.StartsWith("D0JSSVJFUkVMTGljZW5z"))
						{
							break;
						}

						if (License.log.IsDebugEnabled)
						{
							License.log.Debug(line);
						}
					}

					// When no line carries the marker, line is null here. Append(null) adds
					// nothing and the next ReadLine is null too, so sb stays empty and the check
					// below raises LicenseFormatException.
					StringBuilder sb = new StringBuilder(500);

					do
					{
						if (License.log.IsDebugEnabled)
						{
							License.log.Debug(line);
						}

						// Lines are joined without separators, which undoes the 60-character
						// wrapping that ExportCore applies.
						sb.Append(line);
					}
					while ((line = sr.ReadLine()) != null);

					if (sb.Length == 0)
					{
						License.log.Error("Empty Base64 string");
						string formatExceptionMessage = ResourceStrings.GetString("License.Import.FormatException.Message");
						throw new LicenseFormatException(formatExceptionMessage);
					}

					// Malformed Base64 throws FormatException, which the catch below turns into
					// LicenseFormatException.
					signatureData = Convert.FromBase64String(sb.ToString());
				}

				using (BinaryReader reader = new BinaryReader(new MemoryStream(signatureData)))
				{
					// ReadString expects the length-prefixed string that
					// BinaryWriter.Write(string) produced in ExportCore.
					string header = reader.ReadString();
					License.log.Debug("License header: '" + header + "'");
					
					if (header != "BRIRERELLicense")
					{
						string formatExceptionMessage = ResourceStrings.GetString("License.Import.FormatException.Message");
						throw new LicenseFormatException(formatExceptionMessage);
					}

					int signatureLength = reader.ReadInt32();

					byte[] signature = reader.ReadBytes(signatureLength);

					// Cleared first because ReadParameters only appends.
					this.parameters.Clear();
					this.parameters.ReadParameters(reader);

					License.log.Debug("Verifying license");
					// The signature is checked against text rebuilt from the parsed values, not
					// against the raw bytes. Import therefore relies on ToSerializedText yielding
					// the same text as at signing time; for example, a DateTime contributes its
					// Ticks in both cases.
					string data = this.parameters.ToText();

					if (key.Verify(data, signature))
					{
						License.log.Debug("License successfully verified");
						restore = false;
					}
					else
					{
						string verifyExceptionMessage = ResourceStrings.GetString("License.Import.LicenseVerificationException.Message");
						throw new LicenseVerificationException(verifyExceptionMessage);
					}
				}
			}
			catch (IOException ioEx)
			{
				// A blob that ends early makes BinaryReader throw EndOfStreamException, an
				// IOException, so truncation is reported as a format error.
				string formatExceptionMessage = ResourceStrings.GetString("License.Import.FormatException.Message");
				throw new LicenseFormatException(formatExceptionMessage, ioEx);
			}
			catch (FormatException fEx)
			{
				string formatExceptionMessage = ResourceStrings.GetString("License.Import.FormatException.Message");
				throw new LicenseFormatException(formatExceptionMessage, fEx);
			}
			finally
			{
				// Restoring goes through Clear and AddRange, which both call CheckWritable on the
				// collection.
				if (restore)
				{
					this.parameters.Clear();
					this.parameters.AddRange(backup);
				}
			}
		}

		/// <summary>
		/// The output is a title line, the UTC generation time in "u" format, a blank line, one
		/// readable line per parameter from LicenseParameter.ToString, a dash separator, then the
		/// Base64 blob in lines of 60 characters and a final newline.
		/// </summary>
		private string ExportCore(LicenseKey key)
		{
			StringBuilder licenseBuilder = new StringBuilder(0x400);

			licenseBuilder.Append("SharePoint Products License").Append(Environment.NewLine);
			licenseBuilder.Append("Generated on ").Append(DateTime.UtcNow.ToString("u"));
			licenseBuilder.Append(Environment.NewLine).Append(Environment.NewLine);

			MemoryStream mstream = new MemoryStream();
			byte[] signature;

			using (BinaryWriter writer = new BinaryWriter(mstream))
			{
				// The signed text is the same ToText form that ImportCore recomputes and verifies.
				signature = key.Sign(this.parameters.ToText());

				// The write order, header then Int32 signature length then signature bytes then
				// parameters, must match the read order in ImportCore.
				writer.Write("BRIRERELLicense");
				writer.Write(signature.Length);
				writer.Write(signature);
				this.parameters.WriteParameters(writer);
			}

			// The writer has closed the stream by this point; MemoryStream.ToArray still returns
			// the contents of a closed stream.
			string license = Convert.ToBase64String(mstream.ToArray());

			foreach (LicenseParameter parameter in this.parameters)
			{
				licenseBuilder.Append(parameter).Append(Environment.NewLine);
			}

			licenseBuilder.Append("------------------------------------------------------------");
			licenseBuilder.Append(Environment.NewLine);

			// For a 130-character string: x=0 appends 60 chars and a newline, x=60 does the same,
			// and at x=120 120+60>=130 gives y=10, which is appended before the loop breaks. For
			// exactly 120 characters the second chunk hits the same branch and gets no newline. An
			// empty string skips the loop.
			for (int x = 0; x < license.Length; )
			{
				int y = 60;

				if (x + y >= license.Length)
				{
					y = license.Length - x;
					licenseBuilder.Append(license, x, y);
					break;
				}

				licenseBuilder.Append(license, x, y);
				licenseBuilder.Append(Environment.NewLine);

				x += y;
			}

			licenseBuilder.Append(Environment.NewLine);
			return licenseBuilder.ToString();
		}

		private void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("License");

			foreach (LicenseParameter parameter in this.parameters)
			{
				parameter.WriteXml(writer);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// An immutable name and value pair. The value is only ever set from the constructor, and
		/// SetParameter never passes null.
		/// </summary>
		private sealed class LicenseParameter
		{
			private readonly string name;

			private readonly object value;

			internal LicenseParameter(string name, object val)
			{
				this.name = name;
				this.value = val;
			}

			internal string GetName()
			{
				return this.name;
			}

			internal object GetValue()
			{
				return this.value;
			}

			/// <summary>
			/// Names are compared ordinally. Values that are ICollection go through object.Equals,
			/// and all other values go through their own Equals.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}

				LicenseParameter parameter = obj as LicenseParameter;

				if (parameter == null)
				{
					return false;
				}

				if (!this.name.Equals(parameter.name))
				{
					return false;
				}

				if (this.value is ICollection)
				{
					if (!object.Equals((ICollection)this.value, parameter.value))
					{
						return false;
					}
				}
				else
				{
					if (!this.value.Equals(parameter.value))
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Combines the name hash and the value hash with multiplier 29; for example, name hash
			/// 1 and value hash 2 give 29*1+2 = 31.
			/// </summary>
			public override int GetHashCode()
			{
				int result = this.name.GetHashCode();
				result = 29 * result + this.value.GetHashCode();
				return result;
			}

			/// <summary>
			/// Builds the readable line shown in the exported license, not the signed text.
			/// DateTime.MaxValue shows as "Never", an int of 0 as "Unlimited", a bool as Yes or No,
			/// and a string[] joined with commas, so a name "Users" with value 0 gives "Users:
			/// Unlimited".
			/// </summary>
			public override string ToString()
			{
				string result = this.name + ": ";

				if (this.value is DateTime)
				{
					DateTime date = (DateTime)this.value;

					if (date == DateTime.MaxValue)
					{
						result += "Never";
					}
					else
					{
						result += date.ToString("yyyy-MM-dd");
					}
				}
				else if (this.value is int)
				{
					int integer = (int)this.value;

					if (integer == 0)
					{
						result += "Unlimited";
					}
					else
					{
						result += integer.ToString();
					}
				}
				else if (this.value is bool)
				{
					bool flag = (bool)this.value;

					result += flag ? "Yes" : "No";
				}
				else if (this.value is string[])
				{
					string[] values = (string[])this.value;

					result += string.Join(",", values);
				}
				else
				{
					result += this.value.ToString();
				}

				return result;
			}

			/// <summary>
			/// Builds the text that is signed and verified. A string[] matches the object[] branch
			/// through array covariance, so its elements are run together with no separator: a
			/// value {"a","b"} under name "n" gives "n:ab".
			/// </summary>
			internal string ToSerializedText()
			{
				StringBuilder sb = new StringBuilder();

				sb.Append(this.name).Append(':');

				if (this.value is DateTime)
				{
					sb.Append(((DateTime)this.value).Ticks);
				}
				else if (this.value is object[])
				{
					foreach (object o in (object[])this.value)
					{
						sb.Append(o.ToString());
					}
				}
				else
				{
					sb.Append(this.value);
				}

				return sb.ToString();
			}

			/// <summary>
			/// The type attribute records the value's full type name. A collection value writes one
			/// Value element per item; a string is not an ICollection, so it writes a single Value.
			/// </summary>
			internal void WriteXml(XmlWriter w)
			{
				w.WriteStartElement("Parameter");

				w.WriteAttributeString("name", this.name);

				if (this.value != null)
				{
					w.WriteAttributeString("type", this.value.GetType().FullName);

					if (this.value is ICollection)
					{
						ICollection col = (ICollection)this.value;

						foreach (object o in col)
						{
							w.WriteStartElement("Value");
							w.WriteString(o.ToString());
							w.WriteEndElement();
						}
					}
					else
					{
						w.WriteStartElement("Value");
						w.WriteString(this.value.ToString());
						w.WriteEndElement();
					}
				}

				w.WriteEndElement();
			}
		}

		/// <summary>
		/// These byte tags precede each value in the binary blob. Their numbers are part of the
		/// stored format, so changing one makes existing licenses unreadable.
		/// </summary>
		private enum SerializedValueType: byte
		{
			Unknown = 0,
			Array = 1,
			Boolean = 2,
			Byte = 3,
			Char = 4,
			DateTime = 5,
			Guid = 6,
			Int16 = 7,
			Int32 = 8,
			Int64 = 9,
			SByte = 10,
			String = 11,
			UInt16 = 12,
			UInt32 = 13,
			UInt64 = 14
		}

		/// <summary>
		/// Wraps a list of parameters with linear lookup by name and a read-only flag that each
		/// mutating member checks before it changes the list.
		/// </summary>
		private sealed class ParameterCollection: System.Collections.Generic.ICollection<LicenseParameter>, System.Collections.Generic.IEnumerable<LicenseParameter>, System.Collections.IEnumerable, System.ICloneable
		{
			/// <summary>
			/// Never cleared once set. A clone starts writable because it is a new collection.
			/// </summary>
			private bool readOnly;

			private readonly System.Collections.Generic.List<LicenseParameter> items;

			internal ParameterCollection()
			{
				this.items = new System.Collections.Generic.List<LicenseParameter>();
			}

			internal void RemoveByName(string name)
			{
				this.CheckWritable();

				LicenseParameter parameter = this.Find(name);

				if (parameter != null)
				{
					this.items.Remove(parameter);
				}
			}

			internal LicenseParameter GetAt(int index)
			{
				return this.items[index];
			}

			internal void SetAt(int index, LicenseParameter value)
			{
				this.CheckWritable();
				this.items[index] = value;
			}

			/// <summary>
			/// Returns the first parameter whose name matches ordinally, or null when none matches.
			/// </summary>
			internal LicenseParameter Find(string name)
			{
				foreach (LicenseParameter parameter in this.items)
				{
					if (parameter.GetName() == name)
					{
						return parameter;
					}
				}

				return null;
			}

			internal void SetByName(string name, LicenseParameter value)
			{
				this.CheckWritable();

				int index = -1;

				for (int x = 0; x < this.Count; x++)
				{
					LicenseParameter parameter = this.items[x];

					if (parameter.GetName() == name)
					{
						index = x;
						break;
					}
				}

				if (index >= 0)
				{
					this.items[index] = value;
				}
				else
				{
					this.items.Add(value);
				}
			}

			/// <summary>
			/// Joins each parameter's serialized text with no separators in list order, so the same
			/// parameters in a different order give different text and fail verification.
			/// </summary>
			internal string ToText()
			{
				StringBuilder data = new StringBuilder();

				foreach (LicenseParameter parameter in this.items)
				{
					data.Append(parameter.ToSerializedText());
				}

				return data.ToString();
			}

			internal void MarkReadOnly()
			{
				this.readOnly = true;
			}

			/// <summary>
			/// Sorts by name with string.CompareTo. Equals and GetHashCode apply it only to clones,
			/// so the order used for signing is left alone.
			/// </summary>
			internal void Sort()
			{
				this.CheckWritable();
				this.items.Sort(new NameComparer());
			}

			public void Add(LicenseParameter parameter)
			{
				this.CheckWritable();
				this.items.Add(parameter);
			}

			public void AddRange(ParameterCollection collection)
			{
				this.CheckWritable();
				this.items.AddRange(collection);
			}

			public void Clear()
			{
				this.CheckWritable();
				this.items.Clear();
			}

			public bool Contains(LicenseParameter item)
			{
				return this.items.Contains(item);
			}

			public void CopyTo(LicenseParameter[] array, int arrayIndex)
			{
				this.items.CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get
				{
					return this.items.Count;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					return this.readOnly;
				}
			}

			bool System.Collections.Generic.ICollection<LicenseParameter>.Remove(LicenseParameter item)
			{
				this.CheckWritable();
				return this.items.Remove(item);
			}

			System.Collections.Generic.IEnumerator<LicenseParameter> IEnumerable<LicenseParameter>.GetEnumerator()
			{
				return this.items.GetEnumerator();
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return this.items.GetEnumerator();
			}

			/// <summary>
			/// Compares counts first, then sorted clones item by item, so {b, a} equals {a, b}.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj == null)
				{
					return false;
				}

				ParameterCollection other = obj as ParameterCollection;

				if (other == null)
				{
					return false;
				}

				if (this.Count != other.Count)
				{
					return false;
				}

				ParameterCollection left = (ParameterCollection)this.Clone();
				ParameterCollection right = (ParameterCollection)other.Clone();
				left.Sort();
				right.Sort();

				for (int x = 0; (x < this.Count); x++)
				{
					if (!left.GetAt(x).Equals(right.GetAt(x)))
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Starts from Count and folds each hash of the name-sorted clone in with
			/// 29*result+hash.
			/// </summary>
			public override int GetHashCode()
			{
				int result = this.Count;
				ParameterCollection clone = (ParameterCollection)this.Clone();
				clone.Sort();

				for (int x = 0; x < this.Count; x++)
				{
					result = 29 * result + clone.GetAt(x).GetHashCode();
				}

				return result;
			}
				
			/// <summary>
			/// The copy is shallow and shares the parameter objects, but it has its own list and
			/// starts writable.
			/// </summary>
			public object Clone()
			{
				ParameterCollection clone = new ParameterCollection();
				clone.AddRange(this);
				return clone;
			}

			/// <summary>
			/// Writes the count as Int16, then for each parameter its length-prefixed name followed
			/// by a tagged value.
			/// </summary>
			internal void WriteParameters(BinaryWriter writer)
			{
				writer.Write((short)this.Count);

				for (int x = 0; (x < this.Count); x++)
				{
					LicenseParameter param = this.items[x];
					writer.Write(param.GetName());
					this.WriteValue(writer, param.GetValue());
				}
			}

			/// <summary>
			/// Appends in stream order, so each parameter keeps the position it was written at and
			/// ToText reproduces the signed text.
			/// </summary>
			internal void ReadParameters(BinaryReader reader)
			{
				short count = reader.ReadInt16();

				for (int x = 0; x < count; x++)
				{
					string name = reader.ReadString();
					object value = this.ReadValue(reader);

					this.items.Add(new LicenseParameter(name, value));
				}
			}

			/// <summary>
			/// Writes one type tag byte, then the value. The string check comes before string[]. A
			/// string[] is written as an Array tag, a String tag, an Int32 length and then each
			/// string. Any type without a branch, such as float, throws LicenseException.
			/// </summary>
			private void WriteValue(System.IO.BinaryWriter writer, object value)
			{
				string text = value as string;

				if (text != null)
				{
					writer.Write((byte)SerializedValueType.String);
					writer.Write(text);
				}
				else if (value is string[])
				{
					string[] texts = (string[])value;

					writer.Write((byte)SerializedValueType.Array);
					writer.Write((byte)SerializedValueType.String);

					writer.Write(texts.Length);

					foreach (string str in texts)
					{
						writer.Write(str);
					}
				}
				else if (value is bool)
				{
					writer.Write((byte)SerializedValueType.Boolean);
					writer.Write((bool)value);
				}
				else if (value is DateTime)
				{
					writer.Write((byte)SerializedValueType.DateTime);
					writer.Write(((DateTime)value).Ticks);
				}
				else if (value is Guid)
				{
					writer.Write((byte)SerializedValueType.Guid);

					// A Guid is written as 16 raw bytes with no length prefix, which matches
					// ReadBytes(16) in ReadValue.
					byte[] guid = ((Guid)value).ToByteArray();
					writer.Write(guid);
				}
				else if (value is short)
				{
					writer.Write((byte)SerializedValueType.Int16);
					writer.Write((short)value);
				}
				else if (value is int)
				{
					writer.Write((byte)SerializedValueType.Int32);
					writer.Write((int)value);
				}
				else if (value is long)
				{
					writer.Write((byte)SerializedValueType.Int64);
					writer.Write((long)value);
				}
				else if (value is ushort)
				{
					writer.Write((byte)SerializedValueType.UInt16);
					writer.Write((ushort)value);
				}
				else if (value is uint)
				{
					writer.Write((byte)SerializedValueType.UInt32);
					writer.Write((uint)value);
				}
				else if (value is ulong)
				{
					writer.Write((byte)SerializedValueType.UInt64);
					writer.Write((ulong)value);
				}
				else if (value is byte)
				{
					writer.Write((byte)SerializedValueType.Byte);
					writer.Write((byte)value);
				}
				else if (value is sbyte)
				{
					writer.Write((byte)SerializedValueType.SByte);
					writer.Write((sbyte)value);
				}
				else
				{
					throw new AldaTec.Licensing.LicenseException("Data type not supported");
				}
			}

			/// <summary>
			/// Reads the tag byte and then the value it announces. An unknown tag or a non-string
			/// array type throws LicenseException, which ImportCore does not turn into a format
			/// error, although it still restores the backup.
			/// </summary>
			private object ReadValue(System.IO.BinaryReader reader)
			{
				object value;

				SerializedValueType type = (SerializedValueType)reader.ReadByte();

				switch (type)
				{
					case SerializedValueType.Array:
						SerializedValueType arrayType = (SerializedValueType)reader.ReadByte();

						switch (arrayType)
						{
							case SerializedValueType.String:
								int count = reader.ReadInt32();
								string[] values = new string[count];

								for (int x = 0; (x < count); x++)
								{
									values[x] = reader.ReadString();
								}

								value = values;
								break;
							default:
								throw new AldaTec.Licensing.LicenseException("Invalid array type");
						}

						break;
					case SerializedValueType.Boolean:
						value = reader.ReadBoolean();
						break;
					case SerializedValueType.Byte:
						value = reader.ReadByte();
						break;
					case SerializedValueType.SByte:
						value = reader.ReadSByte();
						break;
					case SerializedValueType.Char:
						value = reader.ReadChar();
						break;
					case SerializedValueType.DateTime:
						value = new DateTime(reader.ReadInt64());
						break;
					case SerializedValueType.Guid:
						value = new Guid(reader.ReadBytes(16));
						break;
					case SerializedValueType.Int16:
						value = reader.ReadInt16();
						break;
					case SerializedValueType.Int32:
						value = reader.ReadInt32();
						break;
					case SerializedValueType.Int64:
						value = reader.ReadInt64();
						break;
					case SerializedValueType.String:
						value = reader.ReadString();
						break;
					case SerializedValueType.UInt16:
						value = reader.ReadUInt16();
						break;
					case SerializedValueType.UInt32:
						value = reader.ReadUInt32();
						break;
					case SerializedValueType.UInt64:
						value = reader.ReadUInt64();
						break;
					default:
						throw new AldaTec.Licensing.LicenseException("Invalid data type");
				}

				return value;
			}

			private void CheckWritable()
			{
				if (this.readOnly)
				{
					throw new NotSupportedException("Access denied. This instance of the LicenseParameterCollection object is immutable.");
				}
			}

			/// <summary>
			/// Orders parameters by name with culture-sensitive string.CompareTo.
			/// </summary>
			private class NameComparer: IComparer<LicenseParameter>
			{
				public int Compare(LicenseParameter x, LicenseParameter y)
				{
					return x.GetName().CompareTo(y.GetName());
				}
			}
		}
	}
}
