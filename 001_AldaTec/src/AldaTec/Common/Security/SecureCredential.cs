using System;
using System.Xml.Serialization;
using System.Net;
using System.Security.Permissions;

namespace AldaTec.Security 
{
    /// <summary>
    /// An implementation of ICredentials that stores the user name and password scrambled.
    /// </summary>
    /// <remarks>This class exists mostly because so much .NET relies on the ICredentials interface that
    /// you do not have a choice of how you provide credentials to many library components. In a real 
    /// security sense, this class provides equivalent protection to storing  your credentials in your
    /// .config files. Not much, in other words. It provides a little more protection than if you just 
    /// naively store credentials in memory, but is by no means what you would call "secure".</remarks>
	public sealed class SecureCredential: ICredentials
	{
		/// <summary>
		/// The field named scrambledPassword holds the password exactly as given; scrambling
		/// happens only in the ScrambledPassword accessors.
		/// </summary>
		private string username;
        private string scrambledPassword;
        private string domain;
        private bool readOnly;

        /// <summary>
        /// Charaters accepted as a separator between domain and username.
        /// </summary>
        private static readonly char[] ValidDomainSeparators = new char[] { '\\' };

        /// <summary>
        /// Magic string that gets prepended to the text of scrambled values.
        /// </summary>
        private static readonly string ScrambledTextMagicString = "#scrambled";

        /// <summary>
        /// Creates a new <c>SecureCredential</c> object with no identification information in it.
        /// </summary>
		public SecureCredential()
		{
		}

        /// <summary>
        /// Constructs a <b>SecureCredential</b> object from the given username, password, and domain.
        /// </summary>
        /// <param name="userName"><p>Username, not including domain.</p></param>
        /// <param name="password">Password associated with the user.</param>
        /// <param name="domain">Domain associated with user.</param>
		public SecureCredential(string userName, string password, string domain)
		{
			this.username = userName;
			// Stored as given, without scrambling.
			this.scrambledPassword = password;
            this.domain = domain;
        }

        /// <summary>
        /// Constructs a <b>SecureCredential</b> from a specified login string and password.
        /// </summary>
        /// <param name="login">A combination of domain and username. When <b>null</b>, no domain and username are set.
        /// Otherwise it must be a backslash-separated domain and username (e.g., "DOMAIN\User Name").
        /// </param>
        /// <param name="password">The password.</param>
        public SecureCredential(string login, string password)
        {
            if (login != null)
            {
                // Exactly one backslash is required. "DOMAIN\User" works; "User" or "A\B\C"
                // throws, while "\User" yields an empty domain.
                string[] parts = login.Split(ValidDomainSeparators);
                if (parts.Length != 2)
                {
                    throw new ArgumentException("login");
                }

                this.domain = parts[0];
                this.username = parts[1];
            }

            // The password may be null.
            this.scrambledPassword = password;
        }

