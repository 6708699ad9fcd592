// Stand-in for SharePoint Server 2013: encodes and decodes identity claims ("i:0#.w|domain\user").
using System;

namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// Identity claims are encoded as SharePoint encodes them: "i:0" + claim type character ('#' for
    /// the logon name, '.' …) + value type character ('.' for string) + issuer character ('w' Windows,
    /// 'f' forms, 't' trusted, 'c' claim provider, 's' token service) + '|' (+ issuer identifier + '|')
    /// + value; for example "i:0#.w|contoso\user" or "i:0#.f|provider|user".
    /// </summary>
    public sealed class SPClaimProviderManager
    {
        private const string StringValueType = "http://www.w3.org/2001/XMLSchema#string";
        private static readonly SPClaimProviderManager local = new SPClaimProviderManager();

        private SPClaimProviderManager()
        {
        }

        public static SPClaimProviderManager Local
        {
            get { return local; }
        }

        public string EncodeClaim(SPClaim claim)
        {
            char claimType = claim.ClaimType == SPClaimTypes.UserLogonName ? '#' : '.';
            string issuer = claim.OriginalIssuer ?? "Windows";
            int colon = issuer.IndexOf(':');
            string kind = colon < 0 ? issuer : issuer.Substring(0, colon);
            string name = colon < 0 ? null : issuer.Substring(colon + 1);
            char issuerChar;
            switch (kind)
            {
                case "Windows": issuerChar = 'w'; break;
                case "Forms": issuerChar = 'f'; break;
                case "TrustedProvider": issuerChar = 't'; break;
                case "ClaimProvider": issuerChar = 'c'; break;
                case "SecurityTokenService": issuerChar = 's'; break;
                default: throw new ArgumentException("Unknown claim issuer " + issuer);
            }

            return "i:0" + claimType + "." + issuerChar + "|" + (name != null ? name + "|" : string.Empty) + claim.Value;
        }

        public SPClaim DecodeClaim(string encodedClaim)
        {
            if (encodedClaim == null || !encodedClaim.StartsWith("i:0", StringComparison.Ordinal) || encodedClaim.Length < 7 || encodedClaim[6] != '|')
            {
                throw new ArgumentException("The value is not an encoded claim: " + encodedClaim);
            }

            string claimType = encodedClaim[3] == '#' ? SPClaimTypes.UserLogonName : SPClaimTypes.UserIdentifier;
            string rest = encodedClaim.Substring(7);
            string issuer;
            switch (encodedClaim[5])
            {
                case 'w': issuer = SPOriginalIssuers.Format(SPOriginalIssuerType.Windows); break;
                case 's': issuer = SPOriginalIssuers.Format(SPOriginalIssuerType.SecurityTokenService); break;
                default:
                    int bar = rest.IndexOf('|');
                    SPOriginalIssuerType kind = encodedClaim[5] == 'f' ? SPOriginalIssuerType.Forms : encodedClaim[5] == 't' ? SPOriginalIssuerType.TrustedProvider : SPOriginalIssuerType.ClaimProvider;
                    issuer = SPOriginalIssuers.Format(kind, bar < 0 ? string.Empty : rest.Substring(0, bar));
                    rest = bar < 0 ? rest : rest.Substring(bar + 1);
                    break;
            }

            return new SPClaim(claimType, rest, StringValueType, issuer);
        }
    }
}
