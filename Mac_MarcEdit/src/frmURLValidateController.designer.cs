using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmURLValidateController")]
	partial class frmURLValidateController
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
