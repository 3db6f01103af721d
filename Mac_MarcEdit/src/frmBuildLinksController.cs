/*
 * Builds links into MARC records from a window whose options come from check boxes, a VIAF source
 * list and an XML rules profile, and runs the work through the meedit60 editor. AwakeFromNib wires
 * the buttons, picks the rules file, makes sure the default profile exists in the config folder,
 * and fills the collection list from that profile's labels. ProcessLinks either saves the options
 * as a task string for the task editor, or prepares a source file, calls BuildLinks, and converts
 * or copies the result to the target. The result can also be handed back to the open MARC editor
 * with an undo step. PopulateLinkedTask loads saved task options into the controls, and then
 * either runs them at once or leaves the window open for editing.
 */
using System;

using Foundation;
using AppKit;
using System.Collections;
using System.IO;
using System.Xml;

namespace Mac_MarcEdit
{
	public partial class frmBuildLinksController : AppKit.NSWindowController
	{
		#region Private Variables
		/// <summary>
		/// Slot in the task editor that SetTask fills; it stays -1 unless a caller sets TaskIndex.
		/// </summary>
		private int pTaskIndex = -1;
		private frmMarcEditorController pCaller;
		private NSTextView prEdit;
		/// <summary>
		/// When true, ProcessLinks shows no message boxes and writes its outcome to
		/// MarcEditor_Window.TaskStatusMessage instead.
		/// </summary>
		bool pSuppressMessages = false;
		private bool pIsTask = false;
		private frmTaskEditorController pTEditor;
        /// <summary>
        /// Record counter that ObjE_UpdateStatus raises once per processed record; ProcessLinks
        /// resets it before each run and passes it to SetSpecialUndo.
        /// </summary>
        int icount = 0;
		#endregion
		#region Accessor Variables

		public bool SuppressMessages
		{
			get {return pSuppressMessages;}
			set {pSuppressMessages = value;}
		}

		public frmMarcEditorController MarcEditor_Window
		{
			get {return pCaller;}
			set {pCaller = value;}
		}

		public NSTextView MarcEditor_TextView
		{
			get  {return prEdit;}
			set {prEdit = value;}
		}
		    
		public frmTaskEditorController TaskEditor_Window {
			get { return pTEditor; }
			set { pTEditor = value; }
		}

		public int TaskIndex {
			get { return pTaskIndex; }
			set { pTaskIndex = value; }
		}

