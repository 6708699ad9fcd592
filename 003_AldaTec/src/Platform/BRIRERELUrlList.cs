using System.Collections.Generic;

namespace AldaTec.Platform
{
    /// <summary>
    /// Collection of BRIRERELUrl objects.
    /// </summary>
    public partial class BRIRERELUrlList : List<BRIRERELUrl>
    {
    }
}
