/*
 * Walks a deployment manifest depth-first, from sites to webs to each web's lists and files and on
 * to list items, passing the same context object to every Accept.
 */
using AldaTec.ComponentModel;

namespace AldaTec.Platform.Deployment.Model
{
	internal class BRIRERELDeploymentElementDeepVisitorAdapter : BRIRERELDeploymentElementVisitorAdapter
	{
		public override void Visit(BRIRERELDeploymentManifest manifest, object context)
		{
			if (manifest.HasSites)
			{
				manifest.Sites.Accept(this, context);
			}
		}

		public override void Visit(BRIRERELSiteElement site, object context)
		{
			if (site.HasWebs)
			{
				site.Webs.Accept(this, context);
			}
		}

		/// <summary>
		/// Lists are visited before files; each collection is skipped when its Has flag is false.
		/// </summary>
		public override void Visit(BRIRERELWebElement web, object context)
		{
			if (web.HasLists)
			{
				web.Lists.Accept(this, context);
			}

			if (web.HasFiles)
			{
				web.Files.Accept(this, context);
			}
		}

		public override void Visit(BRIRERELListElement list, object context)
		{
			if (list.HasItems)
				list.Items.Accept(this, context);
		}
	}
}