		/// <summary>
		/// When true, Process saves the chosen options as a task string and closes, without
		/// touching any records.
		/// </summary>
		public bool IsTask {
			get {return pIsTask;}
			set {pIsTask = value;}
		}
		#endregion
		#region Methods
		public frmBuildLinksController (nint handle) : base (handle)
		{
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public frmBuildLinksController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmBuildLinksController () : base ("frmBuildLinks")
		{
		}


		public override void AwakeFromNib ()
		{
			helpers ohelpers = new helpers();
			base.AwakeFromNib ();
			
			//Button events
			cmdClose.Activated += CmdClose_Activated;
			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated +=CmdSave_Activated;
			cmdProcess.Activated +=CmdProcess_Activated;

			// With an editor attached, both paths show the "[MarcEditor]" placeholder and are
			// locked; ProcessLinks compares against this text in lower case so it skips the
			// file-exists check.
			if (MarcEditor_Window != null) {
				txtSave.StringValue = "[MarcEditor]";
				txtSave.Enabled = false; 
				txtSource.StringValue = "[MarcEditor]";
				txtSource.Enabled = false;
			}
			string toolsini = "";
			// The first lookup defaults to the profile in the config folder, and the second
			// defaults to the first result, so rulesini is never emptier than the setting chain
			// allows.
			cxmlini.GetSettings (ohelpers.XMLPath (), "settings", "xmlrulesfile", ohelpers.ConfigPath () + "linked_data_profile.xml", ref toolsini);
			string rulesini = "";
			cxmlini.GetSettings (ohelpers.XMLPath (), "settings", "last_xmlrulesfile", toolsini, ref rulesini);

			// The last-used rules file wins only if it is non-blank and differs from the default,
			// ignoring case; otherwise the default path is shown.
			if (rulesini.Trim ().Length > 0 && rulesini.ToLower () != toolsini.ToLower ()) {
				txtRules.StringValue = rulesini;
			} else {
				txtRules.StringValue = toolsini;
			}
			ohelpers.SizeLabels (this.Window);

			// This runs after txtRules is set but before the rules file is read below, so a
			// profile extracted here can already be loaded into the collection list on this same
			// open.
			try
            {
                if (File.Exists(ohelpers.ConfigPath() + "linked_data_profile.xml") == false)
                {
                    try
                    {
                        ohelpers.ExtractEmbeddedResource(ohelpers.ConfigPath(),
                                                        "Mac_MarcEdit",
                                                        new String[] { "linked_data_profile.xml" });
                    }
                    catch
                    {
                        //Don't do notifier just yet
                    }
                }
                else
                {
                    try
                    {
                        /* Check to see if we need to replace the file */
                        FileInfo fConfig = new FileInfo(ohelpers.ConfigPath() + "linked_data_profile.xml");
                        // Extracts a fresh copy to the temp folder so its size can be compared
                        // with the installed one.
                        ohelpers.ExtractEmbeddedResource(ohelpers.GetTempPath(),
                                                    "Mac_MarcEdit",
                                                    new String[] { "linked_data_profile.xml" });

                        FileInfo fTemp = new FileInfo(ohelpers.GetTempPath() + "linked_data_profile.xml");
                        // Only the file length is compared: a profile edited to the same byte
                        // count is kept, and any size difference replaces it with the embedded
                        // copy.
                        if (fConfig.Length != fTemp.Length)
                        {
                            File.Copy(ohelpers.GetTempPath() + "linked_data_profile.xml", ohelpers.ConfigPath() + "linked_data_profile.xml", true);
                        }
                    }
                    catch { };
                }
            }
            catch
            { 
                //Don't do notifier just yet
            }

		// Each label under every /marcedit_linked_data_profile/collections/collection becomes one
		// entry in the limit list; a collection with several labels adds several entries.
		if (System.IO.File.Exists (txtRules.StringValue)) {
				string rltext = System.IO.File.ReadAllText (txtRules.StringValue, System.Text.Encoding.UTF8);
				XmlDocument oRules = new XmlDocument ();
				oRules.LoadXml (rltext);
				XmlNodeList ocollections = oRules.SelectNodes ("/marcedit_linked_data_profile/collections/collection");
				foreach (XmlNode onode in ocollections) {
					XmlNode name = onode.SelectSingleNode ("name");
					XmlNodeList label = onode.SelectNodes ("label");
					XmlNode uri = onode.SelectSingleNode ("uri");
					XmlNode path = onode.SelectSingleNode ("path");
					XmlNode pattern = onode.SelectSingleNode ("pattern");
					if (label != null) {
						foreach (XmlNode olabel in label) {
							cmbLimitIDs.Add (NSObject.FromObject(olabel.InnerText));
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs synchronously on the UI thread, so the status label is only repainted during the
		/// run through the DoEvents call in ObjE_UpdateStatus.
		/// </summary>
		void CmdProcess_Activated (object sender, EventArgs e)
		{
			lbStatus.StringValue = "Starting Processing...Please Wait.";
			if (IsTask) {
				ProcessLinks (true);
			}
			else {
				ProcessLinks (false);
			}
			lbStatus.StringValue = "";
		}

		void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers ohelpers = new helpers ();
			string[] Filter = null;
			Filter = new string[2];
			Filter [0] = "mrc";
			Filter [1] = "mrk";
			// Offers mrc and mrk as save types; the chosen path replaces the target text, even
			// when the returned path is empty.
			string selFile = ohelpers.SaveDialog (this.Window,
			                     "Save File",
			                     "",
			                     Filter);

			txtSave.StringValue = selFile;
		}

		void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers ohelpers = new helpers ();
			string[] Filter = null;
			Filter = new string[4];
			Filter [0] = "mrc";
			Filter [1] = "mrk";
			Filter [2] = "mrk8";
			Filter [3] = "txt";

			// Offers mrc, mrk, mrk8 and txt as source types.
			txtSource.StringValue = ohelpers.OpenDialog (sender,
			                                                 "Open File",
			                                                 "",
			                                                 Filter, true);
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}

		/// <summary>
		/// Takes object so a bool can be passed boxed; the cast fails on anything else.
		/// </summary>
		private void ProcessLinks (object oTask)
		{
			bool bTask = (bool)oTask;
			helpers ohelpers = new helpers ();
			bool bLCID = false;
			bool bAutoSubject = false;
			bool b3ID = false;
			bool bOCLCWorkID = false;
			bool b3XX = false;

			// The VIAF choice is stored as its display text before the task branch, so it is saved
			// even when only a task is being defined.
			cxmlini.SaveSettings (ohelpers.XMLPath (), "settings", "viaf_index", cmbViafID.StringValue);
			if (ckLCID.State == NSCellStateValue.On) {
				bLCID = true;
			}
			if (ckAutoDetect.State == NSCellStateValue.On) {
				bAutoSubject = true;
			}
			if (ckdVIAF.State == NSCellStateValue.On) {
				b3ID = true;
			}
			if (ckOCLCWorkID.State == NSCellStateValue.On) {
				bOCLCWorkID = true;
			}
			if (ckProcess3xx.State == NSCellStateValue.On) {
				b3XX = true;
			}

			if (bTask) {
				// Tab-separated fields in this fixed order: LCID, auto subject, VIAF, OCLC work
				// ID, OCLC number field, 3XX, with Convert.ToInt32 giving 1 or 0; for example,
				// LCID and VIAF on with field 001 give "LINKEDDATA\t1\t0\t1\t0\t001\t0". The VIAF
				// index and the limit collection are not part of the string.
				string tempStr = "LINKEDDATA" + "\t" +
								 Convert.ToInt32(bLCID) + "\t" +
								 Convert.ToInt32(bAutoSubject) + "\t" +
								 Convert.ToInt32(b3ID) + "\t" +
								 Convert.ToInt32(bOCLCWorkID) + "\t" +
								 txtOCLCNumb.StringValue + "\t" +
								 Convert.ToInt32(b3XX);
				TaskEditor_Window.SetTask (tempStr, TaskIndex);
				Close ();
				return;
			}

			string ViafIndex = "";

			// Maps the lower-cased list text to a VIAF source code, and only when VIAF linking is
			// on; for example, "Germany" becomes "dnb".
			if (ckdVIAF.State == NSCellStateValue.On) {
				switch (cmbViafID.StringValue.ToLower ()) {
					case "all viaf":
						ViafIndex = "";
						break;
					case "australia":
						ViafIndex = "nla";
						break;
					case "belgium (flemish)":
						ViafIndex = "vlacc";
						break;
					case "canada":
						ViafIndex = "lac";
						break;
					case "catalunya":
						ViafIndex = "bnc";
						break;
					case "croatia":
						ViafIndex = "nsk";
						break;
					case "czech":
						ViafIndex = "nkc";
						break;
					case "denmark (dbc)":
						ViafIndex = "dbc";
						break;
					case "egypt":
						ViafIndex = "egaxa";
						break;
					case "france (bnf)":
						ViafIndex = "bnf";
						break;
					case "france (sudoc)":
						ViafIndex = "sudoc";
						break;
					case "germany":
						ViafIndex = "dnb";
						break;
					case "getty (ulan)":
						ViafIndex = "jpg";
						break;
					// The Spanish-language choice maps to two sources joined with a plus sign.
					case "hispánica":
						ViafIndex = "bnc+bne";
						break;
					case "hungary":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_HUNGARY;
						break;
					case "isni":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_ISNI;
						break;
					case "japan (ndl)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_JAPAN_NDL;
						break;
					case "israel":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_ISRAEL;
						break;
					case "italy":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_ITALY;
						break;
					case "latvia":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_LATVIA;
						break;
					case "lebanon":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_LEBANNON;
						break;
					case "lc (naco)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_LC_NACO;
						break;
					case "netherlands":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_NETHERLANDS;
						break;
					case "norway":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_NORWAY;
						break;
					case "perseus":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_PERSEUS;
						break;
					case "poland (national library)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_POLAND_NATIONAL_LIBRARY;
						break;
					case "poland (nukat)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_POLAND_NUKAT;
						break;
					case "portugal":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_PORTUGAL;
						break;
					case "singapore":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SINGAPORE;
						break;
					case "spain":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SPAIN;
						break;
					case "sweden":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SWEDEN;
						break;
					case "swiss (national library)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SWISS_NATIONAL_LIBRARY;
						break;
					case "syriac":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SYRIAC;
						break;
					case "swiss (rero)":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_SWISS_RERO;
						break;
					case "russia":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_RUSSIA;
						break;
					case "vatican":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_VATICAN;
						break;
					case "wikipedia":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_WIKIPEDIA;
						break;
					case "xa":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_XA;
						break;
					case "xr":
						ViafIndex = melinked_data.KnownValues.VIAF_INDEX_XR;
						break;
					// Any unlisted text gets the same value as "all viaf".
					default:
						ViafIndex = "";
						break;
				}
			}
			mengine60.mengine60 ome = ohelpers.CreateMARCEngine ();


			// Each check returns without processing; only the message is skipped when messages are
			// suppressed.
			if (txtSave.StringValue.Length == 0) {
				if (!SuppressMessages) {
					ohelpers.MessageBox (this, "Save File cannot be left blank.", "User Input Error", false);
				}
				return;
			}


			if (txtSource.StringValue.Length == 0) {
				if (!SuppressMessages) {
					ohelpers.MessageBox (this, "Source File cannot be left blank.", "User Input Error", false);
				}
				return;
			}

			if ((txtSource.StringValue.ToLower () != "[marceditor]") && (File.Exists (txtSource.StringValue) == false)) {
				if (!SuppressMessages) {
					ohelpers.MessageBox (this, "Source file doesn't appear to exist.", "User Input Error", false);
				}
				return;
			}

			string source = txtSource.StringValue;
			string target = txtSave.StringValue;
			string testFile = target;
            bool bSpecial = false;
			// Without an editor, a binary MARC source is first turned into a mnemonic temp file;
			// the temp file is used only if ReadMarc returns a positive count, otherwise the
			// original path is passed on.
			if (MarcEditor_Window == null)
            {
				//See if the source file is MARC...
				if (ohelpers.IsMARC (source))
                {
                    bSpecial = true;
					string Temp2 = ohelpers.GenerateTempFile ();
					testFile = ohelpers.GenerateTempFile ();
					int lngstatus = 0;
					if (ome.ReadMarc (ref source, ref Temp2, out lngstatus, 4) > 0) {
						source = Temp2;
					}
				}
			} else {
				// With an editor, its current contents are saved to a temp file that becomes the
				// source, and the output goes to a separate temp file.
				string tmp = ohelpers.GenerateTempFile ();
				testFile = ohelpers.GenerateTempFile ();
				this.MarcEditor_Window.SaveFile (tmp, false, false, false);
				source = tmp;
			}
			// The limit is applied only when its box is ticked and a non-blank collection is
			// chosen.
			string limitCollection = "";
			if (ckLimit.State == NSCellStateValue.On && cmbLimitIDs.StringValue.Trim().Length > 0)
			{
				limitCollection = cmbLimitIDs.StringValue;
			}

            icount = 0;
			meedit60.meedit60 oEditor = new meedit60.meedit60 ();
			// Each record event advances icount and refreshes the status label.
			oEditor.UpdateStatus += new meedit60.ProcessedRecord(ObjE_UpdateStatus);

			Hashtable oOptions = new Hashtable ();
			oOptions ["VIAF"] = b3ID;
			oOptions ["VIAFINDEX"] = ViafIndex;
			oOptions ["LCID"] = bLCID;
			oOptions ["OCLCWORKID"] = bOCLCWorkID;
			oOptions ["AUTOSUBJECT"] = bAutoSubject;
			oOptions ["OCLCFIELD"] = txtOCLCNumb.StringValue;
			oOptions ["F3xx"] = b3XX;
			oOptions["LIMITCOLLECTION"] = limitCollection; 
			// Keeps the records as they were before BuildLinks; the undo step needs them.
			string oldfile = source;

			// Uses the rules path from the window if that file exists, else the installed default
			// profile; if neither exists, RULESFILE is left out of the options.
			if (System.IO.File.Exists (txtRules.StringValue)) {
				oOptions ["RULESFILE"] = txtRules.StringValue;
			} else if (System.IO.File.Exists (ohelpers.ConfigPath() + "linked_data_profile.xml")) {
				oOptions ["RULESFILE"] = ohelpers.ConfigPath() + "linked_data_profile.xml";
			}

			// BuildLinks returns the path it wrote to; an empty string means the run failed and
			// nothing below runs.
			testFile = oEditor.BuildLinks (source, testFile, oOptions);
			if (testFile == "") {
				if (!SuppressMessages) {
					ohelpers.MessageBox (this, "Linked data process could not be completed..No changes were made.", "Linked Data Process", false);
					return;
				} else {
					MarcEditor_Window.TaskStatusMessage += "Linked data process could not be completed..No changes were made.";
				}
				return;
			}


			// Without an editor, a source that was not binary MARC had testFile equal to target,
			// so BuildLinks has already written straight to the target.
			if (MarcEditor_Window == null) {
				if (bSpecial) {
					// Mnemonic output from a MARC source is compiled back to binary MARC for any
					// target not ending in .mrk; otherwise the temp file is copied over the target
					// and removed.
					if (target.ToLower ().EndsWith (".mrk") == false) {
						//need to convert back into MARC
						int lngFret = 0;
						ome.ReadMnemonic (ref testFile, ref target, out lngFret);
					} else {


						try {
							System.IO.File.Copy (testFile, target, true);
							System.IO.File.Delete (testFile);
						} catch { }
						;

					}
				} else {
					//source is .mrk...is target .mrk...if not convert...
					if (target.ToLower ().EndsWith (".mrc")) {
						// The mnemonic text already in the target is copied to a temp file, then
						// compiled back into the .mrc target.
						testFile = ohelpers.GenerateTempFile();
						System.IO.File.Copy(target, testFile, true);
						//Gotta convert
						int lngFret = 0;
						ome.ReadMnemonic(ref testFile, ref target, out lngFret);
						try
						{
							System.IO.File.Delete(testFile);
						}
						catch
						{
							
						}
					}
				}
			} else {
                // Hands the editor the record count, the pre-run copy and the result file so it
                // can load the result with an undo step.
                ohelpers.SetSpecialUndo(MarcEditor_Window, icount, oldfile, testFile);
			}

			// Both branches close the window; the suppressed branch reports through the editor's
			// task status text.
			if (!SuppressMessages)
            {
				ohelpers.MessageBox (this, "Finished Processing", "Linked Data Processing", false);
				Close ();
				return;
			} else {
				MarcEditor_Window.TaskStatusMessage += "Linked Data Task has been completed.";
				Close ();
			}
		}
		/// <summary>
		/// With no await inside, the body runs to completion on the thread that raised the event.
		/// </summary>
		async private void ObjE_UpdateStatus (object sender, EventArgs e)
		{
			helpers ohelpers = new helpers ();
            icount = icount + 1;
            lbStatus.StringValue = "Processing Record #" + icount.ToString() + "...Please Wait.";
			ohelpers.DoEvents ();
		}
		/// <summary>
		/// Fills the controls from saved task options, whose values are strings such as "0" or "1".
		/// Both paths are locked to the editor placeholder and messages are suppressed, so a later
		/// run reports through the editor's task status.
		/// </summary>
		internal void PopulateLinkedTask (Hashtable hOptions, bool brun = false)
		{
			txtSave.StringValue = "[MarcEditor]";
			txtSave.Enabled = false;
			txtSource.StringValue = "[MarcEditor]";
			txtSource.Enabled = false;
			SuppressMessages = true;

			if (hOptions.ContainsKey ("VIAF"))
            {
				// The string is cast, converted to an integer and then to a bool, so "1" ticks the
				// box; a non-numeric string throws.
				if (Convert.ToBoolean (Convert.ToInt32 ((string)hOptions ["VIAF"])))
                {
					ckdVIAF.State = NSCellStateValue.On;
				}
			} else {
				ckdVIAF.State = NSCellStateValue.Off;
			}
			if (hOptions.ContainsKey ("VIAFINDEX")) {
				cmbViafID.StringValue = (string)hOptions ["VIAFINDEX"];
			}

			if (hOptions.ContainsKey ("LCID"))
            {
				if (Convert.ToBoolean (Convert.ToInt32 ((string)hOptions ["LCID"])))
                {
					ckLCID.State = NSCellStateValue.On;
				}
			} else {
				ckLCID.State = NSCellStateValue.Off;
			}

			if (hOptions.ContainsKey ("OCLCWORKID"))
            {
				if (Convert.ToBoolean (Convert.ToInt32 ((string)hOptions ["OCLCWORKID"])))
                {
					ckOCLCWorkID.State = NSCellStateValue.On;
				}
			} else {
				ckOCLCWorkID.State = NSCellStateValue.Off;
			}

			if (hOptions.ContainsKey ("AUTOSUBJECT"))
            {
				if (Convert.ToBoolean (Convert.ToInt32 ((string)hOptions ["AUTOSUBJECT"])))
                {
					ckAutoDetect.State = NSCellStateValue.On;
				}
			} else {
				ckAutoDetect.State = NSCellStateValue.Off;
			}

			if (hOptions.ContainsKey ("OCLCFIELD"))
            {
				txtOCLCNumb.StringValue = (string)hOptions ["OCLCFIELD"];
			} else {
				// A missing OCLC field key falls back to 001.
				txtOCLCNumb.StringValue = "001";
			}

			if (hOptions.ContainsKey ("F3xx"))
            {
				if (Convert.ToBoolean (Convert.ToInt32 ((string)hOptions ["F3xx"])))
                {
					ckProcess3xx.State = NSCellStateValue.On;
				}
			} else {
				ckProcess3xx.State = NSCellStateValue.Off;
			}


			// With brun set, the window is hidden and the options run once against the editor;
			// otherwise IsTask is set, so Process stores the edited options back into the task
			// list.
			if (brun)
            {
				Window.IsVisible = false;
				ProcessLinks (false);
				Close ();
			} else {
				IsTask = true;
				this.Window.Title = "Task Edit: Linked Data Task";
				this.Window.Center ();
				this.Window.IsVisible = true;
			}
		}
		#endregion
		#region Strongly typed window accessor
		/// <summary>
		/// Hides the base Window with the concrete frmBuildLinks type from the XIB; the cast fails
		/// if the loaded window is of another class.
		/// </summary>
		public new frmBuildLinks Window {
			get {
				return (frmBuildLinks)base.Window;
			}
		}
		#endregion
	}
}
