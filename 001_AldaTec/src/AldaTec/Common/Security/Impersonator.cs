using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Net;



namespace AldaTec.Security
{
	/// <summary>
	/// Helper class to impersonate users
	/// </summary>
	public sealed class Impersonator : IDisposable 
	{
		// Private Constants
		const int LOGON32_LOGON_BATCH              = 4; //Indicates a batch logon. The new token is a batch token, and the process can use it to access system objects for which the user has been granted the right to logon as a batch job. 
		/// <summary>
		/// Passed to LogonUser together with the batch logon type in GetIdentityToImpersonate.
		/// </summary>
		const int _LOGON32_PROVIDER_DEFAULT         = 0;  // refers to the standard Microsoft logon provider 
		// Private Variables
		string _LogonUserName  = "";   //User name to be used in impersonation
		string _LogonPassword  = "";   //Password to be used in impersonation
		string _LogonDomain    = "";     //Logon domain to be used in impersonation
		WindowsIdentity _identity = null;//Token of the impersonated user
		/// <summary>
		/// When false, Impersonate returns early while the thread is already marked Self.
		/// </summary>
		bool _AllowMultipleImpersonationContexts = false;
		WindowsImpersonationContext _savedContext = null;

		/* Needed Win API function calls */
		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider,ref IntPtr phToken );

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern bool CloseHandle(IntPtr hHandle);
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public Impersonator()
		{
			this._LogonUserName  = "";
			this._LogonDomain    = "";
			this._LogonPassword  = "";
			this._identity = null;
		}
		/// <summary>
		/// Constructor taking specific username, domain and password.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="domain"></param>
		/// <param name="password"></param>
		/// <example>
		/// <code>
		/// Impersonator imp = new Impersonator("user","domain","password");
		/// imp.Impersonate();
		/// // do stuff here
		/// imp.Undo();
		/// </code>
		/// </example>
		public Impersonator(string username, string domain, string password) 
		{
			if (username == null) { throw new ArgumentNullException("username"); } 
			if (domain == null) { throw new ArgumentNullException("domain"); } 
			if (password == null) { throw new ArgumentNullException("password"); } 

			this._LogonUserName  = username;
			this._LogonDomain = domain;
			this._LogonPassword  = password;

			this._identity = null;
		}
        /// <summary>
        /// Constructor taking username and password.
        /// </summary>
        /// <param name="login">User login, in the form domain\username</param>
        /// <param name="password">User password</param>
        /// <example>
        /// <code>
        /// Impersonator imp = new Impersonator(@"domain\user","password");
        /// imp.Impersonate();
        /// // do stuff here
        /// imp.Undo();
        /// </code>
        /// </example>
        public Impersonator(string login, string password)
        {
            if (login == null) { throw new ArgumentNullException("login"); }
            if (password == null) { throw new ArgumentNullException("password"); }

            // Only the first backslash splits. "corp\alice" gives domain "corp" and user "alice",
            // and "a\b\c" gives domain "a" and user "b\c". A missing backslash (-1), a leading one
            // (0) or a trailing one is rejected.
            int split = login.IndexOf("\\");
            if (split <= 0 || split == login.Length - 1)
                throw new ArgumentException("Login must be in the form domain\\username.", "login");

            this._LogonDomain = login.Substring(0, split);
            this._LogonUserName = login.Substring(split + 1);
            this._LogonPassword = password;
        }
		/// <summary>
		/// Constructor taking a specific token
		/// </summary>
		/// <param name="identity"></param>
        /// <example>
        /// <code>
        /// WindowsIdentity wi = Thread.CurrentPrincipal.Identity as WindowsIdentity;
        /// Impersonator imp = new Impersonator(wi);
        /// imp.Impersonate();
        /// // do stuff here
        /// imp.Undo();
        /// </code>
        /// </example>
		public Impersonator(WindowsIdentity identity)
		{
			this._LogonUserName  = "";
			this._LogonDomain    = "";
			this._LogonPassword  = "";

			this._identity = identity;
		}

        /// <summary>
        /// Both credential overloads go through the three-string constructor, so a null user name,
        /// domain or password throws ArgumentNullException.
        /// </summary>
        public Impersonator(NetworkCredential credential)
            : this(credential.UserName, credential.Domain, credential.Password)
        {
        }
        public Impersonator(SecureCredential credential)
            : this(credential.UserName, credential.Domain, credential.Password)
        {
        }

