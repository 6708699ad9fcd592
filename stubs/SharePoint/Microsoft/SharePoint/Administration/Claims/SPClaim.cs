// Stand-in for SharePoint Server 2013: a claim (type, value, value type, original issuer).
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            this.ClaimType = claimType;
            this.Value = value;
            this.ValueType = valueType;
            this.OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; private set; }

        public string Value { get; private set; }

        public string ValueType { get; private set; }

        public string OriginalIssuer { get; private set; }

        public override string ToString()
        {
            return SPClaimProviderManager.Local.EncodeClaim(this);
        }
    }
}
