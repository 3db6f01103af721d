using Foundation;

namespace Mac_MarcEdit
{
	[Register ("OCLCBulkDownloadController")]
	partial class OCLCBulkDownloadController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDownload { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdDownload != null) {
				cmdDownload.Dispose ();
				cmdDownload = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
