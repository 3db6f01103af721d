using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmBuildNewFieldController : NSWindowController
	{
		private frmMarcEditorController pCaller;
		private frmTaskEditorController pTEditor;
		private int pTaskIndex = -1;
		private bool pSuppressMessages = false;

		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}

		public frmTaskEditorController TaskEditor_Window
		{
			get { return pTEditor; }
			set { pTEditor = value; }
		}

		public int TaskIndex
		{
			get { return pTaskIndex; }
			set { pTaskIndex = value; }
		}

		public bool SuppressMessages
		{
			get { return pSuppressMessages; }
			set { pSuppressMessages = value; }
		}

		private bool pIsTask = false;

		/// <summary>
		/// Set in task-edit mode: Process then hands the task line back to the task editor.
		/// </summary>
		public bool IsTask
		{
			get { return pIsTask; }
			set { pIsTask = value; }
		}

		/// <summary>
		/// Fills the window from a BUILDNEWFIELD task (PATTERN, ESCAPEDATA, REPLACEDATA and, when
		/// present, ADDIFNOTPRESENT and ALWAYSADD); brun runs it on MarcEditor_Window at once.
		/// </summary>
		public void PopulateBuildNewFieldTask(Hashtable perms, bool brun)
		{
			SuppressMessages = true;
			if (perms.ContainsKey("PATTERN"))
				txtPattern.StringValue = (string)perms["PATTERN"];
			ckEscapeData.State = IsOn(perms, "ESCAPEDATA");
			ckReplaceData.State = IsOn(perms, "REPLACEDATA");
			ckAddIfNotPresent.State = IsOn(perms, "ADDIFNOTPRESENT");
			ckAlwaysAdd.State = IsOn(perms, "ALWAYSADD");

			// brun runs the task at once with the window hidden. Otherwise the window opens in
			// edit mode, where Process saves a task line instead of running.
			if (brun)
			{
				Window.IsVisible = false;
				BuildField();
				Close();
			}
			else
			{
				IsTask = true;
				this.Window.Title = "Task Edit: Build New Field Task";
				this.Window.Center();
				this.Window.IsVisible = true;
			}
		}

		private NSCellStateValue IsOn(Hashtable perms, string sKey)
		{
			if (perms.ContainsKey(sKey))
			{
				string sValue = ((string)perms[sKey]).Trim().ToLower();
				if (sValue == "true" || sValue == "1")
					return NSCellStateValue.On;
			}
			return NSCellStateValue.Off;
		}

		private string Flag(NSButton objCheck)
		{
			return (objCheck.State == NSCellStateValue.On ? "true" : "false");
		}

		/// <summary>
		/// The pattern is a field in mnemonic form, for example "=099  \\$a{050$a} {100$a}":
		/// each {TAG} is replaced by the data of the record's first TAG field (after the
		/// indicators for a data field) and each {TAG$x} by its first subfield x. ESCAPEDATA drops
		/// the ending punctuation (" /:;,=.") from the data taken in; REPLACEDATA removes the
		/// record's fields of the new tag before adding; ADDIFNOTPRESENT adds only to records
		/// without that tag; ALWAYSADD adds even when a named field is missing (its part left
		/// empty), otherwise such a record is skipped. The new field goes after the fields whose
		/// tags sort at or before it.
		/// </summary>
		private void BuildField()
		{
			helpers h = new helpers();
			string sPattern = txtPattern.StringValue.Trim();

			if (sPattern.Length == 0)
			{
				h.MessageBox(this, "A field pattern must be defined.", "User Input Error");
				return;
			}
			if (!sPattern.StartsWith("="))
				sPattern = "=" + sPattern;
			if (sPattern.Length < 4)
			{
				h.MessageBox(this, "The field pattern must start with a tag.", "User Input Error");
				return;
			}

			if (IsTask)
			{
				string task = "BUILDNEWFIELD\t" + txtPattern.StringValue + "\t" + Flag(ckEscapeData) + "\t" + Flag(ckReplaceData) + "\t" + Flag(ckAddIfNotPresent) + "\t" + Flag(ckAlwaysAdd);
				TaskEditor_Window.SetTask(task, TaskIndex);
				Close();
				return;
			}

			string sTag = sPattern.Substring(1, 3).ToUpper();
			string sTempFile = h.GenerateTempFile();
			string sOutFile = h.GenerateTempFile();
			MarcEditor_Window.SaveFile(sTempFile, false, false, false);

			int i = 0;
			StreamReader sr = new StreamReader(sTempFile, MarcEditor_Window.EditorEncoding);
			StreamWriter sw = new StreamWriter(sOutFile, false, MarcEditor_Window.EditorEncoding);
			List<string> record = new List<string>();
			while (true)
			{
				string sLine = sr.ReadLine();
				if (sLine == null || sLine.Trim().Length == 0)
				{
					if (record.Count > 0)
					{
						if (AddToRecord(record, sPattern, sTag))
							i++;
						foreach (string sField in record)
							sw.WriteLine(sField);
						sw.WriteLine();
						record.Clear();
					}
					if (sLine == null)
						break;
					continue;
				}
				record.Add(sLine);
			}
			sr.Close();
			sw.Close();

			if (i > 0)
			{
				h.SetSpecialUndo(MarcEditor_Window, i, sTempFile, sOutFile);
			}
			else
			{
				File.Delete(sOutFile);
				File.Delete(sTempFile);
			}

			if (!SuppressMessages)
			{
				h.MessageBox(this, i.ToString() + " fields were added.", "Build New Field");
			}
			else
			{
				MarcEditor_Window.TaskStatusMessage += "Build New Field Results:\n" +
					"Pattern: " + txtPattern.StringValue + "\n" +
					"Results: " + i.ToString() + " fields were added.\n\n";
			}
		}

		private bool AddToRecord(List<string> record, string sPattern, string sTag)
		{
			bool bMissing = false;
			string sNewField = Regex.Replace(sPattern, @"\{([0-9A-Za-z]{3})(\$([0-9a-z]))?\}", delegate (Match m)
			{
				string sData = FieldData(record, m.Groups[1].Value, m.Groups[3].Value);
				if (sData == null)
				{
					bMissing = true;
					return "";
				}
				if (ckEscapeData.State == NSCellStateValue.On)
					sData = sData.TrimEnd(' ', '/', ':', ';', ',', '=', '.');
				return sData;
			});

			if (bMissing && ckAlwaysAdd.State == NSCellStateValue.Off)
				return false;

			bool bHasTag = record.Exists(f => FieldTag(f) == sTag);
			if (bHasTag && ckAddIfNotPresent.State == NSCellStateValue.On)
				return false;
			if (ckReplaceData.State == NSCellStateValue.On)
				record.RemoveAll(f => FieldTag(f) == sTag);

			int iPos = record.Count;
			for (int f = 0; f < record.Count; f++)
			{
				string sFieldTag = FieldTag(record[f]);
				if (sFieldTag != "LDR" && string.CompareOrdinal(sFieldTag, sTag) > 0)
				{
					iPos = f;
					break;
				}
			}
			record.Insert(iPos, sNewField);
			return true;
		}

		private string FieldTag(string sField)
		{
			if (sField.Length < 4 || !sField.StartsWith("="))
				return "";
			return sField.Substring(1, 3).ToUpper();
		}

		/// <summary>
		/// The data of the record's first field of sTag: a control field whole, a data field after
		/// its indicators, or with sSubfield its first such subfield; null when there is none.
		/// </summary>
		private string FieldData(List<string> record, string sTag, string sSubfield)
		{
			foreach (string sField in record)
			{
				if (FieldTag(sField) != sTag.ToUpper())
					continue;
				string sData = (sField.Length > 6 ? sField.Substring(6) : "");
				if (sSubfield == "")
				{
					if (sData.Length > 2 && sData[2] == '$')
						return sData.Substring(2);
					return sData;
				}
				foreach (string sPart in sData.Split('$'))
				{
					if (sPart.Length > 0 && sPart.Substring(0, 1) == sSubfield)
					{
						return sPart.Substring(1);
					}
				}
			}
			return null;
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmBuildNewFieldController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmBuildNewFieldController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmBuildNewFieldController () : base ("frmBuildNewField")
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmBuildNewField Window
		{
			get { return (frmBuildNewField)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			cmdClose.Activated += CmdClose_Activated;
			cmdProcess.Activated += CmdProcess_Activated;

			helpers h = new helpers();
			h.SizeLabels(this.Window, null);
		}

		private void CmdProcess_Activated (object sender, EventArgs e)
		{
			BuildField ();
		}

		private void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close ();
		}
	}
}
