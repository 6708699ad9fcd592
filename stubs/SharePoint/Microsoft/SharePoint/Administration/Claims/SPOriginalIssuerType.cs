// Stand-in for SharePoint Server 2013: who issued a claim.
namespace Microsoft.SharePoint.Administration.Claims
{
    public enum SPOriginalIssuerType
    {
        Unknown = 0,
        SecurityTokenService = 1,
        Windows = 2,
        Forms = 3,
        TrustedProvider = 4,
        ClaimProvider = 5
    }
}
