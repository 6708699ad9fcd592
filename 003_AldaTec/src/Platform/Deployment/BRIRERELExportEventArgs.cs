/*
 * Carries the site, web and list of one export step to event handlers. A handler can call
 * CancelElementImport to mark that element as cancelled.
 */
using System;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment
{
	/// <summary>
	/// Argument for deployment event handler.
	/// </summary>
	public sealed class BRIRERELExportEventArgs : EventArgs
	{
		#region -- Private fields --
		private readonly BRIRERELObjectType _type;
		private readonly SPSite _site;
		private readonly SPWeb _web;
		private readonly SPList _list;
		private bool _cancel;
		#endregion

		#region -- Internal constructors --
		internal BRIRERELExportEventArgs(SPSite site, SPWeb web, SPList list)
		{
			// The only constructor sets Type to List, whatever objects are passed in.
			_type = BRIRERELObjectType.List;
			_site = site;
			_web = web;
			_list = list;
		}
		#endregion

		#region -- Public properties --
		public BRIRERELObjectType Type { get { return _type; } }

		public SPSite Site { get { return _site; } }

		public SPWeb Web { get { return _web; } }

		public SPList List { get { return _list; } }

		/// <summary>
		/// Handlers can only read this flag. Once CancelElementImport has set it, nothing here
		/// resets it to false.
		/// </summary>
		public bool Cancel { get { return _cancel; } }
		#endregion

		/// <summary>
		/// Cancels the element. The property <see cref="Cancel"/> is set to true.
		/// </summary>
		public void CancelElementImport()
		{
			_cancel = true;
		}
	}
}
