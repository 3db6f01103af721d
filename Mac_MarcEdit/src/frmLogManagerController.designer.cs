// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmLogManagerController")]
	partial class frmLogManagerController
	{
		[Outlet]
		AppKit.NSButton ckEnhanceLogs { get; set; }

		[Outlet]
		AppKit.NSButton ckExtractRecordsFromLogs { get; set; }

		[Outlet]
		AppKit.NSButton cmdBrowse { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdDisplay { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenLogFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenRecordFile { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTextField txtEnhancedLogsFields { get; set; }

		[Outlet]
		AppKit.NSTextField txtLogFile { get; set; }

		[Outlet]
		AppKit.NSTextField txtRecordFile { get; set; }

		[Outlet]
		AppKit.NSTextField txtSelectLogFile { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ckEnhanceLogs != null) {
				ckEnhanceLogs.Dispose ();
				ckEnhanceLogs = null;
			}

			if (ckExtractRecordsFromLogs != null) {
				ckExtractRecordsFromLogs.Dispose ();
				ckExtractRecordsFromLogs = null;
			}

			if (cmdBrowse != null) {
				cmdBrowse.Dispose ();
				cmdBrowse = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdDisplay != null) {
				cmdDisplay.Dispose ();
				cmdDisplay = null;
			}

			if (cmdOpenFile != null) {
				cmdOpenFile.Dispose ();
				cmdOpenFile = null;
			}

			if (cmdOpenLogFile != null) {
				cmdOpenLogFile.Dispose ();
				cmdOpenLogFile = null;
			}

			if (cmdOpenRecordFile != null) {
				cmdOpenRecordFile.Dispose ();
				cmdOpenRecordFile = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (txtEnhancedLogsFields != null) {
				txtEnhancedLogsFields.Dispose ();
				txtEnhancedLogsFields = null;
			}

			if (txtLogFile != null) {
				txtLogFile.Dispose ();
				txtLogFile = null;
			}

			if (txtRecordFile != null) {
				txtRecordFile.Dispose ();
				txtRecordFile = null;
			}

			if (txtSelectLogFile != null) {
				txtSelectLogFile.Dispose ();
				txtSelectLogFile = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
