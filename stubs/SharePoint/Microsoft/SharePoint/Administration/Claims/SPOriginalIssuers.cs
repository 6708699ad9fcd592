// Stand-in for SharePoint Server 2013: the names of claim issuers ("Windows", "Forms:provider" …).
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPOriginalIssuers
    {
        public static string Format(SPOriginalIssuerType issuerType)
        {
            return Format(issuerType, null);
        }

        public static string Format(SPOriginalIssuerType issuerType, string issuerIdentifier)
        {
            switch (issuerType)
            {
                case SPOriginalIssuerType.Windows:
                    return "Windows";
                case SPOriginalIssuerType.SecurityTokenService:
                    return "SecurityTokenService";
                default:
                    return issuerType + ":" + issuerIdentifier;
            }
        }
    }
}
