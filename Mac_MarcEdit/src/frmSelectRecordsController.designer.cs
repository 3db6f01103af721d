using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	partial class frmSelectRecordsController
	{
		[Outlet]
		AppKit.NSButton ckExactMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckRetainItems { get; set; }

		[Outlet]
		AppKit.NSButton ckSearchAll { get; set; }

		[Outlet]
		AppKit.NSButton ckUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSpecials { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdExportRandom { get; set; }

		[Outlet]
		AppKit.NSButton cmdExportSelected { get; set; }

		[Outlet]
		AppKit.NSButton cmdImport { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenBatchFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdSearch { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSButton rdDoesNotMatch { get; set; }

		[Outlet]
		AppKit.NSButton rdInvertSelections { get; set; }

		[Outlet]
		AppKit.NSTableView tableRecordList { get; set; }

		[Outlet]
		AppKit.NSTextField txtDisplayField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearch { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ckRetainItems != null) {
				ckRetainItems.Dispose ();
				ckRetainItems = null;
			}

			if (ckSearchAll != null) {
				ckSearchAll.Dispose ();
				ckSearchAll = null;
			}

			if (ckUseRegularExpressions != null) {
				ckUseRegularExpressions.Dispose ();
				ckUseRegularExpressions = null;
			}

			if (cmbSpecials != null) {
				cmbSpecials.Dispose ();
				cmbSpecials = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdExportRandom != null) {
				cmdExportRandom.Dispose ();
				cmdExportRandom = null;
			}

			if (cmdExportSelected != null) {
				cmdExportSelected.Dispose ();
				cmdExportSelected = null;
			}

			if (cmdImport != null) {
				cmdImport.Dispose ();
				cmdImport = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdOpenBatchFile != null) {
				cmdOpenBatchFile.Dispose ();
				cmdOpenBatchFile = null;
			}

			if (cmdSearch != null) {
				cmdSearch.Dispose ();
				cmdSearch = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (rdDoesNotMatch != null) {
				rdDoesNotMatch.Dispose ();
				rdDoesNotMatch = null;
			}

			if (rdInvertSelections != null) {
				rdInvertSelections.Dispose ();
				rdInvertSelections = null;
			}

			if (ckExactMatch != null) {
				ckExactMatch.Dispose ();
				ckExactMatch = null;
			}

			if (tableRecordList != null) {
				tableRecordList.Dispose ();
				tableRecordList = null;
			}

			if (txtDisplayField != null) {
				txtDisplayField.Dispose ();
				txtDisplayField = null;
			}

			if (txtSearch != null) {
				txtSearch.Dispose ();
				txtSearch = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		}
	}
}
