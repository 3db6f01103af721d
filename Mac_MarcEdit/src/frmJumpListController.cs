using System;
using System.Collections;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmJumpListController : NSWindowController
	{
		private frmMarcEditorController pCaller;
		private ArrayList penums;
		private TableController tblJumpList;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public ArrayList enums
		{
			get { return penums; }
			set { penums = value; }
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmJumpListController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmJumpListController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmJumpListController () : base ("frmJumpList")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmJumpList Window
		{
			get { return (frmJumpList)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			lstJumpList.Activated += LstJumpList_Activated;

			// One row a hit: the record number and the line found.
			tblJumpList = new TableController(lstJumpList);
			if (penums != null)
			{
				foreach (meedit60.meedit60.Find_Enum objEnum in penums)
				{
					tblJumpList.Add(new TObject(objEnum.record_number.ToString(), objEnum.found_line));
				}
			}

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		/// <summary>
		/// A hit chosen: the editor moves to its record.
		/// </summary>
		private void LstJumpList_Activated (object sender, EventArgs e)
		{
			if (lstJumpList.SelectedRow > -1 && pCaller != null)
			{
				meedit60.meedit60.Find_Enum objEnum = (meedit60.meedit60.Find_Enum)penums[(int)lstJumpList.SelectedRow];
				pCaller.JumpToRecord(objEnum.record_number);
			}
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}
