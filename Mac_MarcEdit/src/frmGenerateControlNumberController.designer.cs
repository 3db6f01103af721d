using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateControlNumberController")]
	partial class frmGenerateControlNumberController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdGenerate { get; set; }

		[Outlet]
		AppKit.NSTextField txtPrefix { get; set; }

		[Outlet]
		AppKit.NSTextField txtStartNumber { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdGenerate != null) {
				cmdGenerate.Dispose ();
				cmdGenerate = null;
			}

			if (txtPrefix != null) {
				txtPrefix.Dispose ();
				txtPrefix = null;
			}

			if (txtStartNumber != null) {
				txtStartNumber.Dispose ();
				txtStartNumber = null;
			}
		}
	}
}
