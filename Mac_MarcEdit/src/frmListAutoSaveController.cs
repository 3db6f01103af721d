/*
 * Lists the files in the auto-save folder and lets the user load one into the calling MARC editor
 * or delete it. AwakeFromNib fills the table with every file path whose name does not begin with a
 * dot. Loading copies the selected file to a new temporary file, opens that copy in the editor,
 * and then deletes the original. The caller must set Editor_Window before Load or Close is used;
 * Load reports a message when it is null.
 */
using System;
using System.IO;

using Foundation;
using AppKit;
using ObjCRuntime;


namespace Mac_MarcEdit
{
	public partial class frmListAutoSaveController : NSWindowController
	{
		#region In Variables
		/// <summary>
		/// The editor window that opened this list; read and written only through Editor_Window.
		/// </summary>
		private frmMarcEditorController pCaller;
		/// <summary>
		/// Wraps the table view; column 0 of each row holds the full path of one auto-save file.
		/// </summary>
		private TableController fileTable;

		internal frmMarcEditorController Editor_Window
		{
			set{pCaller = value;}
			get{return pCaller;}
		}
		#endregion

		#region Methods
		private void CmdLoad_Activated(object sender, EventArgs e)
		{
			// First, check to see if there is an item selected...
			helpers help = new helpers();
			// SelectedRow is -1 when no row is selected, which leads to the message in the final
			// branch.
			if (tableFileList.SelectedRow > -1){
				string fnValue = fileTable.GetItem((int)tableFileList.SelectedRow, 0);
				String fnDest = help.GenerateTempFile();

				if (System.IO.File.Exists(fnValue)) {
					try
					{
						// The editor is given a temporary copy, and the original is deleted only
						// after LoadFile returns without throwing, so a failed load leaves the
						// original in place.
						System.IO.File.Copy(fnValue, fnDest, true);
						if (Editor_Window != null) {
							Editor_Window.LoadFile(fnDest, true, false, false);
							System.IO.File.Delete(fnValue);
							Editor_Window.HideAutoSave();
							this.Close();
						}
						else {
							// With no editor the temporary copy stays on disk and the original
							// auto-save file is kept.
							help.MessageBox(this, "The MarcEditor Object has been lost.  Unable to load selected file into the MarcEditor.");
						}

					}
					catch (Exception err) {
						help.MessageBox(this, "Unable to load the selected file into the MarcEditor.\nException Message: \n" + err.ToString());
					}
					 
				}
				else{
					help.MessageBox(this, "Unable to locate the selected file...unable to load the file.");
					return;
				}
			}
			else {
				help.MessageBox(this, "You must select a file to load.");
				return;
			}

		}

		private void CmdDelete_Activated(object sender, EventArgs e)
		{
			// With no selection, or a path that no longer exists, this handler does nothing and
			// shows no message.
			if (tableFileList.SelectedRow > -1){
				string fnValue = fileTable.GetItem((int)tableFileList.SelectedRow, 0);

				if (System.IO.File.Exists(fnValue)) {
					try
					{
						System.IO.File.Delete(fnValue);
						helpers help = new helpers();
						help.MessageBox(this, "File has been deleted.");
					}
					catch
					{
						// Maybe permission issues?  Mac <--> PC 
						helpers help = new helpers();
						help.MessageBox(this, "MarcEdit is having trouble automatically deleting the selected file.");
					}
				}
			}
		}
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			// Calls the editor's HideAutoSave before closing, the same step Load takes after a
			// successful load.
			Editor_Window.HideAutoSave();
			this.Close();
		}
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public frmListAutoSaveController(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmListAutoSaveController(NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmListAutoSaveController() : base("frmListAutoSave")
		{
		}

		#endregion
		
		//strongly typed window accessor
		public new frmListAutoSave Window {
			get {
				return (frmListAutoSave)base.Window;
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			fileTable = new TableController(this.tableFileList);
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdDelete.Activated += new EventHandler(CmdDelete_Activated);
			cmdLoad.Activated += new EventHandler(CmdLoad_Activated);

			helpers help = new helpers();

			// GetFiles returns only the files directly in the auto-save folder, not those in
			// subfolders; names starting with "." are skipped, and the remaining columns of each
			// row are left empty.
			string[] arrFiles = Directory.GetFiles(help.AutoSavePath());
			if (arrFiles.Length > 0) {
				foreach (String valueofFile in arrFiles)
				{
					FileInfo fl = new FileInfo(valueofFile);
					if (valueofFile.Length > 0 && !Path.GetFileName(valueofFile).StartsWith(".")) {
						fileTable.Add(new TObject(valueofFile, "", "", "", "", "", "", "", "", ""));
					}
				}
			}
			help.SizeLabels(this.Window, null);
		}
	}
}
