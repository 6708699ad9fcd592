// Stand-in for SharePoint Server 2013: the kinds of claim issuers.
namespace Microsoft.SharePoint.Administration.Claims
{
    public enum SPOriginalIssuerType
    {
        Unknown,
        Windows,
        TrustedProvider,
        ClaimProvider,
        Forms,
        SecurityTokenService
    }
}
