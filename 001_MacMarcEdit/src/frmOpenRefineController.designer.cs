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
		}
	}
}
