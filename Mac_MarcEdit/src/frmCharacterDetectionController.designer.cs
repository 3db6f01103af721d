using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmCharacterDetectionController")]
	partial class frmCharacterDetectionController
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
