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
	[Register ("frmDuplicateController")]
	partial class frmDuplicateController
	{
		[Outlet]
		AppKit.NSButton ckFuzzyMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckSaveDedups { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbConfidenceLevel { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbControlField { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbDedupField { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSourceFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdCancel { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdNext { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenFiles { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSaveDedup { get; set; }

		[Outlet]
		AppKit.NSButton cmdSaveFile { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixDedupGroup { get; set; }

		[Outlet]
		AppKit.NSBox Panel1 { get; set; }

		[Outlet]
		AppKit.NSBox Panel2 { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdPrintUnique { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdRemoveDup { get; set; }

		[Outlet]
		AppKit.NSTextField txtControlField { get; set; }

		[Outlet]
		AppKit.NSTextField txtDedupField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSaveDedups { get; set; }

		[Outlet]
		AppKit.NSTextField txtSaveFile { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ckFuzzyMatch != null) {
				ckFuzzyMatch.Dispose ();
				ckFuzzyMatch = null;
			}

			if (ckSaveDedups != null) {
				ckSaveDedups.Dispose ();
				ckSaveDedups = null;
			}

			if (cmbControlField != null) {
				cmbControlField.Dispose ();
				cmbControlField = null;
			}

			if (cmbDedupField != null) {
				cmbDedupField.Dispose ();
				cmbDedupField = null;
			}

			if (cmbSourceFile != null) {
				cmbSourceFile.Dispose ();
				cmbSourceFile = null;
			}

			if (cmdCancel != null) {
				cmdCancel.Dispose ();
				cmdCancel = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdNext != null) {
				cmdNext.Dispose ();
				cmdNext = null;
			}

			if (cmdOpenFiles != null) {
				cmdOpenFiles.Dispose ();
				cmdOpenFiles = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSaveDedup != null) {
				cmdSaveDedup.Dispose ();
				cmdSaveDedup = null;
			}

			if (cmdSaveFile != null) {
				cmdSaveFile.Dispose ();
				cmdSaveFile = null;
			}

			if (matrixDedupGroup != null) {
				matrixDedupGroup.Dispose ();
				matrixDedupGroup = null;
			}

			if (Panel1 != null) {
				Panel1.Dispose ();
				Panel1 = null;
			}

			if (Panel2 != null) {
				Panel2.Dispose ();
				Panel2 = null;
			}

			if (rdPrintUnique != null) {
				rdPrintUnique.Dispose ();
				rdPrintUnique = null;
			}

			if (rdRemoveDup != null) {
				rdRemoveDup.Dispose ();
				rdRemoveDup = null;
			}

			if (txtControlField != null) {
				txtControlField.Dispose ();
				txtControlField = null;
			}

			if (txtDedupField != null) {
				txtDedupField.Dispose ();
				txtDedupField = null;
			}

			if (txtSaveDedups != null) {
				txtSaveDedups.Dispose ();
				txtSaveDedups = null;
			}

			if (txtSaveFile != null) {
				txtSaveFile.Dispose ();
				txtSaveFile = null;
			}

			if (cmbConfidenceLevel != null) {
				cmbConfidenceLevel.Dispose ();
				cmbConfidenceLevel = null;
			}
		}
	}
}
