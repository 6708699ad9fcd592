namespace AldaTec.Text
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Represents a mutable string of characters with an emphasis on performance of appending operations. 
    /// </summary>
    [Serializable]
    public sealed class StringBuffer
    {
        #region Private Fields

        /// <summary>
        /// Only the first length characters are content; the rest of the array is spare capacity.
        /// The array grows but never shrinks.
        /// </summary>
        private char[] buffer;

        private int length;

        /// <summary>
        /// int.MaxValue unless the two-argument constructor sets a smaller maximum.
        /// </summary>
        private int maxCapacity = int.MaxValue;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public StringBuffer()
        {
            buffer = new char[16];
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">Initial buffer value.</param>
        public StringBuffer(string value)
        {
            // A null string gives an empty buffer with the default capacity of 16.
            if (value == null)
            {
                buffer = new char[16];
                return;
            }

            // Capacity equals the string length exactly, so the first append reallocates.
            buffer = value.ToCharArray();
            length = value.Length;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="capacity">Initial buffer capacity.</param>
        public StringBuffer(int capacity)
        {
            // Zero is kept as is here, unlike the two-argument constructor.
            buffer = new char[capacity];
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="capacity">Initial bufer capacity.</param>
        /// <param name="maxCapacity">Maximum capacity.</param>
        public StringBuffer(int capacity, int maxCapacity)
        {
            if (maxCapacity < 0 || capacity > maxCapacity)
            {
                throw new ArgumentOutOfRangeException();
            }

            // A zero capacity is replaced by the default of 16.
            if (capacity == 0)
            {
                capacity = 16;
            }

            buffer = new char[capacity];

            this.maxCapacity = maxCapacity;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the length of the buffer.
        /// </summary>
        public int Capacity
        {
            get { return buffer.Length; }
            // Only grows the array; a value at or below the current capacity leaves it unchanged,
            // and a value above MaxCapacity throws.
            set { EnsureCapacity(value); }
        }

        /// <summary>
        /// Gets and sets the length of the string held in the buffer.
        /// </summary>
        public int Length
        {
            get { return length; }
            // Length is not checked against Capacity. Lengthening exposes whatever characters
            // already sit in the array past the old length.
            set { length = value; }
        }

        /// <summary>
        /// Gets the maximum allowed capacity of the buffer.
        /// </summary>
        public int MaxCapacity
        {
            get { return maxCapacity; }
        }

        /// <summary>
        /// Getter and setter for characters at the specified index.
        /// </summary>
        /// <param name="index">Position index.</param>
        /// <returns>Character.</returns>
        public char this[int index]
        {
            // Only array bounds are checked, so indexes between Length and Capacity can be read
            // and written without error.
            get { return buffer[index]; }
            set { buffer[index] = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends a character.
        /// </summary>
        /// <param name="value">Character to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(char value)
        {
            // Capacity is secured before the write, so buffer[length] is always in range.
            ApproachCapacity(1);
            buffer[length++] = value;
            return this;
        }

        /// <summary>
        /// Appends an array of characters.
        /// </summary>
        /// <param name="value">Array of characters to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(char[] value)
        {
            ApproachCapacity(value.Length);
            Array.Copy(value, 0, buffer, length, value.Length);
            length += value.Length;
            return this;
        }

        /// <summary>
        /// Appends a regular string.
        /// </summary>
        /// <param name="value">Regular string to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(string value)
        {
            ApproachCapacity(value.Length);
            value.CopyTo(0, buffer, length, value.Length);
            length += value.Length;
            return this;
        }

        /// <summary>
        /// Appends a substring.
        /// </summary>
        /// <param name="value">Regular string to append from.</param>
        /// <param name="startIndex">Position index to copy from.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(string value, int startIndex)
        {
            // This local hides the field; this.length is the content length. The rest of the
            // string from startIndex is copied.
            var length = value.Length - startIndex;
            ApproachCapacity(length);
            value.CopyTo(startIndex, buffer, this.length, length);
            this.length += length;
            return this;
        }

        /// <summary>
        /// Appends a substring.
        /// </summary>
        /// <param name="value">Regular string to append from.</param>
        /// <param name="startIndex">Position index to copy from.</param>
        /// <param name="count">Number of characters.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(string value, int startIndex, int count)
        {
            ApproachCapacity(count);
            value.CopyTo(startIndex, buffer, length, count);
            length += count;
            return this;
        }

        /// <summary>
        /// Appends an object.
        /// </summary>
        /// <param name="value">Object to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(object value)
        {
            // A null object throws NullReferenceException here.
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a boolean.
        /// </summary>
        /// <param name="value">Boolean to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(bool value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a byte.
        /// </summary>
        /// <param name="value">Byte to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(byte value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a 4-byte float.
        /// </summary>
        /// <param name="value">Float to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(float value)
        {
            // Numbers use ToString with the current culture, so the decimal separator depends on
            // the thread's culture.
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends an 8-byte float.
        /// </summary>
        /// <param name="value">Double to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(double value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a 2-byte signed integer.
        /// </summary>
        /// <param name="value">Short to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(short value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a 4-byte signed integer.
        /// </summary>
        /// <param name="value">Integer to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(int value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends an 8-byte signed integer.
        /// </summary>
        /// <param name="value">Long to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(long value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a 2-byte unsigned integer.
        /// </summary>
        /// <param name="value">Unsigned short to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(ushort value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends a 4-byte unsigned integer.
        /// </summary>
        /// <param name="value">Unsigned integer to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(uint value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Appends an 8-byte unsigned integer.
        /// </summary>
        /// <param name="value">Unsigned long to append.</param>
        /// <returns>Self-instance.</returns>
        public StringBuffer Append(ulong value)
        {
            return Append(value.ToString());
        }

        /// <summary>
        /// Ensures a certain capacity.
        /// </summary>
        /// <param name="capacity">Acceptable capacity.</param>
        /// <returns>Actual buffer capacity.</returns>
        public int EnsureCapacity(int capacity)
        {
            // A request above MaxCapacity throws. The return value is the requested capacity,
            // which can be smaller than the actual array length.
            if (capacity > maxCapacity)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (capacity > buffer.Length)
            {
                var newbuffer = new char[capacity];
                // Only the content is copied; spare characters are not carried over.
                Array.Copy(buffer, newbuffer, length);
                buffer = newbuffer;
            }

            return capacity;
        }

        /// <summary>
        /// Gets the index of the first occurrence of the specified character.
        /// </summary>
        /// <param name="c">Character to find.</param>
        /// <returns>Index of the first occurrence of the specified character.</returns>
        public int IndexOf(char c)
        {
            // The search covers only the content, not the spare capacity.
            for (var i = 0; i < length; i++)
            {
                if (buffer[i] == c)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the last occurrence of the specified character.
        /// </summary>
        /// <param name="c">Character to find.</param>
        /// <returns>Index of the last occurrence of the specified character.</returns>
        public int LastIndexOf(char c)
        {
            for (var i = length - 1; i >= 0; i--)
            {
                if (buffer[i] == c)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the first occurrence of the specified string.
        /// </summary>
        /// <param name="value">String to find.</param>
        /// <returns>Index of the first occurrence of the specified string.</returns>
        public int IndexOf(string value)
        {
            // An empty search string gives -1, whereas string.IndexOf would give 0.
            if (value.Length == 0)
            {
                return -1;
            }

            for (var i = 0; i < length; i++)
            {
                if (buffer[i] == value[0])
                {
                    var index = i + 1;

                    var j = 1;
                    // The match stops at the end of the content. For example, searching "abc" for
                    // "cd" finds 'c' at 2, but j stays 1, so the result is -1.
                    while (index < length && j < value.Length)
                    {
                        if (buffer[index++] != value[j])
                        {
                            break;
                        }
                        j++;
                    }

                    if (j == value.Length)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the last occurrence of the specified string.
        /// </summary>
        /// <param name="value">String to find.</param>
        /// <returns>Index of the last occurrence of the specified string.</returns>
        public int LastIndexOf(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (value == string.Empty)
            {
                return -1;
            }

            // Starts where the whole value still fits, so a value longer than the content skips
            // the loop and returns -1.
            for (var i = length - value.Length; i >= 0; i--)
            {
                if (buffer[i] == value[0])
                {
                    var index = i;

                    var j = 1;
                    while (j < value.Length)
                    {
                        // Pre-increment: index starts at i, so comparison begins at i + 1 against
                        // value[1].
                        if (buffer[++index] != value[j])
                        {
                            break;
                        }
                        j++;
                    }

                    if (j == value.Length)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Overrides Equals().
        /// </summary>
        /// <param name="obj">Value to compare with the buffer's value.</param>
        /// <returns>True in case of the equal values.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            // Accepts a string or another StringBuffer and compares characters ordinally.
            var value = obj is StringBuffer ? obj.ToString() : obj as string;
            if (value != null)
            {
                if (value.Length != length)
                {
                    return false;
                }

                for (var i = 0; i < length; i++)
                {
                    if (buffer[i] != value[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the specified string matches this StringBuffer,
        /// using the specified comparison method.
        /// </summary>
        /// <param name="value">String value to compare with the buffer's value.</param>
        /// <param name="comparisonType">Comparison method.</param>
        /// <returns>True in case of the equal values.</returns>
        public bool Equals(string value, StringComparison comparisonType)
        {
            if (value == null)
            {
                return false;
            }

            if (value.Length != length)
            {
                return false;
            }

            // Builds a string copy so the requested comparison type can be applied.
            if (!value.Equals(ToString(), comparisonType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overrides ToString().
        /// </summary>
        /// <returns>String image of the buffer.</returns>
        public override string ToString()
        {
            return new string(buffer, 0, Length);
        }

        /// <summary>
        /// Overrides GetHashCode().
        /// </summary>
        /// <returns>Hashcode.</returns>
        public override int GetHashCode()
        {
            // The hash follows the current content, consistent with Equals, and changes whenever
            // the buffer is modified.
            return ToString().GetHashCode();
        }

        #endregion

        #region Private Methods

        private int ApproachCapacity(int value)
        {
            // Growth doubles the needed size, capped at maxCapacity but never below the needed
            // size. The long cast keeps the doubling from overflowing. For example, length 10 plus
            // 10 more needs 20 and gives capacity 40; with maxCapacity 30 it gives 30. A need
            // above maxCapacity throws in EnsureCapacity.
            int result = length + value;
            if (result > buffer.Length)
            {
                EnsureCapacity(Math.Max(result, (int)Math.Min((long)result * 2, maxCapacity)));
            }

            return Capacity;
        }

        #endregion
    }
}
