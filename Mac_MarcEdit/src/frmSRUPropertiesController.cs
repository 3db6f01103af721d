/*
 * Edits one SRU service entry in the batch settings file, addressed by an XPath of the form
 * service[@id='N']. LoadRecord reads an entry into the fields and maps stored codes onto combo
 * indices. CmdSave_Activated maps those indices back to codes and writes every field under pid.
 * The custom search profile is a "key=value;key=value" string. SetCustom builds it from the seven
 * field boxes, and LoadCustomProfile splits it back into them. After saving, whichever parent
 * controller reference is set is told to refresh.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    public partial class frmSRUPropertiesController : AppKit.NSWindowController
    {
		/// <summary>
		/// Target file for saves; AwakeFromNib replaces a blank value with MEBatchPath, while
		/// LoadRecord always reads from MEBatchPath.
		/// </summary>
		public string Path { get { return ppath; } set { ppath = value; } }
		private string ppath = "";
		internal int pid = -99;

		public frmSRUPropertiesController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmSRUPropertiesController (NSCoder coder) : base (coder)
		{
		}

		public frmSRUPropertiesController () : base ("frmSRUProperties")
		{
		}

		/// <summary>
		/// Parent windows to refresh after saving; pHostController takes precedence, and
		/// pManageHost is reloaded only when it is null. pPreferences is not used by the code in
		/// this class.
		/// </summary>
		internal frmZ3950Controller pHostController;
		internal frmZ3950ManageDatabasesController pManageHost;
		internal frmPreferencesController pPreferences;

		public override void AwakeFromNib()
		{
			helpers ohelpers = new helpers();
			ohelpers.SizeLabels(Window);
			base.AwakeFromNib();
			cmdClose.Activated += CmdClose_Activated;
			cmdProfileHelp.Activated += CmdProfileHelp_Activated;
			cmbProfile.Activated += CmbProfile_Activated;
			cmdSave.Activated += CmdSave_Activated;
			cmbSchema.Activated += CmbSchema_Activated;
			// The items the nib held.
			foreach (string sItem in new string[] { "MARCXML", "MODS", "Dublin Core" })
				cmbSchema.Add(NSObject.FromObject(sItem));
			// The order of these items must match the index switches in CmdSave_Activated and
			// LoadRecord: schema 0 to 2 and profile 0 to 3.
			foreach (string sItem in new string[] { "Bath", "Dublin Core", "SRW", "Custom" })
				cmbProfile.Add(NSObject.FromObject(sItem));
			foreach (string sItem in new string[] { "1.1", "1.2", "2.0" })
				cmbVersion.Add(NSObject.FromObject(sItem));
			if (Path.Trim().Length == 0)
			{
				Path = ohelpers.MEBatchPath();
			}
		}

		/// <summary>
		/// Shows the show checkbox only for MARCXML-style schemas, including any name containing
		/// "marcxml" or "marc21xml", such as a typed-in "UNIMARCXML". For any other schema the box
		/// is unchecked before hiding, so a hidden box can never save "show" as "yes".
		/// </summary>
		private void CmbSchema_Activated(object sender, EventArgs e)
		{
			string sSchema = cmbSchema.StringValue.ToLower();
			if (sSchema == "marcxml" || sSchema == "marc21xml" || sSchema == "unimarcxml" || sSchema == "unimarc21xml")
			{
				ckShow.Hidden = false;
			}
			else if (cmbSchema.StringValue.ToLower().IndexOf("marcxml") > -1 || cmbSchema.StringValue.ToLower().IndexOf("marc21xml") > -1)
			{
				ckShow.Hidden = false;
			}
			else {
				ckShow.State = NSCellStateValue.Off;
				ckShow.Hidden = true;
			}
		}

		private void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers ohelpers = new helpers();
			// SetCustom must run before the profile switch below, which copies txtCustomProfile
			// into search_syntax.
			if (cmbProfile.StringValue.ToLower() == "custom")
			{
				SetCustom();
			}

			string sValue = "";

			// Each field is written as a separate call under the same service node; "type" is
			// always stored as "sru".
			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "name", txtName.StringValue);
			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "type", "sru");
			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "host", txtURL.StringValue);
			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "structure", cmbVersion.StringValue);
			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "addedparams", txtAdditionalParams.StringValue);
			if (ckShow.State == NSCellStateValue.On)
			{
				cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "show", "yes");
			}
			else {
				cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "show", "no");
			}

			// Listed schemas are stored as short codes; a typed-in value has no selected index and
			// is stored verbatim, which LoadRecord's default case restores as text.
			switch(cmbSchema.SelectedIndex)
			{
				case 0:
					sValue = "marcxml";
					break;
				case 1:
					sValue = "mods";
					break;
				case 2:
					sValue = "dc";
					break;

				default:
					sValue = cmbSchema.StringValue;
					break;
			}

			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "syntax", sValue);

			// Index 3 is the custom profile, so SetCustom must already have filled
			// txtCustomProfile; an unknown index is saved as the custom profile when the text
			// reads Custom, and otherwise falls back to "dublin core".
			switch(cmbProfile.SelectedIndex)
			{
				case 0:
					sValue = "bath";
					break;
				case 1:
					sValue = "dublin core";
					break;
				case 2:
					sValue = "srw";
					break;
				case 3:
					sValue = txtCustomProfile.StringValue;
					break;

				default:
					if (cmbProfile.StringValue.ToLower() == "custom")
					{
						sValue = txtCustomProfile.StringValue;
					}
					else {
						sValue = "dublin core";
					}
					break;
			}

			cxmlini.BatchSaveSettings(Path, "service[@id='" + this.pid.ToString() + "']", "search_syntax", sValue);

			// Refreshes the parent that opened this window before closing.
			if (this.pHostController != null)
				this.pHostController.LoadDefault("current_id", "");
			else if (this.pManageHost != null)
				this.pManageHost.Reload();

			this.Close();
		}

		private void CmdClose_Activated(object sender, EventArgs e)
		{
			this.Close();
		}

		private void CmdProfileHelp_Activated(object sender, EventArgs e)
		{
			helpers.ShellOpen("http://help.example/configuring-an-sru-server");
		}

		private void CmbProfile_Activated(object sender, EventArgs e)
		{
			bool boolEnabled = false;
			if (cmbProfile.StringValue.ToLower() == "custom")
			{
				boolEnabled = true;
			}

			IsCustomEnabled(boolEnabled);
		}

		/// <summary>
		/// The combo text overrides the argument: when it reads "Custom", the seven fields are
		/// enabled even if false was passed.
		/// </summary>
		private void IsCustomEnabled(bool bShow = false)
		{
			if (cmbProfile.StringValue.ToLower() == "custom")
			{
				bShow = true;
			}
			txtTitle.Enabled = bShow;
			txtAuthor.Enabled = bShow;
			txtISSN.Enabled = bShow;
			txtISBN.Enabled = bShow;
			txtSubject.Enabled = bShow;
			txtKeyword.Enabled = bShow;
			txtRecNumber.Enabled = bShow;
		}

		/// <summary>
		/// Joins the non-blank fields in a fixed order: title, author, subject, isbn, issn,
		/// keyword, record number. For example, title "dc.title" and author "dc.creator" give
		/// "title=dc.title;author=dc.creator;", which is trimmed to
		/// "title=dc.title;author=dc.creator". Values are stored untrimmed.
		/// </summary>
		private void SetCustom()
		{
			string sValue = "";
			if (txtTitle.StringValue.Trim().Length > 0)
			{
				sValue = "title=" + txtTitle.StringValue + ";";
			}

			if (txtAuthor.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "author=" + txtAuthor.StringValue + ";";
			}

			if (txtSubject.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "subject=" + txtSubject.StringValue + ";";
			}

			if (txtISBN.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "isbn=" + txtISBN.StringValue + ";";
			}

			if (txtISSN.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "issn=" + txtISSN.StringValue + ";";
			}

			if (txtKeyword.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "keyword=" + txtKeyword.StringValue + ";";
			}

			if (txtRecNumber.StringValue.Trim().Length > 0)
			{
				sValue = sValue + "record number=" + txtRecNumber.StringValue + ";";
			}

			// TrimEnd strips trailing semicolons and spaces, including spaces at the end of the
			// last value; all blank fields leave an empty string.
			txtCustomProfile.StringValue = sValue.TrimEnd("; ".ToCharArray());
		}

		/// <summary>
		/// Fills the form from the service entry with this id, using each literal as the default
		/// when a key is missing.
		/// </summary>
		public void LoadRecord(string sid)
		{
			helpers ohelpers = new helpers();
			// A non-numeric sid leaves pid unchanged, although the reads below still use sid.
			if (ohelpers.IsNumeric(sid))
			{
				pid = Convert.ToInt32(sid);
			}

			string sValue = "";

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "name", "", ref sValue);
			txtName.StringValue = sValue;

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "host", "", ref sValue);
			txtURL.StringValue = sValue;

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "structure", "1.1", ref sValue);
			cmbVersion.StringValue = sValue;

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "addedparams", "", ref sValue);
			txtAdditionalParams.StringValue = sValue;

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "syntax", "MARCXML", ref sValue);
			// Reverses the save mapping; "dc" and "dublin core" both select index 2, and an
			// unknown code is shown as typed text.
			switch(sValue.ToLower())
			{
				case "marcxml":
					cmbSchema.SelectItem(0);
					break;
				case "mods":
					cmbSchema.SelectItem(1);
					break;
				case "dc":
				case "dublin core":
					cmbSchema.SelectItem(2);
					break;

				default:
					cmbSchema.StringValue = sValue;
					break;
			}

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "search_syntax", "dublin core", ref sValue);
			switch(sValue.ToLower())
			{
				case "bath":
					cmbProfile.SelectItem(0);
					break;
				case "dublin core":
					cmbProfile.SelectItem(1);
					break;
				case "srw":
					cmbProfile.SelectItem(2);
					break;

				default:
					// A value containing ';' is treated as a custom profile string; anything else
					// unrecognised falls back to Dublin Core.
					if (sValue.IndexOf(";") > -1)
					{
						cmbProfile.StringValue = "Custom";
						IsCustomEnabled(true);
						txtCustomProfile.StringValue = sValue;
						LoadCustomProfile(sValue);
					}
					else {
						cmbProfile.SelectItem(1);
					}
					break;
			}

			cxmlini.BatchGetSettings(ohelpers.MEBatchPath(), "service[@id='" + sid + "']", "show", "no", ref sValue);
			// Only the exact string "no" unchecks the box; any other stored value checks it.
			if (sValue == "no")
			{
				ckShow.State = NSCellStateValue.Off;
			}
			else {
				ckShow.State = NSCellStateValue.On;
			}
		}

		/// <summary>
		/// Splits on ';' and then on '=', filling the matching field for each known key, compared
		/// trimmed and case-insensitively. Empty segments and unknown keys are ignored. A
		/// recognised key needs an '=', since paramVal[1] is read directly, and only the text
		/// between the first and second '=' is kept.
		/// </summary>
		private void LoadCustomProfile(string svalue)
		{
			string[] paramVal;
			string[] sList = svalue.Split(";".ToCharArray());
			foreach(string s in sList)
			{
				paramVal = s.Split("=".ToCharArray());
				switch(paramVal[0].Trim().ToLower())
				{
					case "title":
						txtTitle.StringValue = paramVal[1].Trim();
						break;

					case "isbn": 
						txtISBN.StringValue = paramVal[1].Trim();
						break;
					case "issn":
						txtISSN.StringValue = paramVal[1].Trim();
						break;

					case "record number":
						txtRecNumber.StringValue = paramVal[1].Trim();
						break;

					case "subject":
						txtSubject.StringValue = paramVal[1].Trim();
						break;

					case "keyword":
						txtKeyword.StringValue = paramVal[1].Trim();
						break;

					case "author":
						txtAuthor.StringValue = paramVal[1].Trim();
						break;
				}
			}
		}

        /// <summary>
        /// Hides the base Window property so callers get the typed frmSRUProperties.
        /// </summary>
        new public frmSRUProperties Window
        {
            get { return (frmSRUProperties)base.Window; }
        }
    }
}
