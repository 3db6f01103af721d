using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmOCLCUpdateHoldingsController")]
	partial class frmOCLCUpdateHoldingsController
	{
		[Outlet]
		AppKit.NSButton ckDebugging { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSchema { get; set; }

		[Outlet]
		AppKit.NSButton cmdCancel { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSButton rdDeleteHoldings { get; set; }

		[Outlet]
		AppKit.NSButton rdHoldings { get; set; }

		[Outlet]
		AppKit.NSTextField txtInst { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdCancel != null) {
				cmdCancel.Dispose ();
				cmdCancel = null;
			}

			if (txtInst != null) {
				txtInst.Dispose ();
				txtInst = null;
			}

			if (cmbSchema != null) {
				cmbSchema.Dispose ();
				cmbSchema = null;
			}

			if (rdHoldings != null) {
				rdHoldings.Dispose ();
				rdHoldings = null;
			}

			if (rdDeleteHoldings != null) {
				rdDeleteHoldings.Dispose ();
				rdDeleteHoldings = null;
			}

			if (ckDebugging != null) {
				ckDebugging.Dispose ();
				ckDebugging = null;
			}
		}
	}
}
