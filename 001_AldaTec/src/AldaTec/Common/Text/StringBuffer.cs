using System;
using System.Collections.Generic;

namespace AldaTec.Text
{
    /// <summary>
    /// Resizeable string buffer class.
    /// </summary>
    [Serializable]
    public sealed class StringBuffer
    {
        // Methods
        /// <summary>
        /// Creates a string buffer with a capacity to use and the maximum capacity to use.
        /// </summary>
        /// <param name="capacity">Initial capacity</param>
        /// <param name="maxCapacity">Maximum capacity of the buffer</param>
        public StringBuffer( int capacity, int maxCapacity )
        {
            // Start from the unbounded maximum so that the buffer is in a consistent state before
            // the range check runs.
            m_capacity = int.MaxValue;
            // A negative maximum, or an initial size larger than the maximum, is rejected before
            // any array is allocated.
            if ( (maxCapacity < 0) || (capacity > maxCapacity) )
            {
                throw new ArgumentOutOfRangeException();
            }
            // A zero capacity is replaced by 16 so that Ensure, which doubles the required size,
            // always starts from a non-empty array.
            if ( capacity == 0 )
            {
                capacity = 16;
            }
            this.m_string = new char[ capacity ];
            // The maximum is stored only after the array exists, so EnsureCapacity checks every
            // later growth against it.
            this.m_capacity = maxCapacity;
        }

        /// <summary>
        /// Creates a string buffer with a capacity to use.
        /// </summary>
        /// <param name="capacity">Initial capacity</param>
        public StringBuffer( int capacity )
        {
            // This constructor leaves the maximum at int.MaxValue. A capacity of zero is kept as
            // is, and the first Append then grows the array from length zero.
            this.m_string = new char[ capacity ];
        }

        /// <summary>
        /// Creates a string buffer with a string to use.
        /// </summary>
        /// <param name="value">Initial string value</param>
        public StringBuffer( string value )
        {
            // A null value gives an empty buffer with 16 slots. Any other string is copied and
            // becomes the initial content, with its length as the capacity.
            m_capacity = int.MaxValue;
            if ( value == null )
            {
                this.m_string = new char[ 16 ];
                return;
            }
            this.m_string = value.ToCharArray();
            this.m_length = value.Length;
        }

        /// <summary>
        /// Creates a string buffer.
        /// </summary>
        public StringBuffer()
        {
            this.m_string = new char[ 16 ];
        }

        /// <summary>
        /// Appends a character to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Character to append</param>
        public StringBuffer Append( char value )
        {
            // Ensure runs before the write, so m_length always indexes a valid slot.
            this.Ensure( 1 );
            m_string[ m_length++ ] = value;
            return this;
        }

        /// <summary>
        /// Appends a char array to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Array of characters to append</param>
        public StringBuffer Append( char[] value )
        {
            // A null array throws NullReferenceException here, before the buffer is touched.
            this.Ensure( value.Length );
            Array.Copy( value, 0, m_string, m_length, value.Length );
            m_length += value.Length;
            return this;
        }

        /// <summary>
        /// Appends a string to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">String to append</param>
        public StringBuffer Append( string value )
        {
            this.Ensure( value.Length );
            value.CopyTo( 0, m_string, m_length, value.Length );
            m_length += value.Length;
            return this;
        }

        /// <summary>
        /// Appends a substring of a string to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">String to append</param>
        /// <param name="startIndex">Starting index to append from</param>
        public StringBuffer Append( string value, int startIndex )
        {
            // Appends the tail from startIndex to the end. For example, "abcdef" with startIndex 2
            // copies 4 characters, "cdef".
            int count = value.Length - startIndex;
            this.Ensure( count );
            value.CopyTo( startIndex, m_string, m_length, count );
            m_length += count;
            return this;
        }

        /// <summary>
        /// Appends a substring of a string to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">String to append</param>
        /// <param name="startIndex">Starting index to append from</param>
        /// <param name="count">Number of characters to append</param>
        public StringBuffer Append( string value, int startIndex, int count )
        {
            // Growth happens before the copy, so when CopyTo rejects a bad startIndex or count,
            // the length is left unchanged.
            this.Ensure( count );
            value.CopyTo( startIndex, m_string, m_length, count );
            m_length += count;
            return this;
        }

