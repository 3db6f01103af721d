using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmBibFrameController")]
	partial class frmBibFrameController
	{
		[Outlet]
		AppKit.NSComboBox cmbSerialization { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbType { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtBaseURI { get; set; }

		[Outlet]
		AppKit.NSTextField txtIdField { get; set; }

		[Outlet]
		AppKit.NSTextField txtRules { get; set; }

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

			if (cmbType != null) {
				cmbType.Dispose ();
				cmbType = null;
			}

			if (txtBaseURI != null) {
				txtBaseURI.Dispose ();
				txtBaseURI = null;
			}

			if (txtRules != null) {
				txtRules.Dispose ();
				txtRules = null;
			}

			if (cmbSerialization != null) {
				cmbSerialization.Dispose ();
				cmbSerialization = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (txtIdField != null) {
				txtIdField.Dispose ();
				txtIdField = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
