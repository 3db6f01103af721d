using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmJumpListController")]
	partial class frmJumpListController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSTableView lstJumpList { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (lstJumpList != null) {
				lstJumpList.Dispose ();
				lstJumpList = null;
			}
		}
	}
}
