/*
 * A string list that adds nothing beyond the behaviour of the generic list.
 */
using System.Collections.Generic;

namespace AldaTec.Collections
{
    public class StringList : List<string>
    {
        public StringList() : base()
        {
    
        }

    }
}
