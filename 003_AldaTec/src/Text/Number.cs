namespace AldaTec.Text
{
    #region Using Directives


    #endregion

    /// <summary>
    /// Provides utility methods to operate with number values, both as raw types and as Xml strings.
    /// </summary>
    public static class Number
    {
        #region Public Methods

        /// <summary>
        /// Returns a string representation of the given size specified as a number of bytes
        /// in the form as "NNN KB", or "NNN MB", or "NNN GB". Valid size is considered
        /// to be greater or equal to 1.
        /// </summary>
        /// <param name="size">Size to convert, in bytes.</param>
        /// <returns>String representation of the bytes in number (unit) format.</returns>
        public static string ToFileSizeString(long size)
        {
            string s = null;
            // Zero and negative sizes return null.
            if (size > 0)
            {
                // GB  1073741824
                // MB  1048576
                // KB  1024
                // Bt  1

                if (size >= (1 << 30))
                {
                    float val = size;
                    val /= (1 << 30);
                    // The "##" format rounds to whole units with no decimals. For example, 5000000
                    // bytes is 4.77 MB and prints as "5 MB".
                    s = val.ToString("##") +
                        " GB";
                }
                else if (size >= (1 << 20))
                {
                    float val = size;
                    val /= (1 << 20);
                    s = val.ToString("##") +
                        " MB";
                }
                else if (size >= (1 << 10))
                {
                    float val = size;
                    val /= (1 << 10);
                    // 1600 bytes is 1.5625 KB and prints as "2 KB", so anything from 1024 upward
                    // loses the byte precision.
                    s = val.ToString("##") +
                        " KB";
                }
                else
                {
                    // Below 1024 the exact count is printed, for example "512 B".
                    s = size + " B";
                }
            }

            return s;
        }

        #endregion
    }
}
