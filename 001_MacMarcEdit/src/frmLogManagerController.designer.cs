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
		AppKit.NSButton cmdClose { get; set; }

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

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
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
