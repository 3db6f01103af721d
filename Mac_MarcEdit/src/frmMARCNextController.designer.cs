using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmMARCNextController")]
	partial class frmMARCNextController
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
