/*
 * Defines the two configuration types of the crawler: a start address with its scope and URL, and
 * a feature that must be activated at a given scope. Both check the scope in their constructor and
 * expose read-only members.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Deployment
{
    public sealed partial class BRIRERELCrawler
    {
        public sealed class StartAddress
        {
            // Members
            private readonly Scope _scope;
            private readonly string _url;

            // Instantiation
            public StartAddress(Scope type, string url)
            {
                // A start address may name any level except a list item; the URL is stored as
                // given, without checks.
                if (type == Scope.Item)
                {
                    throw new ArgumentException(
                        "Start address cannot be a list item.");
                }

                _scope = type;
                _url = url;
            }

            // Accessors
            public Scope Type
            {
                get { return _scope; }
            }

            public string Url
            {
                get { return _url; }
            }
        }

        public sealed class RequiredFeature
        {
            // Members
            private readonly Scope _scope;
            private Guid _featureId;

            // Instantiation
            public RequiredFeature(Scope scope, Guid featureId)
            {
                // Only these four scopes are accepted; the crawl checks only the SiteCollection
                // and Site entries.
                if (scope != Scope.Farm
                    && scope != Scope.WebApplication
                    && scope != Scope.SiteCollection
                    && scope != Scope.Site)
                {
                    throw new ArgumentException("Invalid feature scope");
                }

                _scope = scope;
                _featureId = featureId;
            }

            // Accessors
            public Scope Scope
            {
                get { return _scope; }
            }

            public Guid FeatureId
            {
                get { return _featureId; }
            }
        }
    }

}