		/// <summary>
		/// Perform the impersonation.
		/// </summary>
		/// <returns></returns>
		public Impersonator Impersonate() 
		{
			// If already impersonating, then just return.
			// This allows this method to be called repeatedly without issue.
			if (this._savedContext != null)
			{
				return this;
			}
			if(Impersonator.CurrentImpersonationContext == ImpersonationContext.Self && !this._AllowMultipleImpersonationContexts)
			{
                return this;
			}

			// The early returns above cover only this instance and the Self state, so a thread
			// already under another instance's Identity impersonation goes on to impersonate
			// again. With neither an identity nor a user name, a zero token reverts the thread to
			// the process account, and the thread is recorded as Self.
			if (this._identity == null && this._LogonUserName == "")
			{
				this._savedContext = WindowsIdentity.Impersonate(IntPtr.Zero);
				_impersonationContexts[Thread.CurrentThread] = ImpersonationContext.Self;
			}
			else
			{
				// The identity is cached in _identity, so only the first Impersonate of an
				// instance calls LogonUser.
				WindowsIdentity thisIdentity = GetIdentityToImpersonate();
		
				this._savedContext = thisIdentity.Impersonate();
				_impersonationContexts[Thread.CurrentThread] = ImpersonationContext.Identity;
			}

            return this;
		}
        /// <summary>
        /// Immediately impersonates the current user.
        /// </summary>
        /// <returns></returns>
        /// <example>
        /// <code>
        /// Impersonator.ImpersonateSelf().Undo();
        /// </code>
        /// </example>
        public static Impersonator ImpersonateSelf()
        {
            // The cast picks the WindowsIdentity constructor. A bare null would be ambiguous
            // between the single-argument constructors.
            Impersonator imp = new Impersonator((WindowsIdentity)null);
            imp.Impersonate();
            return imp;
        }
        /// <summary>
        /// Immediately impersonates the given current user.
        /// </summary>
        /// <returns></returns>
        /// <example>
        /// <code>
        /// Impersonator.Impersonate(idenity).Undo();
        /// </code>
        /// </example>
        public static Impersonator Impersonate(WindowsIdentity identity)
        {
            Impersonator imp = new Impersonator(identity);
            imp.Impersonate();
            return imp;
        }

        /// <summary>
        /// Stops impersonation, reverting back to the current user.
        /// </summary>
		public void Undo() 
		{
            // If not already impersonating, then just return.
            // This allows this method to be called repeatedly without issue.
            if (this._savedContext != null)
			{
				// The saved context restores the identity the thread had before Impersonate, and
				// the thread's state is then cleared to None.
				this._savedContext.Undo();
				this._savedContext = null;
				_impersonationContexts[Thread.CurrentThread] = null;
			}
		}
        /// <summary>
        /// Alias for Undo()
        /// </summary>
		public void Dispose() 
		{
            // This lets a using block end the impersonation. Calling it twice does nothing more,
            // since Undo checks _savedContext.
            Undo();
		}

        /// <summary>
        /// Indicates whether the current thread is impersonating.
        /// </summary>
        public static bool IsImpersonating
        {
            get { return CurrentImpersonationContext != ImpersonationContext.None; }
        }
        /// <summary>
        /// Returns the state of the current thread with regard to impersonation.
        /// </summary>
        public static ImpersonationContext CurrentImpersonationContext
        {
            get
            {
                // State is kept per thread in a static synchronized table. A thread that never
                // impersonated, or has undone, reads as None.
                object context = _impersonationContexts[Thread.CurrentThread];
                if (context == null)
                    return ImpersonationContext.None;
                return (ImpersonationContext)context;
            }
        }


        /// <summary>
        /// Indicates whether multiple impersonations are allowed in the current thread.
        /// </summary>
		public bool AllowMultipleImpersonationContexts
		{
			get { return this._AllowMultipleImpersonationContexts; }
			set { this._AllowMultipleImpersonationContexts = value; }
		}

        static Hashtable _impersonationContexts = Hashtable.Synchronized(new Hashtable());

		private WindowsIdentity GetIdentityToImpersonate()
		{
			if(this._identity == null)
			{
                IntPtr tokenHandle = new IntPtr(0);
				tokenHandle = IntPtr.Zero;

                // On failure, the Win32 error code is put into the exception message.
                bool returnValue = LogonUser(
					this._LogonUserName, 
					this._LogonDomain, 
					this._LogonPassword,
					LOGON32_LOGON_BATCH, 
					_LOGON32_PROVIDER_DEFAULT,
					ref tokenHandle);

                if (!returnValue)
                {
                    int errCode = Marshal.GetLastWin32Error();
                    throw new UnauthorizedAccessException("User logon failed. Error Number: " + errCode);
                }

                // WindowsIdentity keeps its own duplicate of the token, so the handle from
                // LogonUser is closed right after.
                this._identity = new WindowsIdentity(tokenHandle);
                CloseHandle(tokenHandle);
				
			}
			return this._identity;
		}
	}
}
