using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmDelimitedTextController")]
	partial class frmDelimitedTextController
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
