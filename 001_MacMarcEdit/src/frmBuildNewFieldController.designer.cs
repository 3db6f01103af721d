using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmBuildNewFieldController")]
	partial class frmBuildNewFieldController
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
