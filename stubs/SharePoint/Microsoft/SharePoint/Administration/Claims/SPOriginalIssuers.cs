// Stand-in for SharePoint Server 2013: the names of claim issuers.
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType)
        {
            return Format(issuerType, null);
        }

        /// <summary>"Windows", "SecurityTokenService", or "Forms:name" / "TrustedProvider:name" / "ClaimProvider:name".</summary>
        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            switch (issuerType)
            {
                case SPOriginalIssuerType.Windows:
                case SPOriginalIssuerType.SecurityTokenService:
                    return issuerType.ToString();
                default:
                    return issuerType + ":" + issuerIdentifier;
            }
        }
    }
}
