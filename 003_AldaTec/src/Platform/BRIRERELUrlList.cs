using System.Collections.Generic;

namespace AldaTec.Platform
{
    /// <summary>
    /// Collection of BRIRERELUrl objects.
    /// </summary>
    public class BRIRERELUrlList : List<BRIRERELUrl>
    {
    }
}
