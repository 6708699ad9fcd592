#region Import Namespaces

using System;
using System.Text;
using System.Xml.Serialization;
using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform.Configuration;

#endregion

namespace AldaTec.Platform.Deployment
{
   /// <summary>
   ///   Defines a URL mapping between a source URL and a destination URL.
   ///   Mimic the order of the properties in the XSD.
   /// </summary>
   [Serializable]
   [XmlRoot("UrlMapping", Namespace = "http://www.vendor.example/platform/deployment", IsNullable = false)]
   public sealed class BRIRERELUrlMapping : ConfigurationElement
   {
      #region Private Variables

      /// <summary>
      ///   The source domain pattern used for matching potential source URL candidates.
      /// </summary>
      private string _sourceDomainPattern;

      /// <summary>
      ///   The source URL pattern used for matching potential source URL candidates.
      /// </summary>
      private string _sourcePathPattern;

      /// <summary>
      ///   The target domain pattern substituted with the source domain if matched.
      /// </summary>
      private string _targetDomainPattern;

      /// <summary>
      ///   The target URL pattern substituted with the source URL if matched.
      /// </summary>
      private string _targetPathPattern;

      #endregion

      #region Construction

      /// <summary>
      ///   Default constructor
      /// </summary>
      public BRIRERELUrlMapping()
      {
      }

      /// <summary>
      ///   Constructor that specify both source URL pattern and target URL pattern.
      /// </summary>
      public BRIRERELUrlMapping(string sourceUrlPattern, string targetUrlPattern)
      {
         // Patterns may be absolute. The domain part is kept separately and is null when the
         // pattern has no scheme, and the path goes into the path pattern.
         this._sourceDomainPattern = GetDomain(sourceUrlPattern);
         this._sourcePathPattern = GetPath(sourceUrlPattern);
         this._targetDomainPattern = GetDomain(targetUrlPattern);
         this._targetPathPattern = GetPath(targetUrlPattern);
      }

      #endregion

      #region Public Runtime Properties

      /// <summary>
      ///   Get or set the source URL pattern to be substituted if the pattern match. Must be relative URL.
      /// </summary>
      [XmlAttribute(AttributeName = "source")]
      public string SourceUrlPattern
      {
         // Serialises only the path part; the domain patterns are not written as attributes, so
         // they do not survive an XML round trip.
         get { return this._sourcePathPattern; }
         set
         {
            FailIfFrozen();
            this._sourcePathPattern = value;
         }
      }

      /// <summary>
      ///   Get or set the target URL pattern to be target if the source URL pattern is matched. Must be relative URL.
      /// </summary>
      [XmlAttribute(AttributeName = "target")]
      public string TargetUrlPattern
      {
         get { return this._targetPathPattern; }
         set
         {
            FailIfFrozen();
            this._targetPathPattern = value;
         }
      }

      #endregion

      #region Public Methods

