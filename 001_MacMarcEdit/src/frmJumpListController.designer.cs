using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmJumpListController")]
	partial class frmJumpListController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
	}
}
