using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmFixedElementsController : NSWindowController
	{
		public enum ActionItems
		{
			Book,
			Sound,
			Visual,
			Score,
			Serial,
			ER,
			Map,
			Mixed,
			Edit
		}

		private frmMarcEditorController pCaller;
		private string pField = "";
		private ActionItems pType = ActionItems.Book;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public string gfield
		{
			get { return pField; }
			set { pField = value; }
		}

		/// <summary>
		/// Fills the window with the fixed-length data of fieldLine, or with the blank template of
		/// the material type when fieldLine is empty; ldr is the record's leader.
		/// </summary>
		public void LoadData(string fieldLine, ActionItems type, string ldr)
		{
			pType = type;
			string sData = "";
			if (string.IsNullOrEmpty(fieldLine) == false)
			{
				// The line as the editor holds it: "=008  " and then the data.
				sData = fieldLine.TrimEnd(new char[] { '\r', '\n' });
				if (sData.Length > 6)
					sData = sData.Substring(6);
				else
					sData = "";
			}
			else
			{
				// A blank template: the 008 starts with the date entered (yymmdd), an 006 with
				// the form of material of the chosen type.
				if (pField == "008")
					sData = DateTime.Now.ToString("yyMMdd");
				else if (pField == "006")
					sData = FormOfMaterial(type);
			}
			if (FieldLength() > 0)
				sData = sData.PadRight(FieldLength(), '\\');

			string sType = "";
			if (type != ActionItems.Edit)
				sType = type.ToString();
			else if (pField == "006" && sData.Length > 0)
				sType = TypeFromCode(sData[0], ' ');
			else if (pField == "008" && ldr != null && ldr.Length > 7)
				sType = TypeFromCode(ldr[6], ldr[7]);
			lbField.StringValue = pField + (sType.Length > 0 ? " (" + sType + ")" : "");
			txtFixedData.StringValue = sData;
		}

		/// <summary>
		/// 008 holds 40 characters, 006 18; other fields keep the length they have.
		/// </summary>
		private int FieldLength()
		{
			if (pField == "008")
				return 40;
			if (pField == "006")
				return 18;
			return 0;
		}

		private string FormOfMaterial(ActionItems type)
		{
			switch (type)
			{
				case ActionItems.Sound:
					return "j";
				case ActionItems.Visual:
					return "g";
				case ActionItems.Score:
					return "c";
				case ActionItems.Serial:
					return "s";
				case ActionItems.ER:
					return "m";
				case ActionItems.Map:
					return "e";
				case ActionItems.Mixed:
					return "p";
				default:
					return "a";
			}
		}

		/// <summary>
		/// The material type named by a type of record (leader/06 or 006/00) and, for books and
		/// serials, the bibliographic level (leader/07).
		/// </summary>
		private string TypeFromCode(char cType, char cLevel)
		{
			switch (cType)
			{
				case 'a':
				case 't':
					if ("bis".IndexOf(cLevel) > -1)
						return ActionItems.Serial.ToString();
					return ActionItems.Book.ToString();
				case 's':
					return ActionItems.Serial.ToString();
				case 'c':
				case 'd':
					return ActionItems.Score.ToString();
				case 'e':
				case 'f':
					return ActionItems.Map.ToString();
				case 'i':
				case 'j':
					return ActionItems.Sound.ToString();
				case 'g':
				case 'k':
				case 'o':
				case 'r':
					return ActionItems.Visual.ToString();
				case 'm':
					return ActionItems.ER.ToString();
				case 'p':
					return ActionItems.Mixed.ToString();
			}
			return "";
		}

		/// <summary>
		/// Writes the field into the editor: the edited line is replaced, or the new field goes
		/// into the record at the caret, before its first field with a higher tag.
		/// </summary>
		private void CmdSave_Activated (object sender, EventArgs e)
		{
			helpers objHelper = new helpers();
			string sData = txtFixedData.StringValue.Replace(' ', '\\');
			if (FieldLength() > 0)
				sData = sData.PadRight(FieldLength(), '\\');
			string sNewLine = "=" + pField + "  " + sData;

			NSTextView objEdit = pCaller.EditForm;
			string sText = objEdit.Value;
			int iPos = (int)objEdit.SelectedRange.Location;
			if (iPos > sText.Length)
				iPos = sText.Length;
			string[] arrLines = sText.Split('\n');
			int iLine = 0;
			for (int i = 0; i < iPos; i++)
			{
				if (sText[i] == '\n')
					iLine++;
			}

			if (pType == ActionItems.Edit)
			{
				if (arrLines[iLine].StartsWith("=" + pField) == false)
				{
					objHelper.MessageBox(this, "The field being edited is no longer at the cursor in the MarcEditor.", "Fixed Field Edit Error", false, false);
					return;
				}
				arrLines[iLine] = sNewLine;
			}
			else
			{
				// The record is the block of non-blank lines around the caret.
				if (arrLines[iLine].Trim().Length == 0 && iLine > 0)
					iLine--;
				while (iLine > 0 && arrLines[iLine - 1].Trim().Length > 0)
					iLine--;
				int iInsert = iLine;
				while (iInsert < arrLines.Length && arrLines[iInsert].Trim().Length > 0)
				{
					string sTag = arrLines[iInsert].Length >= 4 ? arrLines[iInsert].Substring(1, 3) : "";
					if (arrLines[iInsert].StartsWith("=") && objHelper.IsNumeric(sTag, "") && string.CompareOrdinal(sTag, pField) > 0)
						break;
					iInsert++;
				}
				System.Collections.Generic.List<string> lLines = new System.Collections.Generic.List<string>(arrLines);
				lLines.Insert(iInsert, sNewLine);
				arrLines = lLines.ToArray();
				iLine = iInsert;
			}

			int iCaret = 0;
			for (int i = 0; i < iLine; i++)
				iCaret += arrLines[i].Length + 1;
			objEdit.Value = String.Join("\n", arrLines);
			objEdit.SetSelectedRange(new NSRange(iCaret, 0));
			pCaller.txt_change = true;
			this.Close();
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmFixedElementsController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFixedElementsController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmFixedElementsController () : base ("frmFixedElements")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmFixedElements Window
		{
			get { return (frmFixedElements)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			cmdSave.Activated += CmdSave_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}