      /// <summary>
      ///   Get the target URL based on the source URL and the defined URL mapping.
      /// </summary>
      public string GetTargetUrl(string sourceUrl)
      {
         // Rules: null if the mapping does not apply; ArgumentException (logged, then rethrown)
         // when the ** or * wildcards are not paired between source and target.
         if (sourceUrl == null) throw new ArgumentNullException("sourceUrl");
         try
         {
            // Decoding first lets encoded links such as "%20" match patterns written with plain
            // characters.
            sourceUrl = Uri.UnescapeDataString(sourceUrl);

            // Separate the domain from path in the source URL
            var sourceDomain = GetDomain(sourceUrl);
            var sourcePath = GetPath(sourceUrl);

            // A relative source URL skips the domain check and is matched on its path alone.
            if (sourceDomain != null)
            {
               // If source URL contains domain, it must match
               if (this._sourceDomainPattern == null) return null;
               // Domains compare case-insensitively and must match exactly, scheme and port
               // included.
               if (!sourceDomain.Equals(this._sourceDomainPattern, StringComparison.OrdinalIgnoreCase)) return null;
            }

            // Trim end-slash if exists
            if (sourcePath.EndsWith("/")) sourcePath = sourcePath.Substring(0, sourcePath.Length - 1);

            // Must the complete path match if no wildcards are used
            if (this._sourcePathPattern.IndexOf('*') == -1 || this._targetPathPattern.IndexOf('*') == -1)
            {
               // Unless both patterns contain '*', the whole path must match, ignoring case, and
               // the target pattern is returned unchanged, with the target domain as below. A
               // wildcard on only one side therefore acts as a literal.
               if (!this._sourcePathPattern.TrimEnd('/').Equals(sourcePath, StringComparison.OrdinalIgnoreCase)) return null;
               return sourceDomain != null && this._targetDomainPattern != null
                  ? Url.Combine(this._targetDomainPattern, this._targetPathPattern)
                  : this._targetPathPattern;
            }

            // Perform the mapping of the source url
            // Still support wildcards '*' and precursive wildcards '**'
            // Still not support regex
            var result = new StringBuilder(sourcePath.Length*2);
            // Split elements
            var sourceUrlElements = sourcePath.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            // Empty segments are dropped, so "/a//b/" and "a/b" split alike.
            var sourceUrlPatternElements = this._sourcePathPattern.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            var targetUrlPatternElements = this._targetPathPattern.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            // Keep track of position in each array
            var source = 0;
            // source indexes the source URL segments, p the source pattern and q the target
            // pattern; each only moves forward.
            int p = 0, q = 0;
            // Validate the elements until its the end of either element collection
            while (p < sourceUrlPatternElements.Length && q < targetUrlPatternElements.Length)
            {
               // Compare next element
               var pattern = sourceUrlPatternElements[p++];
               var replacement = targetUrlPatternElements[q++];
               if (pattern == "**")
               {
                  // 1. If pattern allows ** then find replacement
                  while (replacement != "**")
                  {
                     // Runs out of target segments before a "**" is found, hence the pairing
                     // error.
                     if (q == targetUrlPatternElements.Length)
                        throw new ArgumentException(
                           "The target URL pattern must also include a ** wildcard when the source URL pattern does");
                     result.Append('/').Append(replacement);
                     replacement = targetUrlPatternElements[q++];
                  }
                  // No wildcard after replacement => append all remaining elements
                  if (p < sourceUrlPatternElements.Length && source < sourceUrlElements.Length)
                  {
                     var expected = sourceUrlPatternElements[p];
                     // When the segment right after "**" is already the next pattern segment, the
                     // wildcard matches nothing and the loop moves on.
                     if (sourceUrlElements[source].Equals(expected, StringComparison.OrdinalIgnoreCase)) continue;
                  }
                  while (true)
                  {
                     if (source >= sourceUrlElements.Length) break;
                     result.Append('/').Append(sourceUrlElements[source++]);
                     if (source >= sourceUrlElements.Length)
                     {
                        if (p >= sourceUrlPatternElements.Length) break;
                        // The source ran out while pattern segments remain, so the URL is shorter
                        // than the pattern.
                        return null; // no match but there are more elements
                     }
                     // Once the pattern is used up, "**" takes every remaining source segment.
                     if (p >= sourceUrlPatternElements.Length) continue;
                     if (sourceUrlElements[source].Equals(sourceUrlPatternElements[p], StringComparison.OrdinalIgnoreCase))
                        break;
                  }
               }
               else if (replacement == "**")
               {
                  // 2. If replacement is precursive and pattern is not, find next pattern element
                  while (pattern != "**")
                  {
                     // A target "**" needs a matching "**" in the source; literal source segments
                     // in between must match the URL one by one.
                     if (p == sourceUrlPatternElements.Length)
                        throw new ArgumentException(
                           "The source URL pattern must also include a ** wildcard when the target URL pattern does");
                     if (source >= sourceUrlElements.Length ||
                        !sourceUrlElements[source].Equals(pattern, StringComparison.OrdinalIgnoreCase)) return null; // no match
                     source++;
                     pattern = sourceUrlPatternElements[p++];
                  }
                  // No wildcard after replacement => append all remaining elements
                  while (true)
                  {
                     if (source >= sourceUrlElements.Length) break;
                     result.Append('/').Append(sourceUrlElements[source++]);
                     if (source >= sourceUrlElements.Length)
                     {
                        if (p >= sourceUrlPatternElements.Length) break;
                        return null; // no match but there are more elements
                     }
                     if (p >= sourceUrlPatternElements.Length) continue;
                     if (sourceUrlElements[source].Equals(sourceUrlPatternElements[p], StringComparison.OrdinalIgnoreCase))
                        break;
                  }
		         }
		         else if (pattern == "*")
		         {
					// If wildcard '*', find replacement
					while (replacement != "*")
					{
						if (q == targetUrlPatternElements.Length)
							throw new ArgumentException(
								"The target URL pattern must also include a * wildcard when the source URL pattern does");
						result.Append('/').Append(replacement);
						replacement = targetUrlPatternElements[q++];
					}
					// Append matching element
					if (source >= sourceUrlElements.Length) return null; // no match
					result.Append('/').Append(sourceUrlElements[source++]);
                    // A '*' that is the last pattern segment does not allow extra trailing source
                    // segments.
                    if (p >= sourceUrlPatternElements.Length && source < sourceUrlElements.Length)
                        return null; // no match but there are more elements
		         }
               else if (source < sourceUrlElements.Length && sourceUrlElements[source].Equals(pattern, StringComparison.OrdinalIgnoreCase))
               {
                  // Literal segments are compared ignoring case and replaced one for one by the
                  // target segment.
                  result.Append('/').Append(replacement);
                  source++;
               }
               else
               {
					// No match
                  return null;
               }
            }
            // Compose result
            string target;
            // Source segments left unconsumed after the loop are dropped without a mismatch. The
            // target domain is added only when the source URL itself had a domain; relative input
            // stays relative.
            if (sourceDomain != null && this._targetDomainPattern != null)
               target = Url.Combine(this._targetDomainPattern, result.ToString());
            else
               target = result.ToString();
            return target;
         }
         catch (Exception e)
         {
            // Logs both patterns and the decoded source URL, then rethrows the original exception
            // unchanged.
            var message =
               $"{e.Message}\r\nSource URL Pattern={this._sourcePathPattern}\r\nTarget URL Pattern={this._targetPathPattern}\r\nSource URL={sourceUrl}";
            LogManager.GetLogger().Error(message);
            throw;
         }
      }

