/*
 * Names some SQL Server error numbers and classifies a SqlException as an access failure by its
 * Number.
 */
using System.Data.SqlClient;

namespace AldaTec.Common.Data.SqlClient
{
    /// <summary>
    /// Error codes returned by Sql Server.
    /// </summary>
    public sealed class SqlErrorCodes
    {
        public const int PermissionDeniedOnObject = 229;

        public const int UniqueConstraintViolation = 2627;

        public const int LoginFailed = 18452;

        public const int AccessDenied = 18456;

        public const int LoginError = 4060;

        public const int LoginProcessError = 233;
		
		/// <summary>
		/// Private so the class is used only through its static members.
		/// </summary>
		private SqlErrorCodes()
		{
		}
		
		
		/// <summary>
		/// Returns true for the named codes plus the extra numbers listed, and false for any other
		/// number.
		/// </summary>
		public static bool IsUnauthorizedAccess(SqlException ex)
		{
			switch (ex.Number)
			{
				case PermissionDeniedOnObject: 
				case LoginFailed: 
				case AccessDenied: 
				case LoginError: 
				case LoginProcessError: 
				case 4019: 
				case 4064: 
				case 18450: 
				case 18451: 
				case 18457: 
				case 18461: 
					return true;
			}
			
			return false;
		}
    }
}
