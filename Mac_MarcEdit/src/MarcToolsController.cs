/*
 * Runs a window that converts MARC record files. The user picks a source file, a save file, a
 * conversion from a combo box and encoding options, and Execute checks the paths before
 * ExecuteProcess dispatches on the selected function's name to a freshly created mengine60 engine.
 * BuildList fills the combo with six built-in conversions, then with XSLT functions read from
 * function_list.dat, each kept as an xml_funct in sortedList under its display name;
 * ExecuteProcess looks that name up for any selection that isn't built in. The result field shows
 * a record count and timing, or a translated error code, and the edit button opens the save file
 * in the editor after a MarcBreaker run. Menu items open other tool windows.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Foundation;
using AppKit;
using System.Runtime.InteropServices;
using System.IO;
using mengine60;
using System.Text;
using System.Collections.Concurrent;
using System.Timers;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Exposes the class to Objective-C under this name so the nib can create it and connect the
	/// outlets below.
	/// </summary>
	[Register ("MarcToolsController")]
	public class MarcToolsController : NSWindowController
	{
		/// <summary>
		/// Each parsed function in file order, cleared and refilled with sortedList on every
		/// BuildList call.
		/// </summary>
		ArrayList xmllist = new ArrayList();
		/// <summary>
		/// Display name to xml_funct; the sorted keys set the order of the custom functions in the
		/// combo, and ExecuteProcess casts each value back to xml_funct, so every value stored must
		/// be one.
		/// </summary>
		SortedList sortedList = new SortedList();
		internal MainWindowController gMain = null;
		/// <summary>
		/// Captured in AwakeFromNib before any run can turn the result box red, so each
		/// ExecuteProcess can restore the original background first.
		/// </summary>
		internal NSColor pStartResultColor = null;
		#region Constructors

		// Called when created from unmanaged code
		public MarcToolsController(IntPtr handle) : base(handle) {}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MarcToolsController(NSCoder coder) : base(coder) {}
		
		// Call to load from the XIB/NIB file
		public MarcToolsController() : base("MarcTools") {}
		
		#endregion

		//strongly typed window accessor
		public new MarcTools Window {
			get {
				// A plain cast, so it throws InvalidCastException if the nib's window is of
				// another class.
				return (MarcTools)base.Window;
			}
		}

		/// <summary>
		/// Runs once the outlets are connected, which makes it the first point where they can be
		/// used; the result colour is read before anything recolours the box.
		/// </summary>
		public override void AwakeFromNib(){
			pStartResultColor = txtResults.BackgroundColor;
			this.Window.BackgroundColor = NSColor.White;
			
			base.AwakeFromNib();
			// BuildList must run before SelectItem(0) below so that index 0 is MarcBreaker.
			BuildList();
			cmdClose.Activated += CmdClose_Activated;
			cmdExecute.Activated += CmdExecute_Activated;
			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated += CmdSave_Activated;
			ToolBarHelpButton.Activated += ToolBarHelpButton_Activated;
			cmdEditRecords.Activated += CmdEditRecords_Activated;
			cmbFunctionList.Activated += CmbFunctionList_Activated;
			mnuToolsBatch.Activated += MnuToolsBatch_Activated;
			mnuToolsMARCJoin.Activated += MnuToolsMARCJoin_Activated;
			mnuToolsMARCSplit.Activated += MnuToolsMARCSplit_Activated;
			mnuToolsCharacterConversions.Activated += MnuToolsCharacterConversions_Activated;
			mnuToolsEditXMLFunctions.Activated += MnuToolsEditXMLFunctions_Activated;
			mnuToolsMerge.Activated += MnuToolsMerge_Activated;
			mnuToolsUnimarc.Activated += MnuToolsUnimarc_Activated;
			// Index 0 is MarcBreaker, the first entry BuildList adds.
			cmbFunctionList.SelectItem(0);
			// The encoding list and its default, as the window's nib holds them.
			cmb_file_encoding.Add(NSObject.FromObject("MARC8"));
			cmb_file_encoding.Add(NSObject.FromObject("UTF8"));
			cmb_file_encoding.Add(NSObject.FromObject("1252 (Windows Latin 1)"));
			cmb_file_encoding.SelectItem(0);
			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		
		}

		/// <summary>
		/// Sets the source and proposes a save path in the same folder with the extension replaced
		/// by .mrk, so "/d/recs.mrc" gives "/d/recs.mrk".
		/// </summary>
		internal void SetDocument(String filename){
			txtSource.StringValue = filename;
			txtSave.StringValue = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + ".mrk");
		}

		#region Tools...
		
		/// <summary>
		/// Each menu handler creates a new controller on every click and centres it before showing
		/// it.
		/// </summary>
		void MnuToolsUnimarc_Activated (object sender, EventArgs e)
		{
			frmUnimarcController f = new frmUnimarcController();
			f.Window.Center();
			f.ShowWindow(this);
			
		}
		void MnuToolsMerge_Activated (object sender, EventArgs e)
		{
			frmMergeController f = new frmMergeController();
			f.Window.Center();
			f.ShowWindow(this);
		}
		/// <summary>
		/// Opens the save file, the output of a conversion, rather than the source, then closes
		/// this window; the editor is shown over the global main window, so it outlives this one.
		/// </summary>
		void CmdEditRecords_Activated (object sender, EventArgs e)
		{
			frmMarcEditorController m = new frmMarcEditorController();
			m.LoadWindow();
			string enc = cmb_file_encoding.StringValue;
			// An encoding is passed only for a code-page choice: with UTF8 checked the editor gets
			// "utf8", otherwise the raw combo text such as "1252 (Windows Latin 1)", not the
			// number ExecuteProcess cuts from it.
			if (enc.ToLower() != "marc8" && enc.ToLower() != "utf8")
			{
				if (ckUTF8.State == NSCellStateValue.On)			
					m.SetEncoding("utf8", true);
				else
					m.SetEncoding(enc, true);
			}
			m.LoadFile(txtSave.StringValue, true, true, false);
			m.Window.Center();
			m.ShowWindow(clsGlobal.global_main_window_object);
			this.Close();
		}
		void MnuToolsCharacterConversions_Activated (object sender, EventArgs e)
		{
			frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.character_conversion);
			f.Window.Center();
			f.ShowWindow(this);
		}
		void MnuToolsMARCSplit_Activated (object sender, EventArgs e)
		{			
			frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
			f.Window.Center();
			f.ShowWindow(this);
		}
		void MnuToolsMARCJoin_Activated (object sender, EventArgs e)
		{
			frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
			f.Window.Center();
			f.ShowWindow(this);
		}
		void MnuToolsBatch_Activated (object sender, EventArgs e)
		{
			frmMARCUtilitiesController f = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);
			f.Window.Center();
			f.ShowWindow(this);
		}
		void ToolBarHelpButton_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			h.OpenHelp();
		}
		/// <summary>
		/// Indices 4 and 5 are MARC=&gt;JSON and JSON=&gt;MARC in BuildList's order, and they turn
		/// the encoding controls off; no selection (-1) leaves them on.
		/// </summary>
		void CmbFunctionList_Activated (object sender, EventArgs e)
		{
			bool enable = true;
			if (cmbFunctionList.SelectedIndex > -1)
			{
				if (cmbFunctionList.SelectedIndex == 4 || cmbFunctionList.SelectedIndex == 5)
					enable = false;
				else
					enable = true;

			}
			cmb_file_encoding.Enabled = enable;
			ckMARC8.Enabled = enable;
			ckUTF8.Enabled = enable;
		}
		void MnuToolsEditXMLFunctions_Activated (object sender, EventArgs e)
		{
			frmXMLFunctionsController xml = new frmXMLFunctionsController();
			xml.objParent = this;
			xml.Window.Center();
			xml.ShowWindow(this);
		}
		#endregion

		#region Command Buttons
		/// <summary>
		/// Picks the save dialog's file types from the selected function's name; the names are
		/// matched in lower case against those BuildList adds, so renaming an entry there needs the
		/// same change here, in CmdOpen and in ExecuteProcess; JSON and custom functions fall to
		/// the default list.
		/// </summary>
		void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sIndex = string.Empty;
			// SelectedValue is read only when something is selected, so with no selection sIndex
			// stays empty and the default list applies.
			if (cmbFunctionList.SelectedIndex >= 0)  sIndex = cmbFunctionList.SelectedValue.ToString();
			string[] FileTypes = null;
			switch (sIndex.ToLower()){
				case "marcbreaker": FileTypes = new string[] {"mrk","mrk8","txt"}; break;
				case "marcmaker": FileTypes = new string[] {"mrc","txt"}; break;
				case "marc=>marcxml" : FileTypes = new string[] {"xml","txt"}; break;
				case "marcxml=>marc" : FileTypes = new string[] {"mrc","txt"}; break;
				default : FileTypes = new string[] {"mrc","mrk","mrk8","txt","xml"}; break;
			}
			
			txtSave.StringValue = h.SaveDialog(Window, "Save File", "", FileTypes);
		}
		
		/// <summary>
		/// Mirrors CmdSave's filters with input types, so MarcBreaker opens .mrc and MarcMaker
		/// opens .mrk.
		/// </summary>
		void CmdOpen_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sIndex = string.Empty;
			if (cmbFunctionList.SelectedIndex >= 0)  sIndex = cmbFunctionList.SelectedValue.ToString();
			string[] FileTypes = null;
			switch (sIndex.ToLower()){
				case "marcbreaker": FileTypes = new string[] {"mrc","txt"}; break;
				case "marcmaker": FileTypes = new string[] {"mrk","mrk8","txt"}; break;
				case "marc=>marcxml" : FileTypes = new string[] {"mrc","txt"}; break;
				case "marcxml=>marc" : FileTypes = new string[] {"xml","txt"}; break;
				default : FileTypes = new string[] {"mrc","mrk","mrk8","txt","xml"}; break;
			}
			
			txtSource.StringValue = h.OpenDialog(sender, "Open File", "",FileTypes, true);
			string save_extension = "";
			// EndsWith is case-sensitive: "/d/x.mrk" gives ".mrc", but "/d/x.MRK" or "/d/x.txt"
			// leaves the extension empty, so the proposed save path is "/d/X" or "/d/x".
			if (txtSource.StringValue.EndsWith(".mrk")) save_extension = ".mrc";
			else if (txtSource.StringValue.EndsWith(".mrc")) save_extension = ".mrk";
			
			if (txtSource.StringValue.Trim().Length > 0)
			{
				// Only the two breaker and maker functions rewrite the save path; other functions
				// keep whatever is there.
				if (sIndex.ToLower() == "marcbreaker" || sIndex.ToLower() == "marcmaker")
					txtSave.StringValue = Path.Combine(Path.GetDirectoryName(txtSource.StringValue), Path.GetFileNameWithoutExtension(txtSource.StringValue) + save_extension);
			}
			
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so only one message appears; the
		/// same-file test compares the raw strings, so two spellings of one path pass.
		/// </summary>
		void CmdExecute_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (string.IsNullOrEmpty(txtSource.StringValue)){
				h.MessageBox(sender, "Source file cannot be left blank.", "", false, false);
			}else {
				if (File.Exists(txtSource.StringValue) == false){
					h.MessageBox(sender, "Source file cannot be found.", "", false, false);
				}else{
					if (string.IsNullOrEmpty(txtSave.StringValue)){
						h.MessageBox(sender, "Save file cannot be left blank.", "", false, false);
					}else{
						if (txtSource.StringValue == txtSave.StringValue){
							h.MessageBox(sender, "Source file and save file cannot point to the same file.", "", false, false);
						}else{
							if (cmbFunctionList.SelectedIndex < 0){
								h.MessageBox(sender, "A Processing operation must be selected.", "Action not Selected", false, false);
							}else{
								//continue processing
								ExecuteProcess();
							}
						}
					}
				}
			}
		}
		 void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}
		
		#endregion

		#region Methods & Functions

		/// <summary>
		/// Runs one conversion synchronously and writes the outcome to the result field; each call
		/// makes its own engine, so options such as UserDefined_Encoding never carry over between
		/// runs.
		/// </summary>
		void ExecuteProcess(){
			helpers h = new helpers();
			txtResults.BackgroundColor = pStartResultColor;
			
			string sIndex = string.Empty;
			if (cmbFunctionList.SelectedIndex >= 0) sIndex = cmbFunctionList.SelectedValue.ToString();

			// lError is the engine's status and any negative value is a failure; lRecords is a
			// count, or -1000 for runs whose count isn't reported, which selects the generic
			// success message.
			int lError = 0;
			int lRecords = 0;
			int iResult = 0;
			string xslt_error_str = string.Empty;
			
			String sSource = txtSource.StringValue;
			String sDest = txtSave.StringValue;
			bool refresh_remote_file = false;
			string m_encoding = "";
			mengine60.mengine60 me = h.CreateMARCEngine();
			string ret = string.Empty;
			// These stay at DateTime's default in branches that never set them, where the elapsed
			// time printed is 0.
			DateTime start = new DateTime();
			DateTime end = new DateTime();
			TimeSpan diff = new TimeSpan();
			m_encoding = cmb_file_encoding.StringValue.ToLower();

			// A named encoding from the list is cut to the text before " (", so "1252 (Windows
			// Latin)" becomes "1252"; a name with no "(" is left as entered.
			if (m_encoding != "marc8" && m_encoding != "utf8" && !h.IsNumeric(m_encoding, "") && m_encoding.IndexOf("(") > 0)
				m_encoding = m_encoding.Substring(0, m_encoding.IndexOf("(") - 1).Trim();

			//figure out what to do...
			switch(sIndex.ToLower())
			{
				case "marcbreaker":
					start = DateTime.Now;
					string diacritics = "";
					// Diacritics comes from the settings file with "1" as the default, and any
					// code-page encoding forces it to "0" so that mode 2 is chosen when neither
					// checkbox is on.
					cxmlini.GetSettings(h.XMLPath(), "settings", "diacritics", "1", ref diacritics);
					if (m_encoding != "marc8" && m_encoding != "utf8")
						diacritics = "0";

					// MARC8 wins when both boxes are checked (mode 5); UTF8 alone uses mode 4;
					// otherwise the diacritics setting picks mode 2 or the default overload.
					if (ckMARC8.State == NSCellStateValue.On)
						iResult = me.ReadMarc(ref sSource, ref sDest, out lError, 5);
					else if (ckUTF8.State == NSCellStateValue.On)
					{
						if (m_encoding != "marc8" && m_encoding != "utf8")
						{
							try
							{
								// Convert.ToInt32 throws on text that isn't a number, and the
								// empty catch means the engine's encoding is simply not set in
								// that case.
								me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(m_encoding));
							}
							catch { }
						}
						iResult = me.ReadMarc(ref sSource, ref sDest, out lError, 4);
					}
					else if (diacritics == "0")
						iResult = me.ReadMarc(ref sSource, ref sDest, out lError, 2);
					else
						iResult = me.ReadMarc(ref sSource, ref sDest, out lError);
					// ReadMarc's return value is used as the record count shown to the user.
					lRecords = iResult;
					
					end = DateTime.Now;
					break;
				case "marcmaker":
					start = DateTime.Now;
					
					// Same precedence as above: MARC8 gives mode 3, UTF8 mode 2, neither the
					// default overload.
					if (ckMARC8.State == NSCellStateValue.On)		
						iResult = me.ReadMnemonic(ref sSource, ref sDest, out lError, 3);
					else
					{
						if (ckUTF8.State == NSCellStateValue.On)
							iResult = me.ReadMnemonic(ref sSource, ref sDest, out lError, 2);
						else
							iResult = me.ReadMnemonic(ref sSource, ref sDest, out lError);
					}
					lRecords = iResult;
					end = DateTime.Now;
					break;
				case "marc=>marcxml":
					start = DateTime.Now;
					iResult = ProcessMARCXML(sSource, sDest, out lError, m_encoding);
					end = DateTime.Now;
					lRecords  = iResult;
					break;
				case "marcxml=>marc":
					start = DateTime.Now;
					iResult = ProcessXMLMARC(sSource, sDest, out lError);
					end = DateTime.Now;
					// The XML-to-MARC count isn't shown, so the -1000 marker selects the generic
					// success message.
					lRecords  = -1000;
					break;
				case "marc=>json":
					start = DateTime.Now;
					iResult = me.ReadMARCtoJSON(ref sSource, ref sDest, out lError);	
					end = DateTime.Now;
					lRecords  = iResult;
					break;
				case "json=>marc":
					start = DateTime.Now;
					iResult = me.ReadJSONtoMARC(ref sSource, ref sDest, out lError);
					end = DateTime.Now;
					lRecords = iResult;
					break;
				default:
					helpers.xml_funct cfunct = new helpers.xml_funct();
					// The selected display name is the key BuildList stored, including any "_n"
					// suffix it added to a duplicate.
					cfunct = (helpers.xml_funct)sortedList[(cmbFunctionList.SelectedValue).ToString()];
					// A getRemote field of "yes" in any letter case is passed to the engine as its
					// refresh flag.
					if (cfunct.getRemote.ToLower() == "yes")
						refresh_remote_file = true;
						
					//XSLT processes...
					//So - really...there are 2 options here.  Technically there are 4, but the two MARCXML options are completely internal
					//and won't call XSLT data, just a processing algorithm
					if (cfunct.start == 0 && cfunct.end == helpers.xml_type.xmlmarc)
					{
						iResult = ProcessMARCXML(sSource, sDest, out lError, m_encoding);
						lRecords = iResult;
					}
					else if(cfunct.start == helpers.xml_type.xmlmarc && cfunct.end == 0)
					{
						iResult = ProcessXMLMARC(sSource, sDest, out lError);
						lRecords = -1000;
					}
					else
					{
						//Actually, select an XSLT engine to use
						string xslt_engine = "";
						// lEngine 0 defers to the xslt_engine setting (default "msxml"), where
						// "saxon" picks SAXON and anything else NETXSLT; 1 forces NETXSLT and any
						// other value SAXON.
						if (cfunct.lEngine == 0)
						{
							//engine was msxml, but that's not valid - so let's see which engine the user has selected
							cxmlini.GetSettings(h.XMLPath(), "settings", "xslt_engine", "msxml", ref xslt_engine);
							if (xslt_engine.ToLower() == "saxon")
								me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
							else 
								me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.NETXSLT;
						}
						else if (cfunct.lEngine == 1)
						{
							me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.NETXSLT;
						}
						else
						{
							me.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
						}

						// MARC to another XML format through the function's stylesheet.
						if (cfunct.start == 0 && cfunct.end == helpers.xml_type.other)
						{
							string xslt_path = cfunct.spath;
							
							//check to make sure the XSLT value is valid, if not, let's see if we can find an alternative in our XSLT path
							if (!File.Exists(xslt_path)){
								// A missing stylesheet is looked for by file name in the app's
								// XSLT folder, which is concatenated directly, so XSLTPath() must
								// end in a separator: "/old/f.xsl" becomes XSLTPath() + "f.xsl".
								string app_appended_path = Path.GetFileName(xslt_path);
								app_appended_path = h.XSLTPath() + app_appended_path;
								if (File.Exists(app_appended_path))
									xslt_path = app_appended_path;
								else
								{
									h.MessageBox(this, "Unable to locate the XSLT function path set to: " + xslt_path + "\nYou can reset the XSLT path by modifying the xml function list", "XSLT Processing Error", false, false);
									// Returns before any engine call, so the result field keeps
									// its earlier text while its colour has already been reset.
									return;
								}
							}

							// This text is replaced by ret at the end of the method.
							txtResults.StringValue = "Processing file...please wait.";
							start = DateTime.Now;

							if (m_encoding != "marc8" && m_encoding != "utf8")
							{
								try
								{
									me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(m_encoding));
								}
								catch { }
							}
							
							iResult = me.ReadMARCtoXML(ref sSource, ref sDest, ref xslt_path, refresh_remote_file, out lError);
							end = DateTime.Now;
							// On failure the engine's XSLT message is kept, and it takes
							// precedence over the numeric code below.
							if (lError < 0)
								xslt_error_str = me.XSLTError;
							else
								lRecords = -1000;

						}else if (cfunct.start == helpers.xml_type.other && cfunct.end == 0){
							string xslt_params = string.Empty;
							string xslt_path = cfunct.spath;
							
							//check to make sure the XSLT value is valid, if not, let's see if we can find an alternative in our XSLT path
							if (!File.Exists(xslt_path)){
								string app_appended_path = Path.GetFileName(xslt_path);
								app_appended_path = h.XSLTPath() + app_appended_path;
								if (File.Exists(app_appended_path))
									xslt_path = app_appended_path;
								else
								{
									h.MessageBox(this, "Unable to locate the XSLT function path set to: " + xslt_path + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error", false, false);
									return;
								}
							}


							// Stylesheet parameters come from the "xslt" section's "marcxml" key,
							// with {XSLT} replaced by the XSLT folder without its trailing
							// separator, as BuildList does for paths.
							cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref xslt_params);
							xslt_params = xslt_params.Replace("{XSLT}", h.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
							txtResults.StringValue = "Processing file...please wait.";
							start = DateTime.Now;
							// A toMarc8 field of "yes" selects mode 3, anything else mode 1.
							if (cfunct.toMarc8.ToLower() == "yes")			
								iResult = me.ReadXMLtoMARC(ref sSource, ref sDest, ref xslt_path, ref xslt_params, refresh_remote_file, out lError, 3, null);
							else
								iResult = me.ReadXMLtoMARC(ref sSource, ref sDest, ref xslt_path, ref xslt_params, refresh_remote_file, out lError, 1, null);
							
							end = DateTime.Now;
							if (lError < 0)
								xslt_error_str = me.XSLTError;
							else
								lRecords = -1000;
						}
					}
					break;
			}
			
			// An XSLT message wins; otherwise the code and its translation are shown, as in "Error
			// Number: -4  File cannot be located."
			if (lError < 0){
				if (!string.IsNullOrEmpty(xslt_error_str)){
					ret = xslt_error_str;
				}else{
					ret = "Error Number: " + lError.ToString() + "  " + TranslateError(lError);
				}
			}else{
				// A run whose count is 0 or a negative other than -1000 leaves ret empty, so the
				// result field is cleared.
				diff = end.Subtract(start);
				if (me.UsedErrorHander){
					// The loose-breaking flag turns the box red, which the reset at the start of
					// the next run undoes.
					ret = lRecords.ToString() + " processed in " + diff.TotalSeconds.ToString("0.000000") + " seconds.  Some records appear to be invalid and were processed using MarcEdit's loose breaking algorithm.  It's recommended that you use the MarcValidator to identify the invalid records.";
					txtResults.BackgroundColor = NSColor.Red;
				}else{
					if (lRecords > 0){
						// For 250 records in 1.5 seconds this reads "250 processed in 1.500000
						// seconds."
						ret = lRecords.ToString() + " processed in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
					}else{
						if (lRecords == -1000){
							ret = "Records have been processed in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
						}
					}
				}
			}
							
			// Set on every run, so the edit button is on only right after a MarcBreaker run that
			// produced records.
			if (lRecords > 0 && sIndex.ToLower() == "marcbreaker"){
				cmdEditRecords.Enabled = true;
			}else{
				cmdEditRecords.Enabled = false;
			}		
			txtResults.StringValue = ret;
		}

		/// <summary>
		/// Maps engine status codes to text and returns "" for codes it doesn't list; -7 also shows
		/// the truncate checkbox, so calling it changes the window.
		/// </summary>
		private string TranslateError(int err){
			switch (err)
			{
				case -500: return "Generic Error (unknown)";
				case -1:	return "Dependency or object could not be initialized.";
				case -2: return "File permissions error related to the source or dest. file.";
				case -3: return "Undefined Filetype.";
				case -4: return "File cannot be located.";
				case -5: return "Source or Dest. file is marked as readonly.";
				case -6: return "XSLT processing error.";
				case -7: 
					ckTruncateRecords.Hidden = false;
					return "Record too large error (larger than 99,999 bytes).";
				case -8: return "Directory is not valid.";
				case -9: return "Cannot create a directory.";
				case -10: return "XSLT file/variable not defined.";
				case -11: return "Invalid File format.";
				case -100: return "Malformed process.  Format or object undefined.";
				case -99: return "Undefined error reported.";
			}
			return "";
		}
		
		/// <summary>
		/// A code page other than marc8 or utf8 is parsed here with no catch, so callers must pass
		/// a numeric string; ExecuteProcess passes the already cut value.
		/// </summary>
		int ProcessMARCXML(String sSource, String sDest, out int lError, string sEncoding = "marc8"){
			helpers h = new helpers();
			mengine60.mengine60 me = h.CreateMARCEngine();
			if (sEncoding != "marc8" && sEncoding != "utf8")
					me.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(sEncoding));
	
			return me.ReadMARCXML(ref sSource, ref sDest, true, out lError);
		}

		/// <summary>
		/// Only the MARC8 checkbox matters here (mode 3, else the default overload); the UTF8 box
		/// and the encoding combo are not consulted.
		/// </summary>
		int ProcessXMLMARC(String sSource, String sDest, out int lError)
		{
			helpers h = new helpers();
			int iResult = 0;
			mengine60.mengine60 me = h.CreateMARCEngine();
			if (ckMARC8.State == NSCellStateValue.On)			
				iResult = me.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, 3);
			else
				iResult = me.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError);
			
			return iResult;
		}
		
		/// <summary>
		/// Rebuilds all three lists from scratch, so it can be called again after the function list
		/// is edited.
		/// </summary>
		internal void BuildList(){
			helpers h = new helpers();
			string[] token = new string[7];
			// ConfigPath() is concatenated directly and so must end in a separator.
			string fpath = h.ConfigPath() + "function_list.dat";
			string line = string.Empty;
			int counter = 0;
			helpers.xml_funct cfunct = new helpers.xml_funct();
			xmllist.Clear();
			sortedList.Clear();
			cmbFunctionList.RemoveAll();
			cmbFunctionList.Add(NSObject.FromObject("MarcBreaker"));
			cmbFunctionList.Add(NSObject.FromObject("MarcMaker"));
			cmbFunctionList.Add(NSObject.FromObject("MARC=>MARCXML"));
			cmbFunctionList.Add(NSObject.FromObject("MARCXML=>MARC"));
			cmbFunctionList.Add(NSObject.FromObject("MARC=>JSON"));
			cmbFunctionList.Add(NSObject.FromObject("JSON=>MARC"));
			
			if (File.Exists(fpath)){
				// The list file is read as Windows code page 1252.
				StreamReader sr = new StreamReader(fpath, Encoding.GetEncoding(1252));
				while (sr.Peek() > -1){
					line = sr.ReadLine();
					if (line.Trim().Length > 0){
						// The token array is reused between lines, so clearing it stops a short
						// line from inheriting the previous line's trailing fields.
						Array.Clear(token, 0, token.Length);
						// Fields are tab-separated: name, path, start type, end type, toMarc8,
						// getRemote, engine; CopyTo throws on a line with more than seven fields.
						line.Split('\t').CopyTo(token, 0);
						cfunct.sname = token[0];
						// A line with only a name leaves token[1] null and this Replace throws;
						// Convert.ToInt32 on a missing type field yields 0.
						cfunct.spath = token[1].Replace("{XSLT}", h.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
						cfunct.start = (helpers.xml_type)Convert.ToInt32(token[2]);
						cfunct.end = (helpers.xml_type)Convert.ToInt32(token[3]);
						// The last three fields are optional and default to empty, empty and
						// engine 0.
						if (token[4] == null) token[4] = string.Empty;
						if (token[5] == null) token[5] = string.Empty;
						if (token[6] == null) token[6] = "0";
						cfunct.toMarc8 = token[4];
						cfunct.getRemote = token[5];
						cfunct.lEngine = Convert.ToInt32(token[6]);
						// A repeated name gets "_" plus the count of non-blank lines read so far:
						// a second "Dublin Core" read when counter is 3 becomes "Dublin Core_3";
						// if that name is also taken, Add throws.
						if (sortedList.IndexOfKey(cfunct.sname) > -1){
							cfunct.sname += "_" + counter.ToString();
						}
						sortedList.Add(cfunct.sname, cfunct);
						xmllist.Add(cfunct);
						counter++;
					}

				}
				
				
				// Custom functions follow the six built-ins, so they start at index 6 in the
				// SortedList's key order.
				if (sortedList.Count > 0){
					string[] keys = new string[sortedList.Count]; 
					sortedList.Keys.CopyTo(keys, 0);
					foreach (string key in keys)
						cmbFunctionList.Add(NSObject.FromObject(key));
				}	
				sr.Close();
			}
		}
		#endregion

		#region XIB Outlets
		/// <summary>
		/// Outlets are connected when the "MarcTools" nib loads and are null before that.
		/// </summary>
		[Outlet] AppKit.NSButton ckMARC8 { get; set; }
		[Outlet] AppKit.NSButton ckUTF8 { get; set; }
		[Outlet] AppKit.NSComboBox cmb_file_encoding { get; set; }
		[Outlet] AppKit.NSComboBox cmbFunctionList { get; set; }
		[Outlet] AppKit.NSButton cmdClose { get; set; }
		[Outlet] AppKit.NSButton cmdEditRecords { get; set; }
		[Outlet] AppKit.NSButton cmdExecute { get; set; }
		[Outlet] AppKit.NSButton cmdOpen { get; set; }
		[Outlet] AppKit.NSButton cmdSave { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsBatch { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsCharacterConversions { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsEditXMLFunctions { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsMARCJoin { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsMARCSplit { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsMerge { get; set; }
		[Outlet] AppKit.NSMenuItem mnuToolsUnimarc { get; set; }
		[Outlet] AppKit.NSButtonCell ToolBarHelpButton { get; set; }
		[Outlet] AppKit.NSTextField txtResults { get; set; }
		[Outlet] AppKit.NSTextField txtSave { get; set; }
		[Outlet] AppKit.NSTextField txtSource { get; set; }
		[Outlet] AppKit.NSButton ckTruncateRecords {get;set;}
		#endregion
		
		/// <summary>
		/// Disposes each outlet and sets it to null; any handler that runs afterwards would hit
		/// null outlets.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ckMARC8 != null) {
				ckMARC8.Dispose ();
				ckMARC8 = null;
			}
		
			if (ckUTF8 != null) {
				ckUTF8.Dispose ();
				ckUTF8 = null;
			}
		
			if (cmb_file_encoding != null) {
				cmb_file_encoding.Dispose ();
				cmb_file_encoding = null;
			}
		
			if (cmbFunctionList != null) {
				cmbFunctionList.Dispose ();
				cmbFunctionList = null;
			}
		
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		
			if (cmdEditRecords != null) {
				cmdEditRecords.Dispose ();
				cmdEditRecords = null;
			}
		
			if (cmdExecute != null) {
				cmdExecute.Dispose ();
				cmdExecute = null;
			}
		
			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}
		
			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}
		
			if (mnuToolsBatch != null) {
				mnuToolsBatch.Dispose ();
				mnuToolsBatch = null;
			}
		
			if (mnuToolsCharacterConversions != null) {
				mnuToolsCharacterConversions.Dispose ();
				mnuToolsCharacterConversions = null;
			}
		
			if (mnuToolsEditXMLFunctions != null) {
				mnuToolsEditXMLFunctions.Dispose ();
				mnuToolsEditXMLFunctions = null;
			}
		
			if (mnuToolsMARCJoin != null) {
				mnuToolsMARCJoin.Dispose ();
				mnuToolsMARCJoin = null;
			}
		
			if (mnuToolsMARCSplit != null) {
				mnuToolsMARCSplit.Dispose ();
				mnuToolsMARCSplit = null;
			}
		
			if (mnuToolsMerge != null) {
				mnuToolsMerge.Dispose ();
				mnuToolsMerge = null;
			}
		
			if (mnuToolsUnimarc != null) {
				mnuToolsUnimarc.Dispose ();
				mnuToolsUnimarc = null;
			}
		
			if (ToolBarHelpButton != null) {
				ToolBarHelpButton.Dispose ();
				ToolBarHelpButton = null;
			}
		
			if (txtResults != null) {
				txtResults.Dispose ();
				txtResults = null;
			}
		
			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}
		
			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}
		
			if (ckTruncateRecords != null) {
				ckTruncateRecords.Dispose ();
				ckTruncateRecords = null;
			}
		}
	}
}
