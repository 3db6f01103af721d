using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	partial class frmTaskManagerController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixExistingTasks { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixTaskActions { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdBackupTasks { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdCloneTask { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdCreateNewTask { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdDeleteSelected { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdEditSelectedTask { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdExportTasks { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdImportTask { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdRelinkTasks { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdRenameTask { get; set; }

		[Outlet]
		AppKit.NSTableView TaskListTableView { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (matrixExistingTasks != null) {
				matrixExistingTasks.Dispose ();
				matrixExistingTasks = null;
			}

			if (matrixTaskActions != null) {
				matrixTaskActions.Dispose ();
				matrixTaskActions = null;
			}

			if (rdCloneTask != null) {
				rdCloneTask.Dispose ();
				rdCloneTask = null;
			}

			if (rdCreateNewTask != null) {
				rdCreateNewTask.Dispose ();
				rdCreateNewTask = null;
			}

			if (rdDeleteSelected != null) {
				rdDeleteSelected.Dispose ();
				rdDeleteSelected = null;
			}

			if (rdEditSelectedTask != null) {
				rdEditSelectedTask.Dispose ();
				rdEditSelectedTask = null;
			}

			if (rdExportTasks != null) {
				rdExportTasks.Dispose ();
				rdExportTasks = null;
			}

			if (rdImportTask != null) {
				rdImportTask.Dispose ();
				rdImportTask = null;
			}

			if (rdRenameTask != null) {
				rdRenameTask.Dispose ();
				rdRenameTask = null;
			}

			if (TaskListTableView != null) {
				TaskListTableView.Dispose ();
				TaskListTableView = null;
			}

			if (rdRelinkTasks != null) {
				rdRelinkTasks.Dispose ();
				rdRelinkTasks = null;
			}

			if (rdBackupTasks != null) {
				rdBackupTasks.Dispose ();
				rdBackupTasks = null;
			}
		}
	}
}