      public override bool Equals(object obj)
      {
         // If parameter is null, return false.
         if (obj == null) return false;

         var p = obj as BRIRERELUrlMapping;
         if (p == null) return false;

         // Compares all four pattern parts, including the domains, and also requires base
         // equality.
         if (this._sourceDomainPattern != p._sourceDomainPattern) return false;
         if (this._sourcePathPattern != p._sourcePathPattern) return false;
         if (this._targetDomainPattern != p._targetDomainPattern) return false;
         if (this._targetPathPattern != p._targetPathPattern) return false;
         return base.Equals(obj);
      }

      public override int GetHashCode()
      {
         var hash = base.GetHashCode();
         // Null parts are skipped, so a null part and an empty part can hash differently while
         // Equals treats them as unequal too.
         if (this._sourceDomainPattern != null) hash = 29*hash + this._sourceDomainPattern.GetHashCode();
         if (this._sourcePathPattern != null) hash = 29*hash + this._sourcePathPattern.GetHashCode();
         if (this._targetDomainPattern != null) hash = 29*hash + this._targetDomainPattern.GetHashCode();
         if (this._targetPathPattern != null) hash = 29*hash + this._targetPathPattern.GetHashCode();
         return hash;
      }

      #endregion

      #region Private Methods

      private static string GetDomain(string path)
      {
         string domain = null;
         var p = path.IndexOf('/');
         var i = path.IndexOf("://");
         if (i > 0 && p > i)
         {
            p = path.IndexOf('/', i + 3);
            domain = p > 0 ? path.Substring(0, p) : path;
         }
         return domain;
      }

      private static string GetPath(string path)
      {
         var p = path.IndexOf('/');
         var i = path.IndexOf("://");
         if (i <= 0 || p <= i) return path;
         p = path.IndexOf('/', i + 3);
         return p > 0 ? path.Substring(p) : "/";
      }

      #endregion
   }
}
