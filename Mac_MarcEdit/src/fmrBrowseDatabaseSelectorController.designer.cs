using Foundation;

namespace Mac_MarcEdit
{
	[Register ("fmrBrowseDatabaseSelectorController")]
	partial class fmrBrowseDatabaseSelectorController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSTableView tblDatabases { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (tblDatabases != null) {
				tblDatabases.Dispose ();
				tblDatabases = null;
			}
		}
	}
}
