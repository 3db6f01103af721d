using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmListAutoSaveController")]
	partial class frmListAutoSaveController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdLoad { get; set; }

		[Outlet]
		AppKit.NSTableView tableFileList { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdLoad != null) {
				cmdLoad.Dispose ();
				cmdLoad = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (tableFileList != null) {
				tableFileList.Dispose ();
				tableFileList = null;
			}
		}
	}
}
