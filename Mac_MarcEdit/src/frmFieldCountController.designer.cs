using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmFieldCountController")]
	partial class frmFieldCountController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSTextView txtFieldCount { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (txtFieldCount != null) {
				txtFieldCount.Dispose ();
				txtFieldCount = null;
			}
		}
	}
}