        /// <summary>
        /// Appends an object to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Object to append</param>
        public StringBuffer Append( object value )
        {
            // All the value-type overloads below go through ToString, so they format with the
            // current culture.
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a boolean to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Boolean to append</param>
        public StringBuffer Append( bool value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a byte to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Byte to append</param>
        public StringBuffer Append( byte value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a float to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Float to append</param>
        public StringBuffer Append( float value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a double to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Double to append</param>
        public StringBuffer Append( double value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a short to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Short to append</param>
        public StringBuffer Append( short value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends an int to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Int to append</param>
        public StringBuffer Append( int value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends a long to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Long to append</param>
        public StringBuffer Append( long value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends an unsigned short to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Unsigned short to append</param>
        public StringBuffer Append( ushort value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends an unsigned int to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Unsigned int to append</param>
        public StringBuffer Append( uint value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Appends an unsigned long to the end of this StringBuffer.
        /// </summary>
        /// <param name="value">Unsigned long to append</param>
        public StringBuffer Append( ulong value )
        {
            return Append( value.ToString() );
        }

        /// <summary>
        /// Ensures that this StringBuffer has the specified capacity.
        /// </summary>
        /// <param name="capacity">Minimum capacity required</param>
        public int EnsureCapacity( int capacity )
        {
            // Asking for more than the maximum throws, even when the current array is already
            // large enough.
            if ( capacity > m_capacity )
            {
                throw new ArgumentOutOfRangeException();
            }
            // The array only grows and never shrinks. Only the first m_length characters are
            // copied across.
            if ( capacity > m_string.Length )
            {
                char[] array = new char[ capacity ];
                Array.Copy( m_string, array, m_length );
                m_string = array;
            }
            return capacity;
        }

        /// <summary>
        /// Finds the index of the first occurrence of a character within this StringBuffer.
        /// </summary>
        /// <param name="c">Character to find</param>
        /// <returns>Index of the character. -1 if it is not found</returns>
        public int IndexOf( char c )
        {
            for ( int i = 0; i < m_length; i++ )
            {
                if ( m_string[ i ] == c )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the index of the last occurrence of a character within this StringBuffer.
        /// </summary>
        /// <param name="c">Character to find</param>
        /// <returns>Index of the character. -1 if it is not found</returns>
        public int LastIndexOf( char c )
        {
            for ( int i = m_length - 1; i >= 0; i-- )
            {
                if ( m_string[ i ] == c )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the index of the first occurrence of a string within this StringBuffer.
        /// </summary>
        /// <param name="value">String to find</param>
        /// <returns>Index of the string. -1 if it is not found</returns>
        public int IndexOf( string value )
        {
            // An empty search string is reported as not found rather than as index 0.
            if ( value == "" )
            {
                return -1;
            }
            for ( int i = 0; i < m_length; i++ )
            {
                // A match can only be reported after all characters of value have been compared. A
                // prefix that runs into the end of the buffer leaves num3 short and is rejected.
                if ( m_string[ i ] == value[ 0 ] )
                {
                    int num2 = i + 1;
                    int num3 = 1;
                    while ( (num2 < m_length) && (num3 < value.Length) )
                    {
                        if ( m_string[ num2++ ] != value[ num3 ] )
                        {
                            break;
                        }
                        num3++;
                    }
                    if ( num3 == value.Length )
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the index of the last occurrence of a string within this StringBuffer.
        /// </summary>
        /// <param name="value">String to find</param>
        /// <returns>Index of the string. -1 if it is not found</returns>
        public int LastIndexOf( string value )
        {
            if ( value == null )
            {
                throw new ArgumentNullException( "value" );
            }
            if ( value == "" )
            {
                return -1;
            }
            // The scan starts at the last position where value could still fit, so ++index never
            // reads past m_length.
            for ( int i = m_length - value.Length; i >= 0; i-- )
            {
                if ( m_string[ i ] == value[ 0 ] )
                {
                    int index = i;
                    int num3 = 1;
                    while ( num3 < value.Length )
                    {
                        if ( m_string[ ++index ] != value[ num3 ] )
                        {
                            break;
                        }
                        num3++;
                    }
                    if ( num3 == value.Length )
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a string whose value is this string.
        /// </summary>
        /// <returns>This string</returns>
        public override string ToString()
        {
            // Only the used part of the array is returned; spare capacity is left out.
            return new string( m_string, 0, this.Length );
        }

        /// <summary>
        /// Ensures that this StringBuffer has room for the given number of additional
        /// characters. If it has not, the buffer is resized to twice the required size.
        /// </summary>
        /// <param name="length">Number of characters to be added</param>
        private int Ensure( int length )
        {
            // Grows to twice the required size, not the current size. For example, with length 10,
            // an array of 16 and 8 more characters, the required size is 18 and the new array
            // holds 36.
            int capacity = m_length + length;
            if ( capacity > m_string.Length )
            {
                // The doubled size is capped at the maximum, so only a required size beyond
                // MaxCapacity throws.
                this.EnsureCapacity( Math.Max( capacity, (int)Math.Min( (long)capacity * 2, m_capacity ) ) );
            }
            return Capacity;
        }

        // Properties

        /// <summary>
        /// Gets or sets the current capacity of this StringBuffer.
        /// </summary>
        public int Capacity
        {
            get
            {
                return m_string.Length;
            }
            set
            {
                this.EnsureCapacity( value );
            }
        }

        /// <summary>
        /// Gets or sets the length of this StringBuffer.
        /// </summary>
        public int Length
        {
            get
            {
                return m_length;
            }
            // The setter is not checked against the array size. Shrinking it truncates the
            // content; raising it past the written characters exposes stale or zero characters.
            set
            {
                m_length = value;
            }
        }

        /// <summary>
        /// Gets the maximum capacity of this StringBuffer.
        /// </summary>
        public int MaxCapacity
        {
            get
            {
                return m_capacity;
            }
        }

        /// <summary>
        /// Gets or sets the character at the specific index in this StringBuffer.
        /// </summary>
        public char this[ int index ]
        {
            // Indexing reaches the whole array, not only the first Length characters.
            get
            {
                return m_string[ index ];
            }
            set
            {
                m_string[ index ] = value;
            }
        }

        // Fields

        /// <summary>
        /// Character array holding this string
        /// </summary>
        private char[] m_string;

        /// <summary>
        /// Length of this StringBuffer
        /// </summary>
        private int m_length;

        /// <summary>
        /// Maximum capacity of this StringBuffer
        /// </summary>
        private int m_capacity = int.MaxValue;
    }
}
