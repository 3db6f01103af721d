using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmZ3950Controller")]
	partial class frmZ3950Controller
	{
		[Outlet]
		AppKit.NSButton ckBatchSearch { get; set; }

		[Outlet]
		AppKit.NSButton ckUnicode { get; set; }

		[Outlet]
		AppKit.NSButton cmdBatchSave { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDownloadHoldings { get; set; }

		[Outlet]
		AppKit.NSButton cmdDownloadRecords { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenBatchFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdSearch { get; set; }

		[Outlet]
		AppKit.NSButton cmdViewRecords { get; set; }

		[Outlet]
		AppKit.NSTextField lbSearchStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lbSelectedDatabase { get; set; }

		[Outlet]
		AppKit.NSTextField lbServerChar { get; set; }

		[Outlet]
		AppKit.NSComboBox list_CharacterSet { get; set; }

		[Outlet]
		AppKit.NSComboBox list_query_type { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuSettingsEditCurrentDatabase { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuSettingsModifyDatabase { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuSettingsSelectDatabase { get; set; }

		[Outlet]
		AppKit.NSTableView tableResults { get; set; }

		[Outlet]
		AppKit.NSScrollView tableView { get; set; }

		[Outlet]
		AppKit.NSTextView txtBatchResults { get; set; }

		[Outlet]
		AppKit.NSTextField txtBatchSearchPath { get; set; }

		[Outlet]
		AppKit.NSTextField txtQuery { get; set; }

		[Outlet]
		AppKit.NSTextField txtRecordLimit { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitleField { get; set; }

		[Outlet]
		AppKit.NSScrollView txtView { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ckBatchSearch != null) {
				ckBatchSearch.Dispose ();
				ckBatchSearch = null;
			}

			if (ckUnicode != null) {
				ckUnicode.Dispose ();
				ckUnicode = null;
			}

			if (cmdBatchSave != null) {
				cmdBatchSave.Dispose ();
				cmdBatchSave = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDownloadRecords != null) {
				cmdDownloadRecords.Dispose ();
				cmdDownloadRecords = null;
			}

			if (cmdOpenBatchFile != null) {
				cmdOpenBatchFile.Dispose ();
				cmdOpenBatchFile = null;
			}

			if (cmdSearch != null) {
				cmdSearch.Dispose ();
				cmdSearch = null;
			}

			if (cmdViewRecords != null) {
				cmdViewRecords.Dispose ();
				cmdViewRecords = null;
			}

			if (lbSearchStatus != null) {
				lbSearchStatus.Dispose ();
				lbSearchStatus = null;
			}

			if (lbSelectedDatabase != null) {
				lbSelectedDatabase.Dispose ();
				lbSelectedDatabase = null;
			}

			if (lbServerChar != null) {
				lbServerChar.Dispose ();
				lbServerChar = null;
			}

			if (list_CharacterSet != null) {
				list_CharacterSet.Dispose ();
				list_CharacterSet = null;
			}

			if (list_query_type != null) {
				list_query_type.Dispose ();
				list_query_type = null;
			}

			if (mnuSettingsEditCurrentDatabase != null) {
				mnuSettingsEditCurrentDatabase.Dispose ();
				mnuSettingsEditCurrentDatabase = null;
			}

			if (mnuSettingsModifyDatabase != null) {
				mnuSettingsModifyDatabase.Dispose ();
				mnuSettingsModifyDatabase = null;
			}

			if (mnuSettingsSelectDatabase != null) {
				mnuSettingsSelectDatabase.Dispose ();
				mnuSettingsSelectDatabase = null;
			}

			if (tableResults != null) {
				tableResults.Dispose ();
				tableResults = null;
			}

			if (tableView != null) {
				tableView.Dispose ();
				tableView = null;
			}

			if (txtBatchResults != null) {
				txtBatchResults.Dispose ();
				txtBatchResults = null;
			}

			if (txtBatchSearchPath != null) {
				txtBatchSearchPath.Dispose ();
				txtBatchSearchPath = null;
			}

			if (txtQuery != null) {
				txtQuery.Dispose ();
				txtQuery = null;
			}

			if (txtRecordLimit != null) {
				txtRecordLimit.Dispose ();
				txtRecordLimit = null;
			}

			if (cmdDownloadHoldings != null) {
				cmdDownloadHoldings.Dispose ();
				cmdDownloadHoldings = null;
			}

			if (txtTitleField != null) {
				txtTitleField.Dispose ();
				txtTitleField = null;
			}

			if (txtView != null) {
				txtView.Dispose ();
				txtView = null;
			}
		}
	}
}
