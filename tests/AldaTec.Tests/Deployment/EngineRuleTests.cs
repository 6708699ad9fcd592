/*
 * Tests engine rules without a farm: how URL mappings turn source paths into target paths, how
 * parsed query expressions evaluate against a set of values, and that an import refuses a package
 * folder whose manifest is in another format. Each test builds its inputs inline and asserts on
 * the direct result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldaTec.Platform.Deployment;
using AldaTec.Query;
using Xunit;

namespace AldaTec.Tests.Deployment
{
    /// <summary>Rules the export, import and queries rest on: URL mappings, query evaluation, the package format check.</summary>
    public class EngineRuleTests
    {
        [Fact]
        public void UrlMappingsMapTheRootPatternAndPreferTheLongestMatch()
        {
            // Both patterns match "/Docs/Reports/a.txt", and the longer one must win, so that file
            // maps into Archive while "/Lists/Notes" matches only the root pattern.
            var mappings = new BRIRERELUrlMappingCollection();
            mappings.Add("/**", "/sites/target/**");
            mappings.Add("/Docs/**", "/sites/target/Archive/**");

            Assert.Equal("/sites/target/Lists/Notes", mappings.GetTargetUrl("/Lists/Notes"));
            Assert.Equal("/sites/target/Archive/Reports/a.txt", mappings.GetTargetUrl("/Docs/Reports/a.txt"));
        }

        [Fact]
        public void UrlMappingsWithoutWildcardsKeepTheTargetDomainAndMatchTheRoot()
        {
            // With no wildcards a mapping applies to its exact source path, and the result keeps
            // the target's own host and port rather than the source's.
            Assert.Equal("http://target:8080/sites/a/Docs", new BRIRERELUrlMapping("http://source/Docs", "http://target:8080/sites/a/Docs").GetTargetUrl("http://source/Docs"));
            Assert.Equal("/sites/target/", new BRIRERELUrlMapping("/", "/sites/target/").GetTargetUrl("/"));
        }

        [Fact]
        public void QueryExpressionsEvaluateOrAndAndAgainstTheValues()
        {
            var values = new Values { { "Category", "Final" }, { "Size", "12" } };

            Assert.True(QueryExpression.Parse("Category=Draft OR Size>10").Evaluate(values));
            // Without OR the two terms must both hold; Category is Final, not Draft, so the result
            // is false even though Size 12 exceeds 10.
            Assert.False(QueryExpression.Parse("Category=Draft Size>10").Evaluate(values));
            Assert.True(QueryExpression.Parse("Category~Fi%").Evaluate(values));
            // A comparison with nothing after the operator must surface as QueryException rather
            // than evaluate.
            Assert.Throws<QueryException>(() => QueryExpression.Parse("Category:").Evaluate(values));
        }

        [Fact]
        public void ImportOfAFolderWithoutAManifestOfAKnownFormatFails()
        {
            string folder = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Manifest.xml"), "<SomethingElse xmlns=\"urn:other\" />");
                var settings = new BRIRERELImportSettings { FileLocation = folder, WebApplicationUrl = DeploymentFarm.Url };

                Assert.Throws<BRIRERELImportException>(() => new BRIRERELImport(settings).Run());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The empty body compiles only because Dictionary's public members already provide
        /// everything IValueProvider requires.
        /// </summary>
        private sealed class Values : Dictionary<string, object>, IValueProvider
        {
        }
    }
}
