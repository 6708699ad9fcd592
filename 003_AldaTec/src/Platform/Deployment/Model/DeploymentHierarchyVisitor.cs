/*
 * Walks a deployment tree from the manifest to its sites, their webs, each web's lists, folders
 * and files, and each list's items, by handing the visitor to each child collection's Accept.
 * Subclasses override a Visit and call base to keep descending. Root elements and statistics are
 * not entered, and this class adds no descent below folders, files or items.
 */
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model
{
    class DeploymentHierarchyVisitor : AldaTec.Platform.Deployment.Model.BRIRERELDeploymentElementVisitorAdapter
    {
        public override void Visit(AldaTec.Platform.Deployment.Model.BRIRERELDeploymentManifest manifest, object context)
        {
            // HasSites is checked instead of reading Sites so that the walk never creates an empty
            // collection through the lazy getter.
            if (manifest.HasSites)
            {
                manifest.Sites.Accept(this, context);
            }
        }

        public override void Visit(AldaTec.Platform.Deployment.Model.BRIRERELSiteElement site, object context)
        {
            if (site.HasWebs)
            {
                site.Webs.Accept(this, context);
            }
        }

        public override void Visit(AldaTec.Platform.Deployment.Model.BRIRERELWebElement web, object context)
        {
            if (web.HasLists)
            {
                web.Lists.Accept(this, context);
            }
            if (web.HasFolders)
            {
                web.Folders.Accept(this, context);
            }
            if (web.HasFiles)
            {
                web.Files.Accept(this, context);
            }
        }

        public override void Visit(AldaTec.Platform.Deployment.Model.BRIRERELListElement list, object context)
        {
            if (list.HasItems)
            {
                list.Items.Accept(this, context);
            }
        }
    }
}
