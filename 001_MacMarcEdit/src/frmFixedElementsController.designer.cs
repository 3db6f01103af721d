using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmFixedElementsController")]
	partial class frmFixedElementsController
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
