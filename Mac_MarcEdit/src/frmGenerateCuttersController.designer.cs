using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateCuttersController")]
	partial class frmGenerateCuttersController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdGenerate { get; set; }

		[Outlet]
		AppKit.NSTextField txtCutter { get; set; }

		[Outlet]
		AppKit.NSTextField txtEntry { get; set; }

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

			if (txtCutter != null) {
				txtCutter.Dispose ();
				txtCutter = null;
			}

			if (txtEntry != null) {
				txtEntry.Dispose ();
				txtEntry = null;
			}
		}
	}
}
