/*
 * Formats a byte count as a short human-readable size.
 */
namespace AldaTec.Text
{
	/// <summary>
	/// Number formatting helpers.
	/// </summary>
	public static class Number
	{
		/// <summary>
		/// Returns null for zero or negative sizes; steps are 1024-based and rounded to whole
		/// units, so 1800 gives '2 KB' and 500 gives '500 B'.
		/// </summary>
		public static string ToFileSizeString(this long size)
		{
			string result = null;
			
			if (size > 0)
			{
				if (size >= 1024 * 1024 * 1024) {
					float sizeInGB = size;
					sizeInGB /= (1024*1024*1024);
					result = sizeInGB.ToString("##") + " GB";				
				} else if (size >= 1024 * 1024) {
					float sizeInMB = size;
					sizeInMB /= (1024* 1024);
					result = sizeInMB.ToString("##") + " MB";
				} else if (size >= 1024) {
					float sizeInKB = size;
					sizeInKB /= 1024;
					result = sizeInKB.ToString("##") + " KB";
				} else {
					result = size + " B";
				}
			}
			
			return result;
		}				
	}
}
