using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmBuildLinksController")]
	partial class frmBuildLinksController
	{
		[Outlet]
		AppKit.NSButton ckAutoDetect { get; set; }

		[Outlet]
		AppKit.NSButton ckdVIAF { get; set; }

		[Outlet]
		AppKit.NSButton ckLCID { get; set; }

		[Outlet]
		AppKit.NSButton ckLimit { get; set; }

		[Outlet]
		AppKit.NSButton ckOCLCWorkID { get; set; }

		[Outlet]
		AppKit.NSButton ckProcess3xx { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbLimitIDs { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbViafID { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenRules { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtOCLCNumb { get; set; }

		[Outlet]
		AppKit.NSTextField txtRules { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (txtRules != null) {
				txtRules.Dispose ();
				txtRules = null;
			}

			if (cmdOpenRules != null) {
				cmdOpenRules.Dispose ();
				cmdOpenRules = null;
			}

			if (ckAutoDetect != null) {
				ckAutoDetect.Dispose ();
				ckAutoDetect = null;
			}

			if (ckdVIAF != null) {
				ckdVIAF.Dispose ();
				ckdVIAF = null;
			}

			if (ckLCID != null) {
				ckLCID.Dispose ();
				ckLCID = null;
			}

			if (ckOCLCWorkID != null) {
				ckOCLCWorkID.Dispose ();
				ckOCLCWorkID = null;
			}

			if (ckProcess3xx != null) {
				ckProcess3xx.Dispose ();
				ckProcess3xx = null;
			}

			if (cmbViafID != null) {
				cmbViafID.Dispose ();
				cmbViafID = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (txtOCLCNumb != null) {
				txtOCLCNumb.Dispose ();
				txtOCLCNumb = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (ckLimit != null) {
				ckLimit.Dispose ();
				ckLimit = null;
			}

			if (cmbLimitIDs != null) {
				cmbLimitIDs.Dispose ();
				cmbLimitIDs = null;
			}
		}
	}
}
