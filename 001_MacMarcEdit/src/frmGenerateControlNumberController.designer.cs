using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateControlNumberController")]
	partial class frmGenerateControlNumberController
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
