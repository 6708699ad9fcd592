// Stand-in for SharePoint Server 2013: installed languages.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public sealed class SPLanguageCollection : IEnumerable
    {
        private readonly List<SPLanguage> languages;

        internal SPLanguageCollection(List<SPLanguage> languages)
        {
            this.languages = languages;
        }

        public int Count
        {
            get { return this.languages.Count; }
        }

        public SPLanguage this[int index]
        {
            get { return this.languages[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.languages.GetEnumerator();
        }
    }
}
