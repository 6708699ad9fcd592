// Stand-in for SharePoint Server 2013: the IIS settings of a web application zone (the folder it is served from).
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPIisSettings
    {
        internal SPIisSettings(DirectoryInfo path)
        {
            this.Path = path;
        }

        public DirectoryInfo Path { get; private set; }
    }
}
