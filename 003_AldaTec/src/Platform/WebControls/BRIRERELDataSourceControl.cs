/*
 * Abstract base for the platform's data source controls, adding nothing to DataSourceControl.
 */
using System.Web.UI;

namespace AldaTec.Platform.WebControls
{
	public abstract class BRIRERELDataSourceControl : DataSourceControl
	{
		protected BRIRERELDataSourceControl()
		{
		}
	}
}
