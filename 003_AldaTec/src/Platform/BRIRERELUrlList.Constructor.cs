using System.Collections.Generic;
using Microsoft.SharePoint;
using AldaTec.Common;
using System.Runtime.CompilerServices;

namespace AldaTec.Platform {
    /// <summary>
    /// A plain list of BRIRERELUrl values with no added behaviour.
    /// </summary>
    public partial class BRIRERELUrlList : List<BRIRERELUrl> { 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BRIRERELUrlList() {
        }

    }
}
