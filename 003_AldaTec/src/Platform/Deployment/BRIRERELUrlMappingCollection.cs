using System;
using System.Collections.Generic;
using AldaTec.Collections.Generic;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.Deployment
{
   /// <summary>
   ///   Represents a collection of BRIRERELUrlMapping elements.
   /// </summary>
   public class BRIRERELUrlMappingCollection : ConfigurationElementCollection<BRIRERELUrlMapping>
   {
      /// <summary>
      ///   Is this URL mapping sorted by priority.
      /// </summary>
      private bool _sortedByPriority;

      /// <summary>
      ///   Creates a new empty instance of a BRIRERELUrlMappingCollection
      /// </summary>
      public BRIRERELUrlMappingCollection()
      {
         // Any add clears the sorted flag, so lookups fall back to best-match until SortByPriority
         // is called again.
         OnAfterAdd += OnAfterAddUrlMapping;
      }

      /// <summary>
      ///   Creates a new instance of a BRIRERELUrlMappingCollection
      /// </summary>
      /// <param name="parent">Specify underlying parent.</param>
      public BRIRERELUrlMappingCollection(ConfigurationElement parent) : base(parent)
      {
         OnAfterAdd += OnAfterAddUrlMapping;
      }
      #region Public Methods

      /// <summary>
      ///   Add a <see cref="BRIRERELUrlMapping">URL mapping</see> using specified source and target URL pattern.
      /// </summary>
      /// <remarks>
      ///   If a <see cref="BRIRERELUrlMapping">URL mapping</see> already exists a new mapping with the specified source URL
      ///   will not be added.
      /// </remarks>
      public bool Add(string sourceUrlPattern, string targetUrlPattern)
      {
         // Duplicates are checked against the path part only, ignoring case, so two mappings that
         // differ only in domain cannot both be added through this method.
         if (Contains(sourceUrlPattern)) return false;
         base.Add(new BRIRERELUrlMapping(sourceUrlPattern, targetUrlPattern));
         return true;
      }

      /// <summary>
      ///   Determine if a <see cref="BRIRERELUrlMapping">URL mapping</see> already exists using the specified source
      ///   URL pattern.
      /// </summary>
      public bool Contains(string sourceUrlPattern)
      {
         foreach (var mapping in this)
         {
            // Throws if a stored mapping has a null path pattern.
            if (mapping.SourceUrlPattern.Equals(sourceUrlPattern, StringComparison.OrdinalIgnoreCase)) return true;
         }
         return false;
      }

      /// <summary>
      ///   Get the target URL using the first matching source URL pattern from the url mapping collection.
      /// </summary>
      public string GetTargetUrl(string sourceUrl)
      {
         // Both strategies return the source URL unchanged when nothing matches, never null.
         return this._sortedByPriority
            ? GetFirstTargetUrl(sourceUrl)
            : GetBestMatchTargetUrl(sourceUrl);
      }

      /// <summary>
      ///    Sort the collection by source URL length descending e.g. best match first.
      /// </summary>
      public void SortByPriority()
      {
         // Longest source pattern first, so the first match in GetFirstTargetUrl is the most
         // specific one.
         this.Sort(new SortUrlMappingComparer());
         this._sortedByPriority = true;
      }

      #endregion

      #region Private Methods
      
      /// <summary>
      ///   Get the target URL using the first matching source URL pattern from the url mapping collection.
      /// </summary>
      private string GetFirstTargetUrl(string sourceUrl)
      {
         // A match that returns null falls through to the next mapping; a thrown error stops the
         // search.
         foreach (var mapping in this)
         {
            var targetUrl = mapping.GetTargetUrl(sourceUrl);
            if (targetUrl != null) return targetUrl;
         }
         return sourceUrl;
      }

      /// <summary>
      ///   Get the target URL using the best matching source URL pattern from the url mapping collection.
      /// </summary>
      private string GetBestMatchTargetUrl(string sourceUrl)
      {
         BRIRERELUrlMapping bestMatch = null;

         // find the best matching source URL pattern
         foreach (var mapping in this)
         {
            var sourceUrlPattern = mapping.SourceUrlPattern;
            var wildcard = sourceUrlPattern.IndexOf("/**");
            if (wildcard >= 0) sourceUrlPattern = sourceUrlPattern.Substring(0, wildcard);
            // The prefix is tested against the raw, undecoded sourceUrl, even though the mapping
            // itself decodes it.
            if (sourceUrl.StartsWith(sourceUrlPattern, StringComparison.OrdinalIgnoreCase))
            {
               if (bestMatch == null || bestMatch.SourceUrlPattern.Length < mapping.SourceUrlPattern.Length)
               {
                  bestMatch = mapping;
               }
            }
         }

         // use the best matching source URL to calculate target URL
         string targetUrl = null;
         if (bestMatch != null)
         {
            targetUrl = bestMatch.GetTargetUrl(sourceUrl);
         }
         // Only the one best mapping is tried; if it returns null, the URL is kept rather than
         // trying the next candidate.
         return targetUrl ?? sourceUrl;
      }

      private void OnAfterAddUrlMapping(object sender, CollectionChangedEventArgs<BRIRERELUrlMapping> args)
      {
         this._sortedByPriority = false;
      }
      #endregion

      #region Specialized SortComparer class implementation

      /// <summary>
      ///   Use descending length of source URL as criteria for sorting URL mappings.
      /// </summary>
      private class SortUrlMappingComparer : IComparer<ConfigurationElement>
      {
         #region IComparer<ConfigurationElement> Members

         public int Compare(ConfigurationElement x, ConfigurationElement y)
         {
            var mapping = (BRIRERELUrlMapping) x;
            // y is compared with x to sort descending. Casts fail on anything that is not an
            // BRIRERELUrlMapping.
            return ((BRIRERELUrlMapping) y).SourceUrlPattern.Length.CompareTo(mapping.SourceUrlPattern.Length);
         }
         #endregion
      }
      #endregion
   }
}
