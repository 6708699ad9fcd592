// Stand-in for SharePoint Server 2013: encodes and decodes identity claims ("i:0#.w|domain\user").
using System;

namespace Microsoft.SharePoint.Administration.Claims
{
    /// <summary>
    /// The encoded form of an identity claim: "i:0", a character for the claim type ('#' user logon name,
    /// '5' user id, '?' other), one for the value type ('.' string), one for the issuer ('w' Windows,
    /// 'f' forms, 't' trusted provider, 's' security token service), "|", for forms and trusted
    /// providers the provider name and "|", then the value.
    /// </summary>
    public sealed class SPClaimProviderManager
    {
        private static readonly SPClaimProviderManager LocalManager = new SPClaimProviderManager();

        private SPClaimProviderManager()
        {
        }

        public static SPClaimProviderManager Local
        {
            get { return LocalManager; }
        }

        public static bool IsEncodedClaim(string value)
        {
            return value != null && value.Length > 6 && (value.StartsWith("i:0", StringComparison.Ordinal) || value.StartsWith("c:0", StringComparison.Ordinal)) && value.IndexOf('|') > 5;
        }

        public string EncodeClaim(SPClaim claim)
        {
            char type = claim.ClaimType == SPClaimTypes.UserLogonName ? '#' : claim.ClaimType == SPClaimTypes.UserIdentifier ? '5' : '?';
            string issuer = claim.OriginalIssuer ?? "Windows";
            char issuerChar;
            string provider = null;
            if (issuer == "Windows")
            {
                issuerChar = 'w';
            }
            else if (issuer == "SecurityTokenService")
            {
                issuerChar = 's';
            }
            else if (issuer.StartsWith("Forms:", StringComparison.Ordinal))
            {
                issuerChar = 'f';
                provider = issuer.Substring(6);
            }
            else
            {
                issuerChar = 't';
                provider = issuer.Substring(issuer.IndexOf(':') + 1);
            }

            return "i:0" + type + "." + issuerChar + "|" + (provider == null ? string.Empty : provider + "|") + claim.Value;
        }

        public SPClaim DecodeClaim(string encodedValue)
        {
            if (!IsEncodedClaim(encodedValue))
            {
                throw new ArgumentException("The value " + encodedValue + " is no encoded claim.");
            }

            char type = encodedValue[3];
            char issuerChar = encodedValue[5];
            string rest = encodedValue.Substring(encodedValue.IndexOf('|') + 1);
            string issuer;
            switch (issuerChar)
            {
                case 'w':
                    issuer = SPOriginalIssuers.Format(SPOriginalIssuerType.Windows);
                    break;
                case 's':
                    issuer = SPOriginalIssuers.Format(SPOriginalIssuerType.SecurityTokenService);
                    break;
                default:
                    int bar = rest.IndexOf('|');
                    issuer = SPOriginalIssuers.Format(issuerChar == 'f' ? SPOriginalIssuerType.Forms : SPOriginalIssuerType.TrustedProvider, bar < 0 ? string.Empty : rest.Substring(0, bar));
                    rest = bar < 0 ? rest : rest.Substring(bar + 1);
                    break;
            }

            string claimType = type == '#' ? SPClaimTypes.UserLogonName : type == '5' ? SPClaimTypes.UserIdentifier : SPClaimTypes.IdentityProvider;
            return new SPClaim(claimType, rest, "http://www.w3.org/2001/XMLSchema#string", issuer);
        }
    }
}
