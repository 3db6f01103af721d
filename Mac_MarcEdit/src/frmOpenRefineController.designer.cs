using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmOpenRefineController")]
	partial class frmOpenRefineController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton rdExport { get; set; }

		[Outlet]
		AppKit.NSButton rdImport { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		[Outlet]
		AppKit.NSTextField txtDestination { get; set; }

		[Outlet]
		AppKit.NSButton cmdSource { get; set; }

		[Outlet]
		AppKit.NSButton cmdDestination { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (rdExport != null) {
				rdExport.Dispose ();
				rdExport = null;
			}

			if (rdImport != null) {
				rdImport.Dispose ();
				rdImport = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtDestination != null) {
				txtDestination.Dispose ();
				txtDestination = null;
			}

			if (cmdSource != null) {
				cmdSource.Dispose ();
				cmdSource = null;
			}

			if (cmdDestination != null) {
				cmdDestination.Dispose ();
				cmdDestination = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}
		}
	}
}
