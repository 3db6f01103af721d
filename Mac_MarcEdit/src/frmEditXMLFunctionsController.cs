/*
 * Edits one entry of the XSLT function list kept in function_list.dat under the config path:
 * either a new entry or an existing one passed in as a helpers.xml_funct. When the window loads,
 * AwakeFromNib wires the buttons, and then LoadForm copies the passed entry into the alias and
 * path fields and the three radio matrices. Save checks the fields and builds one tab-separated
 * line of seven fields. It either appends that line or replaces the line at mod_int, then asks the
 * owning list window to rebuild before closing. The caller must set objEditXMLFunctions before
 * Save runs, and set mod_int to the row being edited or to -1 for a new entry.
 */
using System;
using System.IO;
using System.Text;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmEditXMLFunctionsController")]
	public class frmEditXMLFunctionsController : AppKit.NSWindowController
	{
		#region Private Variables
		/// <summary>
		/// Backing store for xslt_function; it holds the entry to edit, or null for a new one, and
		/// only LoadForm reads it.
		/// </summary>
		private object pxml_function;
		/// <summary>
		/// List window that opened this editor; Save calls its BuildList so the table shows what
		/// was just written.
		/// </summary>
		public frmXMLFunctionsController objEditXMLFunctions;
		/// <summary>
		/// Index among the non-blank lines of function_list.dat to overwrite; -1 makes Save append
		/// a new line instead. It matches the list row because BuildList also skips blank lines.
		/// </summary>
		public int mod_int = -1;
		#endregion

		#region Computed Properties
		object xslt_function 
		{
			get {
				return pxml_function;
			}
			set {
				pxml_function = value;
			}
		}
		#endregion

		#region Constructors
		// Called when created from unmanaged code
		public frmEditXMLFunctionsController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmEditXMLFunctionsController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmEditXMLFunctionsController () : base ("frmEditXMLFunctions")
		{
		}

		/// <summary>
		/// Takes the entry to edit as a plain object; LoadForm later casts it to helpers.xml_funct,
		/// so any other type fails there.
		/// </summary>
		public frmEditXMLFunctionsController (object xslt_funct) : base ("frmEditXMLFunctions")
		{
			this.xslt_function = xslt_funct;
		}
		#endregion

		#region Actions
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			this.cmdOpen.Activated += new EventHandler (this.CmdOpen_Activated);
			this.cmdClose.Activated += new EventHandler (this.CmdClose_Activated);
			this.cmdSave.Activated += new EventHandler (this.CmdSave_Activated);
			// Picking a final format turns the MARC8 box on only for a MARC result and off for
			// MARCXML or other.
			rdFinalMARC.Activated += new EventHandler (this.RdFinalMARC_Activated);
			rdFinalMARCXML.Activated += new EventHandler (this.RdFinalMARCXML_Activated);
			rdFinalOther.Activated += new EventHandler (this.RdFinalOther_Activated);
			this.LoadForm();
			helpers objHelper = new helpers();
			objHelper.SizeLabels(this.Window, null);
		}

		private void RdFinalMARC_Activated (object sender, EventArgs e) {
			ckMARC8.Enabled = true;
		}
		private void RdFinalOther_Activated (object sender, EventArgs e) {
			ckMARC8.Enabled = false;
		}
		private void RdFinalMARCXML_Activated (object sender, EventArgs e) {
			ckMARC8.Enabled = false;
		}


		/// <summary>
		/// Fills the controls from xslt_function; with no entry it leaves every control as the nib
		/// set it.
		/// </summary>
		private void LoadForm()
		{
			helpers objHelper = new helpers();
			helpers.xml_funct objFunct = new helpers.xml_funct();

			if (xslt_function != null)
			{
				objFunct = (helpers.xml_funct)xslt_function;
				txtAlias.StringValue = objFunct.sname;
				// A stored path containing the {XSLT} placeholder is shown expanded, with any
				// trailing separator trimmed from the folder; for example {XSLT}/a.xsl with a
				// folder of /x/ becomes /x/a.xsl.
				txtXSLT.StringValue = objFunct.spath.Replace("{XSLT}", objHelper.XSLTPath().TrimEnd(new []{ Path.DirectorySeparatorChar}));

				// Radio cells follow xml_type order: 0 marc, 1 xmlmarc, 2 other. Save maps the
				// cells back to the same indices, and each case turns the other two cells off
				// explicitly.
				switch (objFunct.start)
				{
				case helpers.xml_type.marc:
					rdOrigin.Cells[0].State = NSCellStateValue.On;
					rdOrigin.Cells[1].State = NSCellStateValue.Off;
					rdOrigin.Cells[2].State = NSCellStateValue.Off;
					break;
				case helpers.xml_type.xmlmarc:
					rdOrigin.Cells[1].State = NSCellStateValue.On;
					rdOrigin.Cells[0].State = NSCellStateValue.Off;
					rdOrigin.Cells[2].State = NSCellStateValue.Off;
					break;
				case helpers.xml_type.other:
					rdOrigin.Cells[2].State = NSCellStateValue.On;
					rdOrigin.Cells[0].State = NSCellStateValue.Off;
					rdOrigin.Cells[1].State = NSCellStateValue.Off;
					break;
				}

				switch (objFunct.end)
				{
				case helpers.xml_type.marc:
					rdFinal.Cells[0].State = NSCellStateValue.On;
					rdFinal.Cells[1].State = NSCellStateValue.Off;
					rdFinal.Cells[2].State = NSCellStateValue.Off;
					// MARC8 is enabled only for a MARC result; the other cases leave its enabled
					// state as the nib set it.
					ckMARC8.Enabled = true;
					break;
				case helpers.xml_type.xmlmarc:
					rdFinal.Cells[1].State = NSCellStateValue.On;
					rdFinal.Cells[0].State = NSCellStateValue.Off;
					rdFinal.Cells[2].State = NSCellStateValue.Off;
					break;
				case helpers.xml_type.other:
					rdFinal.Cells[2].State = NSCellStateValue.On;
					rdFinal.Cells[0].State = NSCellStateValue.Off;
					rdFinal.Cells[1].State = NSCellStateValue.Off;
					break;
				}
				
				// lEngine picks the engine cell by index; values outside 0 to 2 leave the matrix
				// unchanged.
				switch (objFunct.lEngine)
				{
				case 0:
					rdEngine.Cells[0].State = NSCellStateValue.On;
					rdEngine.Cells[1].State = NSCellStateValue.Off;
					rdEngine.Cells[2].State = NSCellStateValue.Off;
					break;
				case 1:
					rdEngine.Cells[1].State = NSCellStateValue.On;
					rdEngine.Cells[0].State = NSCellStateValue.Off;
					rdEngine.Cells[2].State = NSCellStateValue.Off;
					break;
				case 2:
					rdEngine.Cells[2].State = NSCellStateValue.On;
					rdEngine.Cells[0].State = NSCellStateValue.Off;
					rdEngine.Cells[1].State = NSCellStateValue.Off;
					break;
				}
				
				// Compared without regard to case; anything other than yes leaves the remote box
				// in its default state, unlike MARC8, which is set both ways.
				if (objFunct.getRemote.ToLower() == "yes"){
					ckRemote.State = NSCellStateValue.On;
				}
				
				if (objFunct.toMarc8.ToLower() == "yes"){
					ckMARC8.State = NSCellStateValue.On;
				}else{
					ckMARC8.State = NSCellStateValue.Off;
				}
			}
		}

		/// <summary>
		/// Writes the form as one line of function_list.dat in code page 1252 and refreshes the
		/// list window; a blank alias or path stops with a message and writes nothing.
		/// </summary>
		private void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string sPath = "";
			string sline = "";
			int iorigin = 0;
			int ifinal = 0;
			string smarc8 = "no";
			string sremote = "no";
			string sEngine = "0";

			
			
			if (txtAlias.StringValue.Length == 0)
			{
				objHelper.MessageBox(this, "Alias must be defined.", "User Input Error", false, false);
				return;
			}
			if (txtXSLT.StringValue.Length == 0)
			{
				objHelper.MessageBox(this, "XSLT Path cannot be left blank.", "User Input Error", false, false);
				return;
			}

			// MARC8 counts only when the box is also enabled, so a checked box under a non-MARC
			// result is saved as no.
			if (ckMARC8.State == NSCellStateValue.On && ckMARC8.Enabled == true){
				smarc8 = "yes";
			}else{
				smarc8 = "no";
			}

			if (ckRemote.State == NSCellStateValue.On){
				sremote = "yes";
			}else{
				sremote = "no";
			}

			// Each matrix is read cell by cell. If no cell is on, the defaults of engine 0, origin
			// 0 and final 0 stay, and a later cell that is on wins over an earlier one.
			if (rdEngine.Cells[1].State == NSCellStateValue.On)
				sEngine = "1";
			if (rdEngine.Cells[2].State == NSCellStateValue.On)
				sEngine = "2";
			if (rdOrigin.Cells[0].State == NSCellStateValue.On)
				iorigin = 0;
			if (rdOrigin.Cells[1].State == NSCellStateValue.On)
				iorigin = 1;
			if (rdOrigin.Cells[2].State == NSCellStateValue.On)
				iorigin = 2;
			if (rdFinal.Cells[0].State == NSCellStateValue.On)
				ifinal = 0;
			if (rdFinal.Cells[1].State == NSCellStateValue.On)
				ifinal = 1;
			if (rdFinal.Cells[2].State == NSCellStateValue.On)
				ifinal = 2;

			sPath = objHelper.ConfigPath() + "function_list.dat";
			

			//Read Existing Data
			string sRtn = "";
			string line = "";
			// Keeps only the non-blank lines, each ending in a newline, so that line indices match
			// the rows BuildList shows.
			if (File.Exists(sPath))
			{
				StreamReader objFile = new StreamReader(sPath, System.Text.Encoding.GetEncoding(1252));
				while (objFile.Peek() > -1)
				{
					line = objFile.ReadLine();
					if (line.Trim().Length > 0)
					{
						sRtn = sRtn + line + "\n";
					}
				}
				objFile.Close();
			}

			// Field order is alias, path, origin, final, MARC8, remote and engine, which BuildList
			// reads back in the same order. The path is saved as shown, so it is expanded rather
			// than holding {XSLT}. Example: Alias with /x/a.xsl, origin 1, final 0, MARC8 checked
			// and enabled, remote off and engine 2 gives Alias, /x/a.xsl, 1, 0, yes, no, 2 joined
			// by tabs.
			sline = txtAlias.StringValue + "\t" + txtXSLT.StringValue + "\t" + iorigin.ToString() + "\t" + ifinal.ToString() + "\t" + smarc8 + "\t" + sremote + "\t" + sEngine ;

			if (mod_int < 0){
				//Write to Data
				StreamWriter objs = new StreamWriter(sPath, true, System.Text.Encoding.GetEncoding(1252));
				objs.WriteLine(sline);
				objs.Close();
			}else{
				//Overwrite
				StreamWriter objs = new StreamWriter(sPath, false, System.Text.Encoding.GetEncoding(1252));
				// Splitting the newline-ended text leaves an empty last element, which is written
				// out as a blank line that BuildList skips. mod_int must be a valid index into
				// this array.
				String[] sLines = sRtn.Split('\n');
				sLines[mod_int] = sline;
				foreach (string s in sLines){
					objs.WriteLine(s);	
				}
				objs.Close();
			}
			// Needs objEditXMLFunctions to be set; it rereads the file into the list window.
			objEditXMLFunctions.BuildList();
			Close();
		}
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			// Ends any modal session on the shared application before closing the window.
			AppKit.NSApplication.SharedApplication.StopModal();
			Close();
		}
		private void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			// Replaces the path field with the dialog's result, which is filtered to xsl files or
			// any file.
			this.txtXSLT.StringValue = objHelper.OpenDialog(sender, "Open File", "", new string[] { "xsl", "*.*"}, true);
		}
		#endregion

		#region Override Methods
		#endregion

		#region Strongly typed properties
		/// <summary>
		/// Typed view of the controller's window as loaded from the frmEditXMLFunctions nib.
		/// </summary>
		public new frmEditXMLFunctions Window 
		{
			get 
			{ 
				return (frmEditXMLFunctions)base.Window; 
			} 
		}

		[Outlet]
		AppKit.NSButton ckMARC8 { get; set; }

		[Outlet]
		AppKit.NSButton ckRemote { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSMatrix rdEngine { get; set; }

		[Outlet]
		AppKit.NSMatrix rdFinal { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdFinalMARC { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdFinalMARCXML { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdFinalOther { get; set; }

		[Outlet]
		AppKit.NSMatrix rdOrigin { get; set; }

		[Outlet]
		AppKit.NSTextField txtAlias { get; set; }

		[Outlet]
		AppKit.NSTextField txtXSLT { get; set; }

		/// <summary>
		/// Disposes each outlet wrapper that is set and nulls its property, so later reads see
		/// null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (txtAlias != null) {
				txtAlias.Dispose ();
				txtAlias = null;
			}

			if (txtXSLT != null) {
				txtXSLT.Dispose ();
				txtXSLT = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (ckMARC8 != null) {
				ckMARC8.Dispose ();
				ckMARC8 = null;
			}

			if (ckRemote != null) {
				ckRemote.Dispose ();
				ckRemote = null;
			}

			if (rdOrigin != null) {
				rdOrigin.Dispose ();
				rdOrigin = null;
			}

			if (rdFinal != null) {
				rdFinal.Dispose ();
				rdFinal = null;
			}

			if (rdEngine != null) {
				rdEngine.Dispose ();
				rdEngine = null;
			}

			if (rdFinalMARC != null) {
				rdFinalMARC.Dispose ();
				rdFinalMARC = null;
			}

			if (rdFinalMARCXML != null) {
				rdFinalMARCXML.Dispose ();
				rdFinalMARCXML = null;
			}

			if (rdFinalOther != null) {
				rdFinalOther.Dispose ();
				rdFinalOther = null;
			}
		}
		#endregion
	}
}
