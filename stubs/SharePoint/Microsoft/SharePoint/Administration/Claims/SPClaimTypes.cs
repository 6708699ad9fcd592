// Stand-in for SharePoint Server 2013: the claim types SharePoint uses.
namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPClaimTypes
    {
        public const string UserLogonName = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname";
        public const string UserIdentifier = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userid";
        public const string IdentityProvider = "http://schemas.microsoft.com/sharepoint/2009/08/claims/identityprovider";
    }
}