        /// <summary>
        /// The user name.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.username;
            }
            set
            {
                // Read-only instances throw NotSupportedException from every setter.
                this.EnsureWriteable();
                this.username = value;
            }
        }

        /// <summary>
        /// The actual <b>Password</b>. Scrambled for storage in <see cref="ScrambledPassword"/>.
        /// </summary>
        /// <remarks>We <b>cannot</b> use a <see cref="System.Security.SecureString"/> because of the recipient
        /// of this is <see cref="GetCredential"/>. Supposedly SecureString will fix this in
        /// the CLR 2.0/.NET 2.0.  This is what the documentation says about <b>SecureString</b>:
        /// <br/>
        /// <i>Future versions of .NET will likely include versions of the String and StringBuilder
        /// classes that have opaque (non-UNICODE interpretable) storage, as well as providing
        /// encryption support. String and StringBuilder are reference types and reference types 
        /// get paged to disk rather than swapped (like value types), so until this is changed,
        /// SecureString is the next best way to avoid passwords in process minidumps.</i></remarks>
        [XmlIgnore]
        public string Password
        {
            // The link demand check stops other assemblies from reading the password, for example
            // to save it by serializing it.
            [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "0024000004800000940000000602000000240000525341310004000001000100014105D228A60645A55785DA704AD6963CE33094D39952801499C8A4190C5346271F8B212C68F3B7AFAEDCD7D7CF58C33FE2F49A29DFF143DDD6C69B172DC8888CC0A0D197DDE3D81CA919CF443415AC6824C86D4E62097727D66A11B4167DA7050B31FF30106F4076061D7915E045C06DCCC90F4BE70E692F559A9E9D7F92DF")]
            get
            {
                return this.scrambledPassword;
            }
            set
            {
                this.EnsureWriteable();
                this.scrambledPassword = value;
            }
        }

        /// <summary>
        /// The <see cref="Password"/>, scrambled for storage.
        /// </summary>
        [XmlElement("Password")]
        public string ScrambledPassword
        {
            get
            {
                // A null password is passed straight to Scramble. Each access builds a new
                // Scrambler from the same constant, and the setter below relies on that same
                // constant to unscramble.
                return ScrambledTextMagicString + ScramblerInstance.Scramble(this.scrambledPassword);
            }
            set
            {
                this.EnsureWriteable();
                // The value must not be null. Text without the marker is taken as a plain
                // password, so stored XML may hold either form.
                if (value.StartsWith(ScrambledTextMagicString))
                {
                    // Strips the 10-character marker before unscrambling.
                    this.scrambledPassword = ScramblerInstance.Unscramble(value.Substring(ScrambledTextMagicString.Length));
                }
                else
                {
                    this.scrambledPassword = value;
                }
            }
        }

        /// <summary>
        /// The domain associated with <see cref="UserName"/>.
        /// </summary>
        public string Domain
        {
            get
            {
                return this.domain;
            }
            set
            {
                this.EnsureWriteable();
                this.domain = value;
            }
        }

        /// <summary>
        /// Gets a new instance of <see cref="SecureCredential"/> initialized with the same
        /// UserName, password, and domain as the current instance, but that is set to be
        /// readonly. An attempt to set the values on an instance of <see cref="SecureCredential"/>
        /// that is readonly will result in an exception.
        /// </summary>
        public SecureCredential AsReadOnly
        {
            get
            {
                // The copy takes the current values; later changes to this instance do not affect
                // it.
                SecureCredential ret = new SecureCredential(this.UserName, this.Password, this.Domain);
                // No member clears this flag, so a read-only copy stays read-only.
                ret.readOnly = true;
                return ret;
            }
        }

        /// <summary>
        /// Returns <b>true</b> if this instance of <see cref="SecureCredential"/> is 
        /// readonly. In general, any instance returend by <see cref="AsReadOnly"/> will
        /// be readonly, while all other instances will be readwrite.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.readOnly;
            }
        }

        /// <summary>
        /// Gets the credentials. Implementation of <see cref="ICredentials"/>.
        /// </summary>
        /// <param name="uri">Ignored.</param>
        /// <param name="authType">Ignored.</param>
        /// <returns>An instance of <see cref="NetworkCredential"/>.</returns>
        public NetworkCredential GetCredential(Uri uri, string authType)
		{
			// uri and authType play no part; every call returns a new NetworkCredential with the
			// same values.
			return new NetworkCredential(this.UserName, this.Password, this.Domain);
		}

        /// <summary>
        /// Any two instances of <see cref="SecureCredential"/> for which <see cref="UserName"/>,
        /// <see cref="Password"/>, and <see cref="Domain"/> and is equal will be considered
        /// equal.
        /// </summary>
        /// <param name="obj">Any other object is to be compared to this object.</param>
        /// <returns><b>true</b> if <c>this</c> is equal to <paramref name="obj"/> (both type-compatible and value-compatible).</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (this.GetType() != obj.GetType())
            {
                return false;
            }

            SecureCredential other = (SecureCredential)obj;

            if (!object.Equals(this.username, other.username)) return false;
            if (!object.Equals(this.scrambledPassword, other.scrambledPassword)) return false;
            if (!object.Equals(this.domain, other.domain)) return false;
            // The read-only flag takes part in equality, so an AsReadOnly copy never equals its
            // source.
            if (!this.readOnly.Equals(other.readOnly)) return false;

            return true;
        }

        /// <summary>
        /// Gets a hashcode based on the values of <see cref="UserName"/>, <see cref="Password"/>, 
        /// and <see cref="Domain"/>.
        /// </summary>
        /// <returns>A meaningful hashcode.</returns>
        public override int GetHashCode()
        {
            // Null fields are skipped and each other field is folded in as 29 * hc + field hash.
            // Overflow wraps silently in the default unchecked context. The fields match those
            // used by Equals.
            int hc = 51033244;

            if (this.username != null)
            {
                hc = 29 * hc + this.username.GetHashCode();
            }

            if (this.scrambledPassword != null)
            {
                hc = 29 * hc + this.scrambledPassword.GetHashCode();
            }

            if (this.domain != null)
            {
                hc = 29 * hc + this.domain.GetHashCode();
            }

            hc = 29 * hc + this.readOnly.GetHashCode();

            return hc;
        }

        /// <summary>
        /// Internal method to check and respond to writeability constraint for
        /// different set operations.
        /// </summary>
        private void EnsureWriteable()
        {
            if (this.readOnly)
            {
                throw new NotSupportedException("This instance of SecureCredentials is read-only");
            }
        }

        /// <summary>
        /// Fetches a scrambler instance.
        /// </summary>
        /// <returns>A new scrambler instance.</returns>
        private static Scrambler ScramblerInstance
        {
            get
            {
                // A new Scrambler is made on every access; Scramble and Unscramble must be built
                // with the same constant for values to round-trip.
                return new Scrambler(9859873);
            }
        }
    }
}
