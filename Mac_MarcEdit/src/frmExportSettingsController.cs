/*
 * Exports the user's chosen configuration folders as one zip archive. AwakeFromNib wires the Close
 * and Export buttons. Export copies each checked folder into a fresh staging folder under the
 * system temp path. It zips that folder into a temporary file with SharpZipLib's FastZip, then
 * moves the archive to the path picked in the save dialog. Errors at either stage are shown in a
 * message box and leave the window open.
 */
using System;
using Foundation;
using AppKit;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
namespace Mac_MarcEdit
{
	public partial class frmExportSettingsController : AppKit.NSWindowController
	{
		public frmExportSettingsController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmExportSettingsController(NSCoder coder) : base(coder)
		{
		}

		public frmExportSettingsController() : base("frmExportSettings")
		{
		}

		public override void AwakeFromNib()
		{
			helpers ohelpers = new helpers();
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
			cmdExport.Activated += CmdExport_Activated;
			ohelpers.SizeLabels(Window);
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		private void CmdExport_Activated(object sender, EventArgs e)
		{
			//Write it to a temp file, zip it up, and then move it to a location
			helpers ohelpers = new helpers();
			string path = ohelpers.SaveDialog(Window, "Select Save File", "", new string[] { "export", "zip" });
			// A blank path ends the export before anything is copied.
			if (path.Trim().Length == 0) return;

			var zipper = new FastZip();

			string temppath = System.IO.Path.GetTempPath();
			// GetTempPath may or may not end with a separator, so one is added before appending
			// the staging folder name.
			if (!temppath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				temppath = temppath + System.IO.Path.DirectorySeparatorChar.ToString();
			}

			try {
				temppath = temppath + "meconfig_export_temp" + System.IO.Path.DirectorySeparatorChar.ToString();
                if (!Directory.Exists(temppath))
                { 
					Directory.CreateDirectory(temppath);
				} else {
					// A leftover staging folder from an earlier run is removed first, so its files
					// cannot end up in the new archive.
					Directory.Delete(temppath, true);
					Directory.CreateDirectory(temppath);
				}
				// Each checkbox maps to one top-level folder in the archive: configs, xslt, macros
				// or template. If none is checked, an empty archive is still produced.
				if (ckConfig.State == NSCellStateValue.On)
				{
					ohelpers.CopyFolder(ohelpers.ConfigPath(), temppath + "configs", true);
				}
				if (ckXSLT.State == NSCellStateValue.On)
				{
					ohelpers.CopyFolder(ohelpers.XSLTPath(), temppath + "xslt", true);
				}
				if (ckTasks.State == NSCellStateValue.On)
				{
					ohelpers.CopyFolder(ohelpers.TaskDataPath(), temppath + "macros", true);
				}
				if (ckTemplates.State == NSCellStateValue.On)
				{
					ohelpers.CopyFolder(ohelpers.UserDataPath() + "template", temppath + "template", true);
				}

				string tempFile = ohelpers.GenerateTempFile();
				// Recurses through the staging folder with an empty filter, so every copied file
				// is included, stored relative to the staging folder.
				zipper.CreateZip(tempFile, temppath, true, "");

				try
				{
					// File.Move does not overwrite, so an existing target is deleted first.
					if (File.Exists(path))
					{
						File.Delete(path);
					}
					File.Move(tempFile, path);
					ohelpers.MessageBox(this, "Files have been generated");
					this.Close();
				}
				catch(Exception ex) {
					// This inner catch covers only the replace-and-move step; failures while
					// staging or zipping reach the outer catch.
					ohelpers.MessageBox(this, ex.ToString());
				}
			}
			catch(Exception er) {
				ohelpers.MessageBox(this, er.ToString());
			}
		}

        new public frmExportSettings Window
        {
            get { return (frmExportSettings)base.Window; }
        }
	}
}
