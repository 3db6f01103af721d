using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmSQLExplorerController")]
	partial class frmSQLExplorerController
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
