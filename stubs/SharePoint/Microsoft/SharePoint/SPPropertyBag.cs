// Stand-in for SharePoint Server 2013: a web's string property bag (SPWeb.Properties); Update writes it.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    public class SPPropertyBag : StringDictionary
    {
        private readonly Hashtable stored;
        private readonly Action update;

        internal SPPropertyBag(Hashtable stored, Action update)
        {
            this.stored = stored;
            this.update = update;
            foreach (DictionaryEntry entry in stored)
            {
                if (entry.Value is string)
                {
                    base.Add((string)entry.Key, (string)entry.Value);
                }
            }
        }

        public override string this[string key]
        {
            get { return base[key]; }
            set { base[key] = value; }
        }

        public void Update()
        {
            foreach (DictionaryEntry entry in this)
            {
                this.stored[entry.Key] = entry.Value;
            }

            this.update();
        }
    }
}
