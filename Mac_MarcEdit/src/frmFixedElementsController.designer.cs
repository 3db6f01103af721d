using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmFixedElementsController")]
	partial class frmFixedElementsController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbField { get; set; }

		[Outlet]
		AppKit.NSTextField txtFixedData { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (lbField != null) {
				lbField.Dispose ();
				lbField = null;
			}

			if (txtFixedData != null) {
				txtFixedData.Dispose ();
				txtFixedData = null;
			}
		}
	}
}
