// Stand-in for SharePoint Server 2013: the identity a site collection is opened as.
using System;
using System.Text;

namespace Microsoft.SharePoint
{
    [Serializable]
    public sealed class SPUserToken
    {
        public SPUserToken(byte[] token)
        {
            this.BinaryToken = token;
        }

        internal SPUserToken(string loginName)
            : this(Encoding.UTF8.GetBytes(loginName))
        {
        }

        public byte[] BinaryToken { get; private set; }

        internal string LoginName
        {
            get { return Encoding.UTF8.GetString(this.BinaryToken); }
        }

        /// <summary>Whether the token is the system account's.</summary>
        public bool IsSystemAccount
        {
            get { return string.Equals(this.LoginName, StandIn.Principals.SystemAccountLogin, StringComparison.OrdinalIgnoreCase); }
        }
    }
}
