// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmPluginManagerController")]
	partial class frmPluginManagerController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDownload { get; set; }

		[Outlet]
		AppKit.NSButton cmdRemove { get; set; }

		[Outlet]
		AppKit.NSTableView tbAvailablePlugins { get; set; }

		[Outlet]
		AppKit.NSTableView tbInstalledPlugins { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (cmdDownload != null) {
				cmdDownload.Dispose ();
				cmdDownload = null;
			}

			if (cmdRemove != null) {
				cmdRemove.Dispose ();
				cmdRemove = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (tbAvailablePlugins != null) {
				tbAvailablePlugins.Dispose ();
				tbAvailablePlugins = null;
			}

			if (tbInstalledPlugins != null) {
				tbInstalledPlugins.Dispose ();
				tbInstalledPlugins = null;
			}
		}
	}
}
