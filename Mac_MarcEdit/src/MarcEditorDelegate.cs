/*
 * Decides whether the editor window may close. When the shared txt_change flag is set, a sheet
 * offers Save, Cancel or Close. Closing first stops the editor's timer, deletes its auto backup
 * and cleans up its session log.
 */
namespace Mac_MarcEdit
{
	using System;
	using AppKit;
	using CoreGraphics;
	using Foundation;

	public class MarcEditorDelegate: NSWindowDelegate
	{
		private frmMarcEditorController pEditor;

		public MarcEditorDelegate (frmMarcEditorController objM) : base()
		{
			this.pEditor = objM;
		}

		public override bool WindowShouldClose (Foundation.NSObject sender)
		{
			helpers Help = new helpers();

			if (this.pEditor.txt_change) {
				NSAlert msg = new NSAlert();
				msg.AlertStyle = NSAlertStyle.Informational;
				msg.MessageText = "There is unsaved content in the MarcEditor.";
				msg.AddButton ("Save");
				msg.AddButton ("Cancel");
				msg.AddButton ("Close");
				long k = msg.RunSheetModal(this.pEditor.Window);
				long rslt;
				// AppKit numbers alert buttons from 1000 in the order they are added, so 0 is
				// Save, 1 is Cancel and 2 is Close.
				rslt = k - 1000;

				switch (rslt) {
				case 0:
					this.pEditor.MnuFileSave_Activated (this, new EventArgs());
					// A save that leaves the flag set keeps the window open.
					if (this.pEditor.txt_change)
						return false;
					this.pEditor.StopTimer();
					this.pEditor.DeleteAutoBackup();
					this.pEditor.CleanupSessionLog();
					return true;
				case 1:
					return false;
				case 2:
					this.pEditor.StopTimer();
					this.pEditor.DeleteAutoBackup();
					this.pEditor.CleanupSessionLog();
					return true;
				}
			}
			else
			{
				this.pEditor.StopTimer();
				this.pEditor.DeleteAutoBackup();
				this.pEditor.CleanupSessionLog();
			}

			return true;
		}
	}
}
