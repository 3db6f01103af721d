// WARNING
//
// This file has been generated automatically by Xamarin Studio Business to store
// outlets and actions made in the Xcode designer. If it is removed, they will be
// lost.
//
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmMergeController")]
	partial class frmMergeController
	{
		[Outlet]
		AppKit.NSButton ck_overlayExisting { get; set; }


		[Outlet]
		AppKit.NSTextField txt_confidence { get; set; }


		[Outlet]
		AppKit.NSButton ckMergeUnique { get; set; }

		[Outlet]
		AppKit.NSButton ckUnicode { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbMergeMethod { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdMerge { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSButton cmdSource { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatusMessage { get; set; }

		[Outlet]
		AppKit.NSScrollView txtEditList { get; set; }

		[Outlet]
		AppKit.NSTextView txtEditView { get; set; }

		[Outlet]
		AppKit.NSTextField txtMerge { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ck_overlayExisting != null) {
				ck_overlayExisting.Dispose ();
				ck_overlayExisting = null;
			}

			if (txt_confidence != null) {
				txt_confidence.Dispose ();
				txt_confidence = null;
			}

			if (ckMergeUnique != null) {
				ckMergeUnique.Dispose ();
				ckMergeUnique = null;
			}

			if (ckUnicode != null) {
				ckUnicode.Dispose ();
				ckUnicode = null;
			}

			if (cmbMergeMethod != null) {
				cmbMergeMethod.Dispose ();
				cmbMergeMethod = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdMerge != null) {
				cmdMerge.Dispose ();
				cmdMerge = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdSource != null) {
				cmdSource.Dispose ();
				cmdSource = null;
			}

			if (lbStatusMessage != null) {
				lbStatusMessage.Dispose ();
				lbStatusMessage = null;
			}

			if (txtEditList != null) {
				txtEditList.Dispose ();
				txtEditList = null;
			}

			if (txtEditView != null) {
				txtEditView.Dispose ();
				txtEditView = null;
			}

			if (txtMerge != null) {
				txtMerge.Dispose ();
				txtMerge = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}
}
