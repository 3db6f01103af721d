using System;
using System.Collections.Generic;
using System.IO;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class BrowseWindow : NSWindowController
	{
		/// <summary>
		/// Opens the browser on the records that the log (or record file) at path names; false
		/// when there is nothing to show.
		/// </summary>
		public bool LogManagerRecordURL(string path)
		{
			helpers objHelper = new helpers();
			List<string> sFiles = new List<string>();
			if (objHelper.IsDirectory(path))
			{
				sFiles.AddRange(Directory.GetFiles(path, "*.log"));
				sFiles.AddRange(Directory.GetFiles(path, "*.mlog"));
				sFiles.Sort();
			}
			else if (File.Exists(path))
			{
				sFiles.Add(path);
			}

			// One row a change: record number, what was done, the original, the change.
			List<TObject> rows = new List<TObject>();
			foreach (string sFile in sFiles)
			{
				foreach (string sLine in File.ReadAllLines(sFile))
				{
					string[] sParts = sLine.Split('\t');
					int iRecord;
					if (sParts.Length < 2 || !Int32.TryParse(sParts[0].Trim(), out iRecord))
						continue;
					rows.Add(new TObject(iRecord.ToString(), sParts[1],
						sParts.Length > 2 ? sParts[2] : "", sParts.Length > 3 ? sParts[3] : "",
						Path.GetFileName(sFile)));
				}
			}
			if (rows.Count == 0)
			{
				objHelper.MessageBox(this, "No records were found in the log.");
				return false;
			}

			this.LoadWindow();
			tableController.ClearItems();
			foreach (TObject row in rows)
				tableController.Add(row);
			RecordLog = path;
			this.Window.Title = "Browse: " + Path.GetFileName(path);
			if (!OpenBrowsers.Contains(this))
				OpenBrowsers.Add(this);
			return true;
		}

		/// <summary>
		/// The browsers that are open now, newest last.
		/// </summary>
		internal static List<BrowseWindow> OpenBrowsers = new List<BrowseWindow>();

		/// <summary>
		/// The log (or folder of logs) this browser shows.
		/// </summary>
		public string RecordLog { get; private set; }

		TableController tableController;

		#region Constructors
		// Called when created from unmanaged code
		public BrowseWindow (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BrowseWindow (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public BrowseWindow () : base ("frmBrowse")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmBrowse Window
		{
			get { return (frmBrowse)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			tableController = new TableController(tblRecords);
			Window.WillClose += delegate { OpenBrowsers.Remove(this); };

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}
