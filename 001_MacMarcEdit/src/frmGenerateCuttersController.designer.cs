using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateCuttersController")]
	partial class frmGenerateCuttersController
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
