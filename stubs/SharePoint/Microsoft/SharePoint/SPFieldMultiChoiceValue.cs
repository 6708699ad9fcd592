// Stand-in for SharePoint Server 2013: a multi-choice value ";#a;#b;#".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFieldMultiChoiceValue
    {
        public const string Delimiter = ";#";

        private readonly List<string> choices = new List<string>();

        public SPFieldMultiChoiceValue()
        {
        }

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            this.choices.AddRange((fieldValue ?? string.Empty).Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
        }

        public int Count
        {
            get { return this.choices.Count; }
        }

        public string this[int index]
        {
            get { return this.choices[index]; }
        }

        public void Add(string choice)
        {
            this.choices.Add(choice);
        }

        public override string ToString()
        {
            return this.choices.Count == 0 ? string.Empty : ";#" + string.Join(";#", this.choices) + ";#";
        }
    }
}
