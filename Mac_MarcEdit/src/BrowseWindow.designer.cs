using Foundation;

namespace Mac_MarcEdit
{
	[Register ("BrowseWindow")]
	partial class BrowseWindow
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSTableView tblRecords { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (tblRecords != null) {
				tblRecords.Dispose ();
				tblRecords = null;
			}
		}
	}
}
