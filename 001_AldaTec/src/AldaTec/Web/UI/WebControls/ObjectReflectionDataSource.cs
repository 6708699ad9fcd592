/*
 * Data source control over one object, serving a single lazily created view; setting
 * SelectedObject raises DataSourceChanged so bound controls select again.
 */
using System.Web.UI;
using System.Collections;
using System.Collections.Specialized;

namespace AldaTec.Web.UI.WebControls
{
	/// <summary>
	/// A data source control that exposes a single object.
	/// </summary>
	public class ObjectReflectionDataSource : DataSourceControl
	{
		private object selectedObject;
		private ObjectReflectionDataSourceView view;
		
		public ObjectReflectionDataSource()
		{
		}
		
		public ObjectReflectionDataSource(object obj)
		{
			selectedObject = obj;
		}
		
		public object SelectedObject
		{
			get
			{
				return selectedObject;
			}
			
			set
			{
				selectedObject = value;
				RaiseDataSourceChangedEvent( System.EventArgs.Empty );                
			}
		}

      /// <summary>
      /// The first requested name builds the view; later calls return that same view whatever name
      /// is passed.
      /// </summary>
      protected override DataSourceView GetView(string viewName)
      {
         if (view == null)
         {
            view = new ObjectReflectionDataSourceView( this, viewName );
         }
            
         return view;
      }

      protected override ICollection GetViewNames()
      {
         IList names = new System.Collections.Specialized.StringCollection();
         // Advertises only the default view name.
         names.Add( ObjectReflectionDataSourceView.DefaultViewName );
         return names;
      }
   }
}
