/*
 * Shows the saved XSLT functions from function_list.dat as a one-column table and lets the user
 * add, modify or delete them. BuildList parses each non-blank line into a helpers.xml_funct kept
 * in xmllist and adds its name to the table through TableController. This keeps list index, table
 * row and non-blank line number aligned. Add and Modify open frmEditXMLFunctionsController, which
 * writes the file and calls BuildList back; Delete removes the row and rewrites the whole file
 * from xmllist. TObject holds up to ten string cells per row, and TableController serves them to
 * an NSTableView by column identifier.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Foundation;
using AppKit;
using System.Collections.Generic;

namespace Mac_MarcEdit
{
	[Register ("frmXMLFunctionsController")]
	public class frmXMLFunctionsController : AppKit.NSWindowController
	{
		#region Private Variables
		
		/// <summary>
		/// Data source for lstTable; it is created in AwakeFromNib and BuildList needs it.
		/// </summary>
		private TableController tableController;
		/// <summary>
		/// Owning window, which is told to rebuild its own list when this one closes; it may be
		/// null.
		/// </summary>
		internal MarcToolsController objParent;

		#endregion

		#region Collections
		/// <summary>
		/// Parsed entries in file order; index i is table row i and also the i-th non-blank line of
		/// the file.
		/// </summary>
		ArrayList xmllist = new ArrayList();
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public frmXMLFunctionsController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmXMLFunctionsController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmXMLFunctionsController () : base ("frmXMLFunctions")
		{
		}
		#endregion

		#region Actions
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Must exist before the BuildList call below, which clears and fills it.
			tableController = new TableController(this.lstTable);
			this.cmdClose.Activated += new EventHandler (this.CmdClose_Activated);
			this.cmdADd.Activated += new EventHandler (this.CmdADd_Activated);
			this.cmdDelete.Activated += new EventHandler (this.CmdDelete_Activated);
			this.cmdModify.Activated += new EventHandler (this.CmdModify_Activated);
			helpers objHelper = new helpers();
			objHelper.SizeLabels(this.Window, null);
			BuildList();
		}

		private void CmdModify_Activated(object sender, EventArgs e)
		{
			if (this.lstTable.SelectedRow > -1){
				// Passes the selected entry and its row so the editor overwrites that same line;
				// the back-reference lets the editor refresh this list after saving.
				frmEditXMLFunctionsController mywindow = new frmEditXMLFunctionsController(xmllist[(int)this.lstTable.SelectedRow]);
				mywindow.mod_int = (int)this.lstTable.SelectedRow;
				mywindow.objEditXMLFunctions = this;
				mywindow.Window.Center();
				mywindow.ShowWindow(this);
			}else{
				helpers objHelper = new helpers();
				objHelper.MessageBox(this, "No item has been selected for edit.", "Modify Error", false, false);
			}
		}

		private void CmdDelete_Activated(object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			

			// With no row selected nothing is removed, but the file is still rewritten and the
			// list reloaded.
			if( this.lstTable.SelectedRow > -1)
			{
				int pos = (int)this.lstTable.SelectedRow;
				// The table and xmllist drop the same index so they stay aligned.
				tableController.DeleteItem(pos);
				xmllist.RemoveAt(pos);
			}

			//Write to Data
			StreamWriter objs = new StreamWriter(objHelper.ConfigPath() + "function_list.dat", false, System.Text.Encoding.GetEncoding(1252));
			foreach (helpers.xml_funct func in xmllist)
			{
				objs.WriteLine(func.sname + "\t" + func.spath + "\t" + ((int)func.start).ToString()+ "\t" + ((int)func.end).ToString() + "\t" + func.toMarc8 + "\t" + func.getRemote + "\t" + func.lEngine.ToString());
			}
			objs.Close();
			BuildList();
		}

		private void CmdADd_Activated(object sender, EventArgs e)
		{
			// An mod_int of -1 makes the editor append its entry as a new line.
			frmEditXMLFunctionsController mywindow = new frmEditXMLFunctionsController();
			mywindow.objEditXMLFunctions = this;
			mywindow.mod_int = -1;
			mywindow.Window.Center();
			mywindow.ShowWindow(this);
			helpers objHelper = new helpers();

		}
		
		/// <summary>
		/// Refreshes the owner's list before the window closes, so changes made here show there
		/// too.
		/// </summary>
		public override void Close()
		{
			if (objParent != null){
				objParent.BuildList();
			}
			base.Close();
		}
		/// <summary>
		/// Reloads xmllist and the table from function_list.dat in code page 1252; with no file,
		/// both end empty. Blank lines are skipped and are not counted.
		/// </summary>
		internal void BuildList()
		{
			helpers objHelper = new helpers();
			// Seven slots, one per field, made afresh for each line; missing trailing fields stay
			// null.
			String[] sarr = new String[7];
			String sPath = objHelper.ConfigPath() + "function_list.dat";
			String sline = String.Empty;
			int i = 0;
			helpers.xml_funct objFunct = new helpers.xml_funct();

			xmllist.Clear();
			tableController.ClearItems();
			if (File.Exists(sPath))
			{
				StreamReader objFile = new StreamReader(sPath, System.Text.Encoding.GetEncoding(1252));
				while (objFile.Peek() > -1)
				{
					sline = objFile.ReadLine();
					if (sline.Trim().Length > 0){
						sarr = new String[7];
						// A line with more than seven tab-separated fields does not fit the array,
						// and CopyTo throws.
						sline.Split('\t').CopyTo(sarr, 0);
						objFunct.sname = sarr[0];
						// A line needs at least a name and a path; {XSLT} is expanded with the
						// folder's trailing separator removed.
						objFunct.spath = sarr[1].Replace("{XSLT}", objHelper.XSLTPath().TrimEnd(new []{ Path.DirectorySeparatorChar}));
						// Origin and final are stored as xml_type numbers; a missing field
						// converts from null to 0.
						objFunct.start = ((helpers.xml_type)Convert.ToInt32(sarr[2]));
						objFunct.end = ((helpers.xml_type)Convert.ToInt32(sarr[3]));
						// Short lines get defaults: no MARC8 or remote flag, and engine 0.
						if (sarr[4] == null){
							sarr[4] = String.Empty;
						}
						if (sarr[5] == null){
							sarr[5] = String.Empty;
						}
						if (sarr[6] == null){
							sarr[6] = "0";
						}
						objFunct.toMarc8 = sarr[4];
						objFunct.getRemote = sarr[5];
						objFunct.lEngine = Convert.ToInt32(sarr[6]);
						xmllist.Add(objFunct);
						// The table shows only the name, in column1.
						tableController.Add(new TObject(objFunct.sname));
						i++;
					}
				}
				objFile.Close();
			}
		}
		private void CmdClose_Activated(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

		#region Override Methods

		#endregion

		#region Strongly typed properties
		/// <summary>
		/// Typed view of the window loaded from the frmXMLFunctions nib.
		/// </summary>
		public new frmXMLFunctions Window 
		{
			get 
			{ 
				return (frmXMLFunctions)base.Window; 
			} 
		}

		[Outlet]
		AppKit.NSButton cmdADd { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdDelete { get; set; }

		[Outlet]
		AppKit.NSButton cmdModify { get; set; }

		[Outlet]
		AppKit.NSScrollView listContainer { get; set; }

		[Outlet]
		AppKit.NSTableView lstTable { get; set; }

		[Outlet]
		AppKit.NSTableCellView lstTableCell { get; set; }

		/// <summary>
		/// Disposes each outlet wrapper that is set and nulls its property.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdADd != null) {
				cmdADd.Dispose ();
				cmdADd = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdDelete != null) {
				cmdDelete.Dispose ();
				cmdDelete = null;
			}

			if (cmdModify != null) {
				cmdModify.Dispose ();
				cmdModify = null;
			}

			if (listContainer != null) {
				listContainer.Dispose ();
				listContainer = null;
			}

			if (lstTable != null) {
				lstTable.Dispose ();
				lstTable = null;
			}

			if (lstTableCell != null) {
				lstTableCell.Dispose ();
				lstTableCell = null;
			}
		}
		#endregion
	}

	/// <summary>
	/// One table row of up to ten string cells; constructor arguments that are left out become
	/// empty strings rather than null.
	/// </summary>
	public class TObject
	{
		public string column1 { get; set; }
		public string column2 { get; set; }
		public string column3 { get; set; }
		public string column4 { get; set; }
		public string column5 { get; set; }
		public string column6 { get; set; }
		public string column7 { get; set; }
		public string column8 { get; set; }
		public string column9 { get; set; }
		public string column10 { get; set; }

		public TObject (string pcolumn1 = "", string pcolumn2 = "", string pcolumn3 = "", string pcolumn4 = "", string pcolumn5 = "", string pcolumn6 = "", string pcolumn7 = "", string pcolumn8 = "", string pcolumn9 = "", string pcolumn10 = "") {
			this.column1 = pcolumn1;
			this.column2 = pcolumn2;
			this.column3 = pcolumn3;
			this.column4 = pcolumn4;
			this.column5 = pcolumn5;
			this.column6 = pcolumn6;
			this.column7 = pcolumn7;
			this.column8 = pcolumn8;
			this.column9 = pcolumn9;
			this.column10 = pcolumn10;
		}
	}
	
	/// <summary>
	/// Data source that keeps TObject rows in a list and hands cells to the table by column
	/// identifier. It sets itself as the table's data source when created, and every change reloads
	/// the table.
	/// </summary>
	public class TableController : AppKit.NSTableViewDataSource 
	{
		private AppKit.NSTableView tableView;
		private IList<TObject> objList;
		
		public TableController(AppKit.NSTableView tableView) {
			this.tableView = tableView;
			objList = new List<TObject>();
			this.tableView.DataSource = this;
		}

		public void Add(TObject data) {
			objList.Add(data);
			ReloadData();
		}
		public void Insert(TObject data, int index) {
			objList.Insert(index, data);
			ReloadData();
		}
		public void ReloadData() {
			this.tableView.ReloadData();
		}
		public void DeleteItem(int i){
			this.objList.RemoveAt(i);
			ReloadData();
		}
		public void ClearItems(){
			this.objList.Clear();
			ReloadData();
		}
		/// <summary>
		/// Clears the rows and tries to remove the columns identified as column followed by the
		/// loop index; any exception from finding or removing a column is ignored.
		/// </summary>
		public void ClearAllData(NSTableView tableview) {
			objList.Clear();
			for (int i = 0; i < tableview.ColumnCount; i++){
				try{
					tableview.RemoveColumn(tableview.FindTableColumn(new NSString("column" + i.ToString())));
				}catch{
				}
			}
			ReloadData();
		}
		/// <summary>
		/// Both overloads report the count of the list, not a count taken from the table itself.
		/// </summary>
		public nint GetRowCount() {
			return GetRowCount(tableView);
		}
		public override nint GetRowCount(NSTableView tableView) {
			return (nint)objList.Count;
		}
		/// <summary>
		/// Returns false when no table is attached or when the row is not selected.
		/// </summary>
		public bool IsSelected (nint irow) {
			bool blnReturn = false;
			
			if (this.tableView != null){
				if (this.tableView.IsRowSelected(irow)){
					blnReturn = true;
				}
			}
			return blnReturn;
		}

		/// <summary>
		/// A col of 0 to 9 reads column1 to column10, so GetItem(2, 0) returns column1 of row 2;
		/// any other col falls back to column1. A row out of range throws from the list.
		/// </summary>
		public string GetItem(int i, int col)
		{
			string sReturnValue = "";
			switch (col){
			case 0:
				sReturnValue = objList[i].column1;
					break;
			case 1:
				sReturnValue = objList[i].column2;
					break;
			case 2:
				sReturnValue = objList[i].column3;
					break;
			case 3:
				sReturnValue = objList[i].column4;
					break;
			case 4:
				sReturnValue = objList[i].column5;
					break;
			case 5:
				sReturnValue = objList[i].column6;
					break;
			case 6:
				sReturnValue = objList[i].column7;
					break;
			case 7:
				sReturnValue = objList[i].column8;
					break;
			case 8:
				sReturnValue = objList[i].column9;
					break;
			case 9:
				sReturnValue = objList[i].column10;
					break;
			default:
				sReturnValue = objList[i].column1;
					break;
			}
			return sReturnValue;
		}
		public TObject GetRow(int row)
		{
			return objList[row];
		}
		/// <summary>
		/// Uses the same column mapping as GetItem, but an unknown col changes nothing; the table
		/// reloads either way.
		/// </summary>
		public void SetItem(string s, int i, int col)
		{
			switch (col){
			case 0:
				objList[i].column1 = s;
					break;
			case 1:
				objList[i].column2 = s;
					break;
			case 2:
				objList[i].column3 = s;
					break;
			case 3:
				objList[i].column4 = s;
					break;
			case 4:
				objList[i].column5 = s;
					break;
			case 5:
				objList[i].column6 = s;
					break;
			case 6:
				objList[i].column7 = s;
					break;
			case 7:
				objList[i].column8 = s;
					break;
			case 8:
				objList[i].column9 = s;
					break;
			case 9:
				objList[i].column10 = s;
					break;
			}
			ReloadData();
		}
		
		public void SetItem(TObject objt, int i)
		{
			objList[i] = objt;
			ReloadData();
		}

		/// <summary>
		/// Answers the table's cell requests. A column's identifier in the nib must be column1 to
		/// column10 for data to show; any other identifier gives an empty cell.
		/// </summary>
		public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) 
		{
			if (tableColumn.Identifier == "column1"){
				return new NSString(objList[(int)row].column1);
			}else if (tableColumn.Identifier == "column2"){
				return new NSString(objList[(int)row].column2);
			}else if (tableColumn.Identifier == "column3"){
				return new NSString(objList[(int)row].column3);
			}else if (tableColumn.Identifier == "column4"){
				return new NSString(objList[(int)row].column4);
			}else if (tableColumn.Identifier == "column5"){
				return new NSString(objList[(int)row].column5);
			}else if (tableColumn.Identifier == "column6"){
				return new NSString(objList[(int)row].column6);
			}else if (tableColumn.Identifier == "column7"){
				return new NSString(objList[(int)row].column7);
			}else if (tableColumn.Identifier == "column8"){
				return new NSString(objList[(int)row].column8);
			}else if (tableColumn.Identifier == "column9"){
				return new NSString(objList[(int)row].column9);
			}else if (tableColumn.Identifier == "column10"){
				return new NSString(objList[(int)row].column10);
			}else{
				return new NSString("");
			}
		}
	}
}
