/*
 * Drives a tabbed utilities window for MARC files: batch conversion or task runs over a folder,
 * character-set conversion, joining, splitting and delimited text export. AwakeFromNib fills the
 * function and encoding lists, selects the starting tab and wires the buttons and checkboxes to
 * handlers. The processing handlers read their tab's fields, check them, pass paths to an
 * mengine60 engine from helpers.CreateMARCEngine, and write a summary into that tab's results
 * view. The batch tab's sortedList is filled with function entries by BuildList and with task file
 * paths by ckLoadTasks_Activated, so DoBatch reads it according to the task checkbox. rec_count
 * and glret are per-run counters bumped from several methods.
 */
using System;
using System.Collections;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Text;
using System.IO;
using System.Security;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under this name, so the nib can refer
	/// to it and its [Outlet] properties can be connected by name.
	/// </summary>
	[Register("frmMARCUtilitiesController")]
	public class frmMARCUtilitiesController : NSWindowController
	{
		internal MarcToolsController pMARCTools;
		/// <summary>
		/// Wraps tableDelimitedArgs; rows are read by index through GetItem, and column 0 holds the
		/// field spec text.
		/// </summary>
		TableController tableController;
		/// <summary>
		/// Every function entry BuildList read, in file order and with renamed duplicates; cleared
		/// on each BuildList.
		/// </summary>
		ArrayList xmllist = new ArrayList();
		/// <summary>
		/// Shared between modes: in function mode keys are display names mapped to
		/// helpers.xml_funct, in task mode keys map to task file path strings. DoBatch and
		/// BatchProcessFileTask cast by mode, so the contents must stay in step with ckLoadTasks.
		/// </summary>
		SortedList sortedList = new SortedList();
		/// <summary>
		/// Number of files seen in the current batch run; zeroed in DoBatch and incremented only in
		/// objMARC_UpdateStatus.
		/// </summary>
		int rec_count;
		/// <summary>
		/// Count of task-mode files saved; zeroed in DoBatch and incremented both by DoBatch's flat
		/// loop and by BatchProcessFileTask.
		/// </summary>
		int glret;
		/// <summary>
		/// Tab index selected in AwakeFromNib; it stays 0, the batch tab, when the parameterless
		/// constructor is used.
		/// </summary>
		int ptab = 0;

		/// <summary>
		/// Values are tab indices of tbMARCUtilities handed to SelectAt, so their order has to
		/// match the tab order in the nib.
		/// </summary>
		public enum tabpages
		{
			batch = 0,
			character_conversion = 1,
			join = 2,
			split = 3,
			tabbed = 4
		}

		/// <summary>
		/// Wrapper over ptab: set by the tabpages constructor and read once in AwakeFromNib.
		/// </summary>
		int TabPage
		{
			get
			{
				return ptab;

			}
			set
			{
				ptab = value;

			}
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmMARCUtilitiesController(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMARCUtilitiesController(NSCoder coder) : base(coder) {}
		
		/// <summary>
		/// Loads the window from the frmMARCUtilities nib; ptab stays 0, so the batch tab is shown
		/// first.
		/// </summary>
		public frmMARCUtilitiesController() : base("frmMARCUtilities") {}

		/// <summary>
		/// For example, new frmMARCUtilitiesController(tabpages.split) stores 3, so AwakeFromNib
		/// opens on the split tab.
		/// </summary>
		public frmMARCUtilitiesController(tabpages lPanel) : base("frmMARCUtilities")
		{
			this.TabPage = (int)lPanel;
		}
		
		#endregion
		
		//strongly typed window accessor
		public new frmMARCUtilities Window
		{
			// Casts the base window to the nib's concrete window class; the cast throws if the nib
			// holds a window of another class.
			get {return (frmMARCUtilities)base.Window;}
		}

		/// <summary>
		/// Outlets are usable only once the nib has loaded, so all UI setup and handler wiring
		/// happens here rather than in the constructors. BuildList runs before any handler is
		/// attached, so the batch combo is filled before the user can pick from it.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			this.tbMARCUtilities.SelectAt(this.TabPage);
			// Results views stay hidden until a process handler shows them.
			this.txtBatchTextEditorFrame.Hidden = true;
			this.txtJoinResultsContainer.Hidden = true;
			// Fills the batch combo with the four fixed functions and the entries of
			// function_list.dat; task mode later replaces this list.
			BuildList();
			// The encoding lists and their defaults, as the window's nib holds them.
			foreach (string sEncoding in new string[] {"MARC8", "UTF8", "1252 (Windows Latin 1)"})
			{
				this.cmbCharConversionOrigEncoding.Add(NSObject.FromObject(sEncoding));
				this.cmbCharConversionFinalEncoding.Add(NSObject.FromObject(sEncoding));
			}
			// Index 0 is MARC8 and index 1 is UTF8, so the default conversion is MARC8 to UTF8,
			// which is orig 0 and dest 1 in cmdCharConversionProcess_Activated.
			this.cmbCharConversionOrigEncoding.SelectItem(0);
			this.cmbCharConversionFinalEncoding.SelectItem(1);

			// The close buttons on the batch, join, split and character tabs share one handler
			// that closes the whole window.
			this.cmdBatchClose.Activated += cmdBatchClose_Activated;
			this.cmdJoinClose.Activated += cmdBatchClose_Activated;
			this.cmdSplitClose.Activated += cmdBatchClose_Activated;
			this.cmdCharConversionClose.Activated += cmdBatchClose_Activated;

			this.cmdBatchOpen.Activated += cmdBatchOpen_Activated;
			this.cmdBatchProcess.Activated += cmdBatchProcess_Activated;

			this.ckJoinIndividualFiles.Activated += ckJoinIndividualFiles_Activated;
			this.ckJoinIncludeSubfolders.Activated += ckJoinIncludeSubfolders_Activated;
			cmdJoinOpen.Activated += cmdJoinOpen_Activated;
			this.cmdJoinSave.Activated += cmdJoinSave_Activated;
			this.cmdJoinProcess.Activated += cmdJoinProcess_Activated;

			this.cmdEditFile.Activated += cmdEditFile_Activated;

			this.cmdSplitProcess.Activated += cmdSplitProcess_Activated;
			this.cmdSplitOpen.Activated += cmdSplitOpen_Activated;
			this.cmdSplitSave.Activated += cmdSplitSave_Activated;
			this.ckSplitNumFiles.Activated += ckSplitNumFiles_Activated;

			this.cmdCharConversionProcess.Activated += cmdCharConversionProcess_Activated;
			this.cmdCharConversionOpen.Activated += cmdCharConversionOpen_Activated;
			this.cmdCharConversionSave.Activated += cmdCharConversionSave_Activated;

			// The table controller is bound before the delimited handlers are wired, since those
			// handlers call it.
			tableController = new TableController(this.tableDelimitedArgs);
			this.cmdDelimitedCancel.Activated += cmdDelimitedCancel_Activated;
			this.cmdDelimitedOpen.Activated += cmdDelimitedOpen_Activated;
			this.cmdDelimitedSave.Activated += cmdDelimitedSave_Activated;

			this.cmdAddFieldDelimited.Activated += cmdAddFieldDelimited_Activated;
			this.cmdDeleteFieldDelimited.Activated += cmdDeleteFieldDelimited_Activated;
			this.cmdDelimitedProcess.Activated += cmdDelimitedProcess_Activated;

			this.ckExportBatch.Activated += ckExportBatch_Activated;
			this.cmdExportSettings.Activated += cmdExportSettings_Activated;


			// Toggling ckLoadTasks swaps the batch combo between functions and saved tasks.
			this.ckLoadTasks.Activated += ckLoadTasks_Activated;
			// SizeLabels runs after the lists and labels above have been filled.
			helpers h = new helpers();
			h.SizeLabels(this.Window, null);

			}


		/// <summary>
		/// When checked, rebuilds the batch combo from _tasks.txt in TaskDataPath and relabels it
		/// "Task:"; when unchecked, restores the function list through BuildList and relabels it
		/// "Functions:". Both branches clear sortedList first, so no entry of the other mode
		/// survives the switch.
		/// </summary>
		void ckLoadTasks_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			int rindex = 0;
			
			if (this.ckLoadTasks.State == NSCellStateValue.On)
			{
				StreamReader sr = null;
				this.cmbBatchFunction.RemoveAll();
				this.sortedList.Clear();
				
				// Recovery order: a missing list is copied from _tasks.bak without overwrite, and
				// a present but zero-length list is overwritten by the backup. Copy failures are
				// swallowed, and the load below just reads whatever file is then present.
				if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == false)
				{
					if (File.Exists(h.TaskDataPath(false) + "_tasks.bak"))
					{
						try
						{
							File.Copy(h.TaskDataPath(false) + "_tasks.bak",h.TaskDataPath(false) + "_tasks.txt",false);
						}
						catch {}
					}
				}
				else if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") && File.Exists(h.TaskDataPath(false) + "_tasks.bak"))
				{
					FileInfo fi = new FileInfo(h.TaskDataPath(false) + "_tasks.txt");
					
					if (fi.Length == 0)
					{
						try
						{
							File.Copy(h.TaskDataPath(false) + "_tasks.bak",h.TaskDataPath(false) + "_tasks.txt",true);
						}
						catch{}
					}
				}

				try
				{
					if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == true)
				    {
					sr = new StreamReader(h.TaskDataPath(false) + "_tasks.txt", System.Text.Encoding.UTF8);
					string strBuffer = "";
					while (sr.Peek() > -1)
					{
						strBuffer = sr.ReadLine();
						// Line format is name, tab, path. A line without a tab makes sPair[1]
						// throw, which lands in the outer catch and stops the load, leaving the
						// entries read so far in the combo.
						if (strBuffer.Trim().Length > 0)
						{
							string[] sPair = strBuffer.Split("\t".ToCharArray());
							string sPath = sPair[1];
							// Only the file name of a rooted path is kept and rejoined to
							// TaskDataPath, so "/old/place/fix.txt" becomes TaskDataPath +
							// "fix.txt"; a relative path such as "sub/fix.txt" is appended to
							// TaskDataPath as it stands.
							if (Path.IsPathRooted(sPath))
							{
								sPath = h.TaskDataPath(false) + Path.GetFileName(sPath);
							}
							else
							{
								sPath = h.TaskDataPath(false) + sPath;
							}

							// Entries whose task file is absent are dropped without a message and
							// do not advance rindex.
							if (!File.Exists(sPath))
							{
								continue;
							}


							string sName = sPair[0];


							// rindex counts entries added so far, so if "Clean" was the first
							// entry, a second "Clean" is added as "Clean_1".
							if (this.sortedList.ContainsKey(sName) == true)
							{
								sName = sName + "_" + rindex;
							}
							this.cmbBatchFunction.Add(NSObject.FromObject(sName));
							// Values in this mode are path strings, not xml_funct; DoBatch's task
							// branch casts them to string.
							this.sortedList.Add(sName,sPath);
							rindex++;
						}
					}
					
					sr.Close();

					this.lbFunctions.StringValue = "Task:";
				    }
					else
					{
						// With no list file, the task folder and an empty _tasks.txt are created
						// so a later toggle finds a file; the combo stays empty and the label is
						// left unchanged.
						if (Directory.Exists(h.TaskDataPath(false)) == false)
						{
							try
							{
								Directory.CreateDirectory(h.TaskDataPath(false));
								File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
							}
							catch{}
						}
						else if (File.Exists(h.TaskDataPath(false) + "_tasks.txt") == false)
						{
							try
							{
								File.Create(h.TaskDataPath(false) + "_tasks.txt").Close();
							}
							catch{}
						}
					}
				}
				catch
				{
					// Any read error ends the load quietly; the reader is closed here because the
					// Close on the normal path was skipped.
					if (sr != null)
					{
						sr.Close();
					}
				}
			}
			else
			{
				this.sortedList.Clear();
				this.cmbBatchFunction.RemoveAll();

				// These four names are added, then BuildList clears the combo and refills it with
				// its own four fixed names and the function list.
				this.cmbBatchFunction.Add(NSObject.FromObject("From MARC to Mnemonic"));
				this.cmbBatchFunction.Add(NSObject.FromObject("From Mnemonic to MARC"));
				this.cmbBatchFunction.Add(NSObject.FromObject("From MARC to MARCXML"));
				this.cmbBatchFunction.Add(NSObject.FromObject("From MARCXML to MARC"));

				this.BuildList();
				this.lbFunctions.StringValue = "Functions:";
			}
		}

		/// <summary>
		/// Rebuilds the delimited field table from a saved settings file. The "#NORMAL:#" line sets
		/// the normalize checkbox. Lines containing "#MARC:#" and blank lines are skipped. Each
		/// other line becomes one field row. The table is cleared once a file is chosen, so
		/// cancelling the dialog leaves it as it was.
		/// </summary>
		void LoadExportSettings()
		{
			helpers h = new helpers();
			string path = h.OpenDialog(this, "Load Export Settings", "", new string[]{"txt"}, true);
			if (!String.IsNullOrEmpty(path))
			{
				this.tableController.ClearItems();
				StreamReader sr = new StreamReader(path,System.Text.Encoding.UTF8);
				string strBuffer = "";
				while (sr.Peek() > -1)
				{
					strBuffer = sr.ReadLine();
					if (strBuffer.IndexOf("#NORMAL:#") > -1)
					{
						strBuffer = strBuffer.Replace("#NORMAL:#","").Trim();
						// Compared exactly, so only the lowercase "true" that SaveExportSettings
						// writes turns the checkbox on; "True" or any other text turns it off.
						if (strBuffer == "true")
						{
							this.ckDelimitedNormalize.State = NSCellStateValue.On;
						}
						else
						{
							this.ckDelimitedNormalize.State = NSCellStateValue.Off;
						}
					}
					else if (strBuffer.IndexOf("#MARC:#") == -1 && strBuffer.Trim().Length > 0)
					{
						// Each row keeps its field spec in the first of ten columns, the column
						// SaveExportSettings and cmdDelimitedProcess_Activated read back.
						this.tableController.Add(new TObject(strBuffer,"","","","","","","","",""));
					}
				}

				sr.Close();
			}
		}

		/// <summary>
		/// Writes the normalize flag as the first line, then one line per table row with its column
		/// 0 text, the format LoadExportSettings reads. A cancelled dialog writes nothing.
		/// </summary>
		void SaveExportSettings()
		{
			helpers h = new helpers();
			string path = h.SaveDialog(this.Window, "Save Settings", "", new string[]{"txt"});

			if (!String.IsNullOrEmpty(path))
			{
				// Append is false, so an existing settings file is replaced rather than extended.
				StreamWriter sw = new StreamWriter(path,false,System.Text.Encoding.UTF8);
				if (this.ckDelimitedNormalize.State == NSCellStateValue.On)
				{
					sw.WriteLine("#NORMAL:#true");
				}
				else
				{
					sw.WriteLine("#NORMAL:#false");
				}
				for (int i = 0; i < this.tableDelimitedArgs.RowCount; i++)
				{
					sw.WriteLine(tableController.GetItem(i,0));
				}
				
				sw.Close();
			}

		}


		void cmdExportSettings_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();

			// Item titles are matched in lower case, so "Load Settings" and "load settings" both
			// work; any other item does nothing.
			if(this.cmdExportSettings.SelectedItem.Title.ToLower() == "load settings")
			{
				LoadExportSettings();
			}
			else if (this.cmdExportSettings.SelectedItem.Title.ToLower() == "save settings")
			{
				SaveExportSettings();
			}
		}
		
		/// <summary>
		/// Switches the delimited tab between single-file and folder mode. Source, destination and
		/// extension are cleared on every toggle, so the fields never keep a file path while the
		/// mode expects a folder, or the reverse.
		/// </summary>
		void ckExportBatch_Activated (object sender, EventArgs e)
		{
			bool bHidden = true;

			if (this.ckExportBatch.State == NSCellStateValue.On)
			{
				bHidden = false;
				this.lbExportSource.StringValue = "Input Dir.";
				this.lbExportDest.StringValue = "Ouput Dir.";
			}
			else
			{
				this.lbExportDest.StringValue = "Save File:";
				this.lbExportSource.StringValue = "MARC File:";
			}

			this.lbExportExtension.Hidden = bHidden;
			this.txtExportExtension.Hidden = bHidden;
			this.txtDelimitedSource.StringValue = "";
			this.txtDelimitedSave.StringValue = "";
			this.txtExportExtension.StringValue = "";
		}

		/// <summary>
		/// Joins the table rows into a comma list, maps the delimiter choice, packs the options
		/// into param and calls Delimited_Output once for the single file or once per matching file
		/// in the folder. With an empty table nothing runs and no message appears.
		/// </summary>
		void cmdDelimitedProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			mengine60.mengine60 objMARC = h.CreateMARCEngine();
			string source;
			string dest;
			string fields = string.Empty;
			bool danger = false;
			source = this.txtDelimitedSource.StringValue;
			dest = this.txtDelimitedSave.StringValue;

			if (source.Length == 0)
			{
				h.MessageBox(this, "Source/Input file cannot be left undefined.", "User Input Error", false, false);
				return;
			}
			else if (dest.Length == 0)
			{
				h.MessageBox(this, "Destination/Output file cannot be left undefined.", "User Input Error", false, false);
				return;
				
			}

			if (this.tableDelimitedArgs.RowCount > 0)
			{
				string field = "";
				for (int i = 0; i < this.tableDelimitedArgs.RowCount; i++)
				{
					field = this.tableController.GetItem(i,0);
					// LDR is sent as tag 000: "ldr/06" becomes "000/06", and rows "LDR" and
					// "245$a" give fields "000,245$a". Only the test is lowercased; the rest of
					// the text keeps its case.
					if (field.ToLower().StartsWith("ldr"))
					{
						field = "000" + field.Substring(3);
					}
					fields = fields + field + ",";
				}
				// RowCount > 0 guarantees at least one trailing comma to drop.
				fields = fields.Substring(0,fields.Length - 1);

				string[] param = new string[4];

				// Named choices map to their character; any other text, for example ";", is used
				// as the delimiter verbatim.
				switch (this.cmbDelimitedDelimiter.StringValue.ToLower())
				{
					case "comma":
					case "comma (,)":
						param[0] = ",";
						break;
					case "tab":
					case "tab (\\t)":
						param[0] = "\t";
						break; 
					case "pipe":
					case "pipe (|)":
						param[0] = "|";
						break;
					default:
						param[0] = this.cmbDelimitedDelimiter.StringValue;
						break;
				}

				bool normalize = false;
				if (this.ckDelimitedNormalize.State == NSCellStateValue.On)
				{
					normalize = true;
				}
				// bool.ToString gives "True" or "False".
				param[1] = normalize.ToString();
				param[2] = this.txtDelimitedInField.StringValue;
				param[3] = this.txt_third_delimiter.StringValue;


				string response = "";

				// danger is true only for a source IsMARC accepts; what it changes lies inside
				// Delimited_Output.
				if (this.ckExportBatch.State == NSCellStateValue.Off)
				{
					if (h.IsMARC(source))
					{
						danger = true;
					}

					objMARC.Delimited_Output(ref source, ref dest, ref fields, danger, ref param);
					response = "Items have been exported to " + dest;
				}
				else
				{
					string path = "";
					string temp = "";
					// Only the top folder is read. The extension test is a case-sensitive
					// EndsWith, and an empty extension box matches every file because every string
					// ends with "".
					string[] files = Directory.GetFiles(source);

					foreach (string item in files)
					{
						path = item;
						if (item.EndsWith(this.txtExportExtension.StringValue))
						{
							// danger is set afresh for each file: true only when it passes IsMARC.
							danger = false;
							if (h.IsMARC(item))
							{
								danger = true;
							}

							// For example, "books.mrc" in the source folder is exported as
							// "books_export.txt" in the save folder.
							temp = Path.Combine(this.txtDelimitedSave.StringValue,Path.GetFileNameWithoutExtension(item) + "_export.txt");
							objMARC.Delimited_Output(ref path, ref temp, ref fields,danger,ref param);
						}
					}

					response = "Files with the extension of " + this.txtExportExtension.StringValue + " in folder \n" + source + "\nHave been processed.";
				}

				h.MessageBox(this,response,"Export Tab Delimited Process Results");
			}
		}

		void cmdDeleteFieldDelimited_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (this.tableDelimitedArgs.SelectedRowCount > 0)
			{
				// Only the row SelectedRow reports is removed.
				tableController.DeleteItem((int)this.tableDelimitedArgs.SelectedRow);
			}
			else
			{
				h.MessageBox(this,"Operation cannot be completed.  No item was selected.","User Input Error");
			}
		}

		/// <summary>
		/// Builds a field spec from the tag and subfield boxes and adds it as a table row.
		/// </summary>
		void cmdAddFieldDelimited_Activated (object sender, EventArgs e)
		{
			string field = this.txtFieldDelimited.StringValue;
			frmInputboxController fi = new frmInputboxController();

			// For tag 880 the linking field is asked for and added after $6: linking field 245
			// with subfield a gives "880$6245$a", and an empty answer leaves plain "880".
			if (field == "880")
			{
				string userinput = "";
				fi.Window.Center();
				fi.WindowMessage = "What is the Linking field";
				fi.WindowTitle = "880 Linking Field";
				fi.ShowWindow(this);

				userinput = fi.UserInput;

				if (!String.IsNullOrEmpty(userinput))
				{
					field = field + "$6" + userinput;
				}
			}


			// An empty tag adds no row, but both boxes are cleared either way.
			if (field.Length > 0)
			{
				if (this.txtSubfieldDelimited.StringValue.Trim().Length > 0)
				{
					field = field + "$" + this.txtSubfieldDelimited.StringValue;
				}

				this.tableController.Add(new TObject(field,"","","","","","","","",""));
			}

			this.txtFieldDelimited.StringValue = "";
			this.txtSubfieldDelimited.StringValue = "";
		}

		void cmdDelimitedSave_Activated (object sender, EventArgs e)
		{
			
			helpers h = new helpers();
			// The destination is a .txt or .csv file in single mode and a folder in batch mode,
			// matching how cmdDelimitedProcess_Activated uses txtDelimitedSave.
			if (this.ckExportBatch.State == NSCellStateValue.Off)
			{
				string path = h.SaveDialog(this.Window, "Save File", "", new string[]{"txt", "csv"});
				if (!String.IsNullOrEmpty(path))
				{
					this.txtDelimitedSave.StringValue = path;
				}
			}
			else
			{
				string path = h.SelectFolder(this, "Select Save folder", "");
				if (!String.IsNullOrEmpty(path))
				{
					this.txtDelimitedSave.StringValue = path;
				}
			}
			
		}

		void cmdDelimitedOpen_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			// The source follows the same mode split: a .mrc or .mrk file, or a folder.
			if (this.ckExportBatch.State == NSCellStateValue.Off)
			{
				string path = h.OpenDialog(sender, "Select File", "", new string[]{"mrc", "mrk"}, true);
				if (!String.IsNullOrEmpty(path))
				{
					this.txtDelimitedSource.StringValue = path;
				}
			}
			else
			{
				string path = h.SelectFolder(this, "Select folder", "");
				if (!String.IsNullOrEmpty(path))
				{
					this.txtDelimitedSource.StringValue = path;
				}

			}
		}

		void cmdDelimitedCancel_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		void ckJoinIncludeSubfolders_Activated (object sender, EventArgs e)
		{

			// Subfolders and individual files exclude each other: turning this on unchecks
			// individual files and runs that handler so the folder fields show again.
			if(this.ckJoinIncludeSubfolders.State == NSCellStateValue.On)
			{
				this.ckJoinIndividualFiles.State = NSCellStateValue.Off;
			 	this.ckJoinIndividualFiles_Activated(sender,new EventArgs());
			}
		}

		void ckJoinIndividualFiles_Activated(object sender,EventArgs e)
		{
			// Off means folder mode, which needs the file type box; on means a list of chosen
			// files, so the type box is hidden.
			if (this.ckJoinIndividualFiles.State == NSCellStateValue.Off )
			{
				this.txtJoinFileTypes.Hidden = false;
				this.lbJoinFileTypes.Hidden = false;
				this.lbJoinObjects.StringValue = "Join Directory:";

			}
			else if (this.ckJoinIndividualFiles.State == NSCellStateValue.On)
			{
				this.txtJoinFileTypes.Hidden = true;
				this.lbJoinFileTypes.Hidden = true;
				// Turning individual files on also unchecks subfolders, the other half of the
				// exclusion.
				this.ckJoinIncludeSubfolders.State = NSCellStateValue.Off;
				this.lbJoinObjects.StringValue = "File(s) to Join:";
			}
		}

		/// <summary>
		/// Opens the joined output in an editor over the main window and closes this window; the
		/// button is enabled only after a join has run.
		/// </summary>
		void cmdEditFile_Activated (object sender, EventArgs e)
		{
			frmMarcEditorController fmdc = new frmMarcEditorController();

			fmdc.LoadWindow();
			fmdc.LoadFile(this.txtJoinSave.StringValue, true, true,false);
			fmdc.Window.Center();
			fmdc.ShowWindow(clsGlobal.global_main_window_object);
			this.Close();
		}

		void ckSplitNumFiles_Activated(object sender,EventArgs e)
		{
			// The file count box is editable only while its checkbox is on;
			// cmdSplitProcess_Activated reads it only in that state too.
			if (this.ckSplitNumFiles.State == NSCellStateValue.On)
				this.txtSplitNumFiles.Enabled = true;
			else
				this.txtSplitNumFiles.Enabled = false;
		}
		
		void cmdCharConversionSave_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string p = h.SaveDialog(this.Window, "Save File", "", new string[]{"mrc"});

			if(!String.IsNullOrEmpty(p))
			{
				this.txtCharConversionSave.StringValue = p;
			}
		}
		
		void cmdCharConversionOpen_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string p = h.OpenDialog(sender, "Select File to Convert", "", new string[]{"mrc"}, true);

			if(!String.IsNullOrEmpty(p))
			{
				this.txtCharConversionSource.StringValue = p;
			}
		}
		
		/// <summary>
		/// Encoding names map to codes: MARC8 0, UTF8 1, any other entry its leading number. A
		/// binary MARC source is first broken into a mnemonic temp file, and the (orig, dest) pair
		/// then picks a ReadMnemonic or custom-encoding path that writes strDest.
		/// </summary>
		void cmdCharConversionProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			mengine60.mengine60 objMARC = h.CreateMARCEngine();
			string origEncoding = Convert.ToString(this.cmbCharConversionOrigEncoding.SelectedValue);
			string destEncoding = Convert.ToString(this.cmbCharConversionFinalEncoding.SelectedValue);
			string strSource = this.txtCharConversionSource.StringValue;
			string strDest = this.txtCharConversionSave.StringValue;
			int orig = 0;
			int dest = 0;

			// A typed value not in the list leaves SelectedIndex at -1 and stops here.
			if(this.cmbCharConversionOrigEncoding.SelectedIndex < 0 || this.cmbCharConversionFinalEncoding.SelectedIndex < 0)
			{
				h.MessageBox(sender,"You must select the original and desired final file encodings before you can continue.","Encoding Error");
				return;
			}
			if(String.IsNullOrEmpty(strSource) || String.IsNullOrEmpty(strDest))
			{
				h.MessageBox(sender,"The Source and Destination values must be set before you can continue.","Path Error");
				return;
			}

			if (origEncoding.ToLower() != "marc8" && origEncoding.ToLower() != "utf8")
			{
				if (h.IsNumeric(origEncoding))
				{
					orig = Convert.ToInt32(origEncoding);
				}
				else
				{
					// For example, "1252 (Windows Latin 1)" is cut at its first space to "1252"
					// and parsed to 1252. A non-numeric entry with no space makes IndexOf return
					// -1 and Substring throw.
					origEncoding = origEncoding.Substring(0,origEncoding.IndexOf(" ")).Replace("(","").Replace(")","").Trim();
					orig = Convert.ToInt32(origEncoding);
				}
			}
			else
			{
				// Here the name is MARC8 or UTF8: UTF8 gives 1 and MARC8 gives 0.
				switch (origEncoding.ToLower())
				{
					case "utf8":
						orig = 1;
						break;
					case "marc8":
					default:
						orig = 0;
						break;
				}
			}


			// Same mapping for the destination; the default second item, UTF8, gives dest 1.
			if (destEncoding.ToLower() != "marc8" && destEncoding.ToLower() != "utf8")
			{
				if (h.IsNumeric(destEncoding))
				{
					dest = Convert.ToInt32(destEncoding);
				}
				else
				{
					destEncoding = destEncoding.Substring(0,destEncoding.IndexOf(" ")).Replace("(","").Replace(")","").Trim();
					dest = Convert.ToInt32(destEncoding);
				}
			}
			else
			{
				switch (destEncoding.ToLower())
				{
					case "utf8":
						dest = 1;
						break;
					case "marc8":
					default:
						dest = 0;
						break;
				}
			}


			string s = "";
			// t1 and t2 hold intermediate files; s receives the path returned by the custom
			// encoding calls.
			string t1 = h.GenerateTempFile();
			string t2 = h.GenerateTempFile();
			int ret = 0;
			if (h.IsMARC(strSource))
			{
				// MARC8 and UTF8 sources use the same ReadMarc call; a code-page source passes 2
				// as an extra argument.
				if (orig == 0)
				{
					objMARC.ReadMarc(ref strSource,ref t1,out ret);
				}
				else if (orig == 1)
				{
					objMARC.ReadMarc(ref strSource,ref t1,out ret);
				}
				else
				{
					objMARC.ReadMarc(ref strSource,ref t1,out ret,2);
				}
				// From here on strSource names the mnemonic temp file, and t1 is replaced with a
				// fresh temp path for later steps.
				strSource = t1;
				t1 = h.GenerateTempFile();
			}

			// For example, MARC8 to UTF8 (0,1) is one ReadMnemonic with 2 straight into strDest,
			// while MARC8 to 1252 compiles to t1, breaks t1 into t2, converts t2 to 1252 and
			// compiles that result into strDest.
			if (orig == 0 && dest == 1)
			{
				objMARC.ReadMnemonic(ref strSource,ref strDest,out ret,2);
			}
			else if (orig == 0 && dest != 1)
			{
				objMARC.ReadMnemonic(ref strSource,ref t1,out ret,2);
				objMARC.ReadMarc(ref t1,ref t2,out ret);
				s = objMARC.ConvertCustomEncoding(ref t2,dest);
				objMARC.ReadMnemonic(ref s,ref strDest,out ret);
			}
			else if (orig != 0 && orig != 1 && dest == 0)
			{
				s = objMARC.ConvertCustomEncodingEx(ref strSource,orig,1);
				objMARC.ReadMnemonic(ref s,ref strDest,out ret,3);
			}
			else if (orig != 0 && orig != 1 && dest == 1)
			{
				s = objMARC.ConvertCustomEncodingEx(ref strSource,orig,dest);
				objMARC.ReadMnemonic(ref s,ref strDest,out ret);
			}
			else if (orig == 1 && dest == 0)
			{
				objMARC.ReadMnemonic(ref strSource,ref strDest,out ret,3);
			}
			else if (orig == 1 && dest != 0)
			{
				s = objMARC.ConvertCustomEncodingEx(ref strSource,orig,dest);
				objMARC.ReadMnemonic(ref s,ref strDest,out ret);
			}
			else
			{
				s = objMARC.ConvertCustomEncodingEx(ref strSource,orig,dest);
				objMARC.ReadMnemonic(ref s,ref strDest,out ret);
			}

			// ret holds the last engine call's result; intermediate files are deleted only when it
			// is 0, and delete failures are ignored. A non-zero code is shown as "<code> Error?".
			if (ret == 0)
			{
				try
				{
					if (File.Exists(t1))
					{
						File.Delete(t1);
					}
					if (File.Exists(t2))
					{
						File.Delete(t2);
					}
					if (File.Exists(s))
					{
						File.Delete(s);
					}
				}
				catch{}

				// The message names the parsed encodings, so a 1252 source reads "converted from
				// 1252 to UTF8".
				this.txtCharConversionResultsText.Value = this.txtCharConversionSource.StringValue + " has been converted from " + origEncoding + " to " + destEncoding + " and output to file " + strDest;
				this.txtCharConversionResultsContainer.Hidden = false;
			}
			else
			{
				this.txtCharConversionResultsContainer.Hidden = false;
				this.txtCharConversionResultsText.Value = ret.ToString() + " Error?";
			}
		}
		
		void cmdSplitSave_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			// The split output goes to a folder, not a file.
			string path = h.SelectFolder(sender, "Select Directory to Process", "");
			if (!String.IsNullOrEmpty(path))
			{
				this.txtSplitSaveFolder.StringValue = path;
			}
		}

		void cmdSplitOpen_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string path = h.OpenDialog(sender, "Select file to Split", "", new string[]{"mrc", "txt"}, true);
			if (!String.IsNullOrEmpty(path))
			{
				this.txtSplitSource.StringValue = path;
			}
			
		}

		/// <summary>
		/// Records per file default to 1000 when the box is not numeric, and maxFiles stays -1
		/// unless the checkbox is on and its box is numeric; iStart 0 and an empty string are
		/// passed as fixed arguments.
		/// </summary>
		void cmdSplitProcess_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sSource = this.txtSplitSource.StringValue;
			string sDestFolder = this.txtSplitSaveFolder.StringValue;
			int ret = 0;
			int iRecords = 1000;
			int iStart = 0;
			mengine60.mengine60 objMARCEngine = h.CreateMARCEngine();

			this.txtSplitResultsText.Value = "";


			if (String.IsNullOrEmpty(sSource) || String.IsNullOrEmpty(sDestFolder))
			{
				h.MessageBox(this,"The Source File and Save Folder must be defined before you can continue.","File Path Error");
				return;
			}

			if (h.IsNumeric(this.txtSplitRecsPerFile.StringValue))
			{
				iRecords = Convert.ToInt32(this.txtSplitRecsPerFile.StringValue);
			}

			int maxFiles = -1;
			if (this.ckSplitNumFiles.State == NSCellStateValue.On)
			{
				if (h.IsNumeric(this.txtSplitNumFiles.StringValue))
				{
					maxFiles = Convert.ToInt32(this.txtSplitNumFiles.StringValue);
				}
			} 

			this.txtSplitResultsContainer.Hidden = false;
			this.txtSplitResultsText.Value = "Beginning to Process Records...Please Wait.";
			NSRunLoop.Current.WakeUp();
			

			// Any exception from the engine is shown in full in the results view and ends the
			// handler.
			try
			{
				ret = objMARCEngine.Split_MARCFile(ref sSource, ref sDestFolder, iRecords,maxFiles,"",iStart);
			}
			catch (Exception ex)
			{
				this.txtSplitResultsText.Value = "Unable to complete operation.  See Error Below:" + System.Environment.NewLine + ex.ToString();
				return;
			}

			// The file count shown is one more than the returned value, so a return of 4 reports 5
			// files; a negative return leaves the "Beginning to Process" message in place.
			if (ret >= 0)
			{
				ret++;			
				this.txtSplitResultsText.Value = "Process has completed." + System.Environment.NewLine + ret.ToString() + " files have been generated.";
			}

		}

		/// <summary>
		/// Gathers the input paths into one "|"-joined string, either the chosen files or the
		/// matching files of a folder, optionally with its subfolders, and hands it to
		/// Join_MARCFile with the save path.
		/// </summary>
		void cmdJoinProcess_Activated (object sender, EventArgs e)
		{
			string strFiles = string.Empty;
			helpers h = new helpers();
			mengine60.mengine60 objMARCEngine = h.CreateMARCEngine();

			this.txtJoinResults.Value = "";

			string strSave = this.txtJoinSave.StringValue;
			string strFind = this.txtJoinFiles2Join.StringValue;
			
			if (String.IsNullOrEmpty(strSave) || String.IsNullOrEmpty(strFind))
			{
				h.MessageBox(sender,"The Save File and Join(ed) files must be set to proceed.","Error: Invalid Value");
				return;
			}
			
			// Folder mode needs the file type list, since it is the only filter applied to the
			// folder's files.
			if (this.ckJoinIndividualFiles.State == NSCellStateValue.Off)
			{
				if(this.txtJoinFileTypes.StringValue.Trim().Length == 0)
				{
					h.MessageBox(sender,"When Joining files in a folder, you must define the file types to join.","Error: Invalid Value");
					return;
				}
			}

			// Asked only when the save file exists; "yes" deletes it, and a failed delete is
			// ignored.
			if(File.Exists(strSave))
			{
				if(h.MessageBox(this,"The save file exists.  Would you like to overwrite it?","Existing File",true,true))
				{
					try
					{
						File.Delete(strSave);
					}
					catch{}
				}
			}

			this.txtJoinResultsContainer.Hidden = false;
			this.txtJoinResults.Value = "Please wait...beginning to process data";

			if (this.ckJoinIndividualFiles.State == NSCellStateValue.On)
			{
				// strFind is passed unchanged; the results list shows it split on "|".
				objMARCEngine.Join_MARCFile(ref strFind, ref strSave);
				strFiles = strFind.Replace("|",System.Environment.NewLine);
			}
			else 
			{
				strFind = "";
				if (this.ckJoinIncludeSubfolders.State == NSCellStateValue.Off)
				{
					// Top folder only. Paths are gathered extension by extension, so "mrc;dat"
					// lists every .mrc file before any .dat file, and the match is a
					// case-sensitive EndsWith.
					string[] fileEntries = Directory.GetFiles(this.txtJoinFiles2Join.StringValue);
					foreach (string values in this.txtJoinFileTypes.StringValue.Split(";".ToCharArray()))
					{
						foreach (string item in fileEntries)
						{
							if (item.EndsWith(values))
							{
								strFind = strFind + item + "|";
							}
						}
					}
				}
				else
				{
					string[] extensions = this.txtJoinFileTypes.StringValue.Split(";".ToCharArray());
					strFind = ProcessDirectory(this.txtJoinFiles2Join.StringValue, extensions);
				}

				// Each path was added with a trailing "|"; the last one is trimmed so the engine
				// gets "a.mrc|b.mrc".
				strFind = strFind.TrimEnd("|".ToCharArray());
				objMARCEngine.Join_MARCFile(ref strFind, ref strSave);
				strFiles = strFind.Replace("|",System.Environment.NewLine);
			}
			
			this.txtJoinResults.Value = "Files have been joined to: " + strSave + System.Environment.NewLine + "Joined Files: " + System.Environment.NewLine + strFiles;
			// Lets cmdEditFile open strSave.
			this.cmdEditFile.Enabled = true;
		}

		/// <summary>
		/// Returns the folder and every folder below it, depth first, each followed by "|": root
		/// with child A holding B gives "root|root/A|root/A/B|". DoBatch trims the last "|" and
		/// splits.
		/// </summary>
		private string ProcessBatchDirectory(string sSourceDir)
		{
			string s = "";
			s = sSourceDir + "|";
			foreach (string dir in Directory.GetDirectories(sSourceDir))
			{
				s += ProcessBatchDirectory(dir);
			}
			return s;
		}

		/// <summary>
		/// Recursive: a folder's files come before those of its subfolders, each match ends with
		/// "|", and the caller trims the final one.
		/// </summary>
		string ProcessDirectory(string targetDirectory, string[] extensions)
		{
			string s = "";

			// Process the list of files found in the directory.
			string [] fileEntries = Directory.GetFiles(targetDirectory);
			foreach(string fileName in fileEntries)
			{
				s += ProcessFile(fileName,extensions);
			}

			// Recurse into subdirectories of this directory.
			string [] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
			foreach(string subdirectory in subdirectoryEntries)
			{
				s += ProcessDirectory(subdirectory,extensions);
			}
			return s;
		}

		/// <summary>
		/// Appends the path once per extension it ends with, case-sensitively, so a file matching
		/// both "mrc" and ".mrc" is listed twice.
		/// </summary>
		string ProcessFile(string path, string[] extensions)
		{
			string s = "";

			foreach (string item in extensions)
			{
				if (path.EndsWith(item))
				{
					s = s + path + "|";
				}
			}
	
			return s;
		}

		void cmdJoinSave_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();
			this.txtJoinSave.StringValue = h.SaveDialog(this.Window, "Save File", "", new string[]{"mrc"});
		}

		void cmdJoinOpen_Activated(object sender,EventArgs e)
		{
			helpers h = new helpers();
			string s = string.Empty;

			// A folder in folder mode, several files otherwise; the result replaces
			// txtJoinFiles2Join.
			if (this.ckJoinIndividualFiles.State == NSCellStateValue.Off)
			{
				s = h.SelectFolder(sender, "Select Folder", "");
			}
			else
			{
				s = h.OpenDialogMultipleFiles(sender, "Select Individual Files To Join", "", new string[]{"mrc", "*.*"}, true);
			}
			
			this.txtJoinFiles2Join.StringValue = s;
		}

		/// <summary>
		/// Used as the engine's UpdateStatus handler and also called directly from the per-file
		/// loops; both routes add to rec_count, and the view shows the running number.
		/// </summary>
		void objMARC_UpdateStatus(object sender, EventArgs e)
		{
			this.rec_count++;
			this.txtBatchResults.Value = "Processing file number " + this.rec_count.ToString() + "...Please wait.";
		}

		void cmdBatchProcess_Activated (object sender, EventArgs e)
		{
			this.txtBatchResults.Value = "";
			// The results view is cleared first, so only this run's text is left.
			this.DoBatch();
		}

		void cmdBatchOpen_Activated (object sender, EventArgs e)
		{
			helpers h = new helpers();

			string s = h.SelectFolder(sender, "Select Directory to Process", "");

			if (!String.IsNullOrEmpty(s))
			{
				this.txtBatchSourceDir.StringValue = s; 
			}
		}
		/// <summary>
		/// Reads function_list.dat from ConfigPath in code page 1252, one tab-separated entry per
		/// line, into sortedList and xmllist. The combo gets four fixed names at indices 0-3, then
		/// the sortedList keys, which SortedList keeps in key order, so entries appear sorted by
		/// name; DoBatch looks an entry up by its shown name, so that order does not matter.
		/// </summary>
		private void BuildList()
		{
		    helpers objHelps = new helpers();			
			// arrData is made afresh for each line, so a short line gets the null defaults below.
			// A line with more than seven columns makes CopyTo throw.
			string[] arrData = new string[7];
			string sPath = objHelps.ConfigPath() + "function_list.dat";
			string valCollection = string.Empty;
			int cnt = 0;
			
			helpers.xml_funct buffer = new helpers.xml_funct();

			this.xmllist.Clear();
			this.sortedList.Clear();
			this.cmbBatchFunction.RemoveAll();

			this.cmbBatchFunction.Add(NSObject.FromObject("MarcBreaker"));
			this.cmbBatchFunction.Add(NSObject.FromObject("MarcMaker"));
			this.cmbBatchFunction.Add(NSObject.FromObject("MARC=>MARCXML"));
			this.cmbBatchFunction.Add(NSObject.FromObject("MARCXML=>MARC"));

			if (File.Exists(sPath) == true)
			{
				StreamReader sr = new StreamReader(sPath, Encoding.GetEncoding(1252));
				
				while (sr.Peek() > -1)
				{
					valCollection = sr.ReadLine();

					if (valCollection.Trim().Length > 0)
						{
							arrData = new string[7];
							// Columns are name, XSLT path, start type, end type, MARC8 flag,
							// remote flag and engine number.
							valCollection.Split(('\x0009')).CopyTo(arrData, 0);					
							buffer.sname = arrData[0];	
							// {XSLT} is replaced by XSLTPath without its trailing separator, so
							// "{XSLT}/mods.xsl" points into that folder.
							buffer.spath = arrData[1].Replace("{XSLT}", objHelps.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
							buffer.start = (helpers.xml_type)Convert.ToInt32(arrData[2]);
							buffer.end = (helpers.xml_type)Convert.ToInt32(arrData[3]);
							
							// Optional columns five to seven default to "", "" and "0", so a
							// four-column line gives toMarc8 "", getRemote "" and lEngine 0.
							if (arrData[4] == null)
							{
								arrData[4] = string.Empty;
							}
							
							if (arrData[5] == null)
							{
								arrData[5] = string.Empty;
							}

							if (arrData[6] == null)
							{
								arrData[6] = "0";
							}

							buffer.toMarc8 = arrData[4];
							buffer.getRemote = arrData[5];
							buffer.lEngine = Convert.ToInt32(arrData[6]);
							// A duplicate name gets "_" plus cnt, the number of entries already
							// read, so a third line repeating the first name becomes "Name_2".
							if (this.sortedList.IndexOfKey(buffer.sname) > -1)
							{
								buffer.sname = buffer.sname + "_" + cnt.ToString();
							}
							this.sortedList.Add(buffer.sname,buffer);
							this.xmllist.Add(buffer);
							cnt++;
						}
				}


				
				// Appended after the four fixed names, so file entries start at combo index 4.
				if (this.sortedList.Count > 0)
				{
					string[] arr = new string[sortedList.Count];
					sortedList.Keys.CopyTo(arr,0);
					foreach (string key in arr)
					{
						this.cmbBatchFunction.Add(NSObject.FromObject(key));
					}
				}

				sr.Close();
			}
		}

		void cmdBatchClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Runs the chosen function or task over the files of txtBatchSourceDir. In function mode
		/// indices 0-3 are built-in BatchProcess calls, and other entries either reuse one of those
		/// or loop file by file through the stylesheet. In task mode each matching file is loaded
		/// into an editor controller, the task is run, and the result is saved as .mrk.
		/// </summary>
		void DoBatch()
		{
			helpers objHelps2 = new helpers();

			// Nothing selected stops before any engine is built.
			if (this.cmbBatchFunction.SelectedIndex == -1)
			{
				objHelps2.MessageBox(this,"You must selected a Function or task.  Stopping.","");
				return;
			}

			mengine60.mengine60 objMARC = objHelps2.CreateMARCEngine();
			objMARC.UpdateStatus += new mengine60.ProcessedRecord(objMARC_UpdateStatus);
			string strSourceDir = this.txtBatchSourceDir.StringValue;
			string sSourceDir;
			string sExtensions;
			string sTestFile;
			int retCode;
			int lError;
			string sXsltPath;

			// The separator is appended here, so sSourceDir ends with one and later code can add
			// "processed_files" directly.
			sSourceDir = strSourceDir + Path.DirectorySeparatorChar.ToString();
			sExtensions = this.txtBatchFileTypes.StringValue;
			sTestFile = string.Empty;
			retCode = 0;
			lError = 0;
			sXsltPath = "";
			bool remote = false;
			this.rec_count = 0;

			objMARC.local_TempPath = objHelps2.GetTempPath();
			objMARC.b_CancelEvent = false;
			string sx = "";
			// The engine comes from the settings file: "saxon" selects Saxon, and anything else,
			// including the default "msxml", selects MSXML.
			cxmlini.GetSettings(objHelps2.XMLPath(),"settings","xslt_engine","msxml",ref sx);
			string engine = sx.ToLower();

			if (engine == "saxon")
			{	
				objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.Saxon;
			}
			else
			{
				objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
			}

			this.txtBatchTextEditorFrame.Hidden = false;
			this.txtBatchResults.Value = "Processing files...Please Wait.";

			bool bSubfolders = false;

			if(this.ckLoadTasks.State == NSCellStateValue.Off)
			{
				if (this.ckBatchProcessIncludeSubfolders.State == NSCellStateValue.On)
				{
					bSubfolders = true;
				}

				try
				{
				// Indices 0-3 are the fixed names BuildList adds first.
				switch (this.cmbBatchFunction.SelectedIndex)
				{
					case 0:
						retCode = objMARC.BatchProcess(ref sSourceDir, ref sExtensions, mengine60.mengine60.BATCH_FUNCTIONS.MarcBreaker, out lError,bSubfolders);
						break;
					case 1:
						retCode = objMARC.BatchProcess(ref sSourceDir, ref sExtensions, mengine60.mengine60.BATCH_FUNCTIONS.MarcMaker, out lError,bSubfolders);
						break;
					case 2:
						retCode = objMARC.BatchProcess(ref sSourceDir, ref sExtensions, mengine60.mengine60.BATCH_FUNCTIONS.MarcToMarcXML, out lError,bSubfolders);
						break;
					case 3:
						string sval = "";
						cxmlini.GetSettings(objHelps2.XMLPath(),"xslt","marcxml","",ref sXsltPath);
						cxmlini.GetSettings(objHelps2.XMLPath(),"settings","marcxml_sax","1",ref sval);

						// With marcxml_sax at "1", which is also its default, the stylesheet path
						// is cleared and the engine gets "".
						if (sval == "1")
						{
							sXsltPath = "";
						}

						retCode = objMARC.BatchProcess(ref sSourceDir, ref sExtensions, ref sXsltPath, mengine60.mengine60.BATCH_FUNCTIONS.MarcXMLToMarc, out lError,bSubfolders);
						break;
					default:

						string sInputFile = "";

						lError = 0;

						if (sSourceDir.Length == 0)
						{
							retCode = -1;
						}
						else if (!Directory.Exists(sSourceDir))
						{
							retCode = -1;
						}
						else
						{

							string stemp1 = Path.DirectorySeparatorChar.ToString();

							try
							{
								if(!sSourceDir.EndsWith(stemp1))
								{
									sSourceDir = sSourceDir + stemp1;
								}

								// Outputs go to processed_files under the source folder; if it
								// cannot be created, retCode becomes -1 and break leaves the
								// switch, so the completion text below is still written.
								Directory.CreateDirectory(sSourceDir + "processed_files");
							}
							catch
							{
								retCode = -1;
								break;
							}

							string[] arrExtensions = sExtensions.Split(";".ToCharArray());
							
							helpers.xml_funct objMARCXML = new helpers.xml_funct();
							// Looked up by the shown name; this cast relies on function mode,
							// where values are xml_funct.
							objMARCXML = (helpers.xml_funct)sortedList[this.cmbBatchFunction.SelectedValue.ToString()];

							// lEngine 0 defers to the settings file, 1 forces MSXML, and any other
							// value forces Saxon.
							if (objMARCXML.lEngine == 0)
							{
								cxmlini.GetSettings(objHelps2.XMLPath(),"settings","xslt_engine","msxml",ref sx);
								engine = sx.ToLower();

								if (engine == "saxon")
								{	
									objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.Saxon;
								}
								else
								{
									objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
								}
							}
							else if (objMARCXML.lEngine == 1)
							{
								objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
							}
							else
							{
								objMARC.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.Saxon;
							}

							// remote becomes true only for "yes", in any case.
							if (objMARCXML.getRemote.ToLower() == "yes")
								remote = true;

							// The mnemonic to MARCXML and MARCXML to mnemonic pairs reuse the
							// built-in batch conversions; every other pair loops file by file.
							if (objMARCXML.start == helpers.xml_type.mnemonic && objMARCXML.end == helpers.xml_type.xmlmarc)
                            {
								retCode = objMARC.BatchProcess(ref sSourceDir,ref  sExtensions, mengine60.mengine60.BATCH_FUNCTIONS.MarcToMarcXML, out lError,bSubfolders); 
							}
							else if (objMARCXML.start == helpers.xml_type.xmlmarc && objMARCXML.end == helpers.xml_type.mnemonic)
                            {
								cxmlini.GetSettings(objHelps2.XMLPath(),"xslt","marcxml","",ref sXsltPath);
								retCode = objMARC.BatchProcess(ref sSourceDir,ref sExtensions,ref sXsltPath,mengine60.mengine60.BATCH_FUNCTIONS.MarcXMLToMarc, out lError,bSubfolders);
							}
							else
                            {
								retCode = 0;
								string errorFiles = "";
								string[] sDirs;
								if (bSubfolders == false)
								{
									sDirs = new string[1];
									sDirs[0] = sSourceDir;
								}
								else
								{
									// The subfolder list comes from ProcessBatchDirectory:
									// "root|root/A|" becomes {"root", "root/A"}.
									sDirs = this.ProcessBatchDirectory(sSourceDir).TrimEnd("|".ToCharArray()).Split("|".ToCharArray());
								}
								
								foreach (string sDir in sDirs)
								{
									foreach (string file in Directory.GetFiles(sDir))
									{
										// Counted before the cancel and extension checks, so every
										// file seen advances rec_count.
										objMARC_UpdateStatus(this, new EventArgs());

										sInputFile = "";
										if (objMARC.b_CancelEvent == true)
										{
											break;
										}

										// A blank file types box splits to one empty string and
										// lets every file through; otherwise the match is a
										// case-insensitive EndsWith, so ".MRK" matches "rec.mrk".
										if (arrExtensions.Length == 1 && arrExtensions[0] == "")
										{
											sInputFile = file;
										}

										if (sInputFile.Length == 0)
										{
											foreach (string ext in arrExtensions)
											{
												if (file.ToLower().EndsWith(ext.ToLower()))
												{
													sInputFile = file;
													break;
												}
											}
										} 

										if (sInputFile != "")
										{
											
											if (objMARCXML.start == helpers.xml_type.mnemonic && objMARCXML.end == helpers.xml_type.other)
											{
												// Output keeps the input's base name with .xml (or
												// .mrc below) under the top folder's
												// processed_files, passed through
												// NextAvailableFilename, so "rec.mrk" becomes
												// processed_files/rec.xml even when it came from a
												// subfolder.
												sTestFile = sSourceDir + "processed_files" + stemp1 + Path.GetFileNameWithoutExtension(file) + ".xml";
												sTestFile = objHelps2.NextAvailableFilename(sTestFile);
												sXsltPath = objMARCXML.spath;
												retCode = objMARC.ReadMARCtoXML(ref sInputFile,ref sTestFile,ref sXsltPath,remote,out lError);
											}
											else if (objMARCXML.start == helpers.xml_type.xmlmarc || objMARCXML.start == helpers.xml_type.other)
											{
												if (objMARCXML.end == helpers.xml_type.other || objMARCXML.end == helpers.xml_type.xmlmarc)
												{
													sTestFile = sSourceDir + "processed_files" + stemp1 + Path.GetFileNameWithoutExtension(file) + ".xml";
													sTestFile = objHelps2.NextAvailableFilename(sTestFile);
													string sxslt = objMARCXML.spath;
													retCode = objMARC.ReadXMLtoXML(ref sInputFile, ref  sTestFile, ref sxslt, remote, out lError,null,null);	
												}
												else if (objMARCXML.start == helpers.xml_type.other && objMARCXML.end == helpers.xml_type.mnemonic)
												{
													sXsltPath = "";
													string sxslt = objMARCXML.spath;
													
													cxmlini.GetSettings(objHelps2.XMLPath(),"xslt","marcxml","",ref sXsltPath);
													sTestFile = sSourceDir + "processed_files" + stemp1 + Path.GetFileNameWithoutExtension(file) + ".mrc";
													sTestFile = objHelps2.NextAvailableFilename(sTestFile);

													// toMarc8 "yes" passes 5 to ReadXMLtoMARC; anything
													// else passes 1.
													if (objMARCXML.toMarc8.ToLower() == "yes")
													{
														retCode = objMARC.ReadXMLtoMARC(ref sInputFile, ref sTestFile, ref sxslt, ref sXsltPath, remote, out lError, 5, null);
													}
													else
													{
														retCode = objMARC.ReadXMLtoMARC(ref sInputFile, ref sTestFile, ref sxslt, ref sXsltPath, remote, out lError, 1, null);
													}
												}
											}

											// Any negative result adds the input path to
											// errorFiles, one per line.
											if (retCode < 0)
											{
												errorFiles = errorFiles + sInputFile + System.Environment.NewLine;
											}
										}
									}
								}
								if (errorFiles.Trim().Length > 0)
								{
									// The failed paths replace the results text.
									this.txtBatchResults.Value = errorFiles;
									// Returns early, so the generic completion message does not hide the failed files.
									return;
								}
							}
						}
						break;
				}

				// Reached for the built-in functions and for per-file loops with no failed file.
				this.txtBatchResults.Value = "Process has completed." + System.Environment.NewLine + "Completed records will be found at" + sSourceDir + "processed_files";
				}
				catch (Exception ex)
				{
					// Any exception in function mode is shown whole in a message box; the results
					// view keeps its last text.
					helpers objHelps3 = new helpers();
					objHelps3.MessageBox(this, ex.ToString(), "Error Message", false, false);
				}
			}
			else
			{
				string[] fileEntries = null;
				string s = "";
				lError = 0;

				// An invalid folder returns with no message, leaving "Processing files...Please
				// Wait." in the view.
				if (sSourceDir.Length == 0)
				{
					retCode = -1;
					return;
				}
				else if (!Directory.Exists(sSourceDir))
				{
					retCode = -1;
					return;
				}

				string temp1 = Path.DirectorySeparatorChar.ToString();

				try
				{
					if(!sSourceDir.EndsWith(temp1))
					{
						sSourceDir = sSourceDir + temp1;
					}
					
					Directory.CreateDirectory(sSourceDir + "processed_files");
				}
				catch
				{
					retCode = -1;
					return;
				}




				string[] arrExtensions = sExtensions.Split(";".ToCharArray());
				// Task mode stores path strings in sortedList, so the value is cast to string.
				string sTaskFile = (string)this.sortedList[this.cmbBatchFunction.SelectedValue.ToString()];
				glret = 0;
				string errorFiles = "";

				if (this.ckBatchProcessIncludeSubfolders.State == NSCellStateValue.Off)
				{
					foreach (string file in Directory.GetFiles(sSourceDir))
					{
						s = "";
						if (objMARC.b_CancelEvent == true)
						{
							break;
						}

						objMARC_UpdateStatus(this, new EventArgs());

						if (arrExtensions.Length == 1 && arrExtensions[0] == "")
						{
							s = file;
						}

						if (s.Length == 0)
						{
							foreach (string ext in arrExtensions)
							{
								if (file.ToLower().EndsWith(ext.ToLower()))
								{
									s = file;
									break;
								}
							}
						} 

						if (s != "")
						{
							try
							{
								// Each file gets a fresh editor controller: load, run the task
								// file, save as .mrk under processed_files, dispose. Any exception
								// marks the file as failed, and the loop moves on to the next
								// file.
								frmMarcEditorController editor = new frmMarcEditorController();
								editor.LoadWindow();
								editor.LoadFile(s,false,true,false);
								editor.RunTask(sTaskFile, true);
								sTestFile = sSourceDir + "processed_files" + temp1 + Path.GetFileNameWithoutExtension(s) + ".mrk";
								sTestFile = objHelps2.NextAvailableFilename(sTestFile);
								editor.SaveFile(sTestFile, true, true, false);
								editor.Dispose();
								// glret counts only files whose save completed.
								glret++;
							}
							catch
							{
								errorFiles = errorFiles + s + System.Environment.NewLine;
							}
						}
					}
				}
				else
				{
					// The recursive walk returns its failed-file text.
					errorFiles = BatchProcessTaskDirectory(sSourceDir,arrExtensions);
				}

				// Failures take the whole view; the success count is shown only when no file
				// failed.
				if (errorFiles.Trim().Length > 0)
				{
					this.txtBatchResults.Value = "Error Processing Files:" + System.Environment.NewLine + errorFiles;
				}
				else
				{
					this.txtBatchResults.Value = glret.ToString() + " files were successfully processed.";
				}
			}

		}

		/// <summary>
		/// Walks folders depth first, files before subfolders, and concatenates the failed-file
		/// text BatchProcessFileTask returns for each file.
		/// </summary>
		public string BatchProcessTaskDirectory(string targetDirectory, string[] extensions)
		{
			string s = "";

			// Process the list of files found in the directory.
			string [] fileEntries = Directory.GetFiles(targetDirectory);
			foreach(string fileName in fileEntries)
			{
				s += BatchProcessFileTask(fileName, extensions);
			}

			// Recurse into subdirectories of this directory.
			string [] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
			foreach(string subdirectory in subdirectoryEntries)
			{
				s += BatchProcessTaskDirectory(subdirectory, extensions);
			}

			return s;
		}
		/// <summary>
		/// Processes one file for the task walk: rereads the source folder and task from the UI on
		/// each call, applies the same extension rule as DoBatch, runs the task in an editor and
		/// saves under processed_files. Returns the path and a newline on failure, and ""
		/// otherwise.
		/// </summary>
		public string BatchProcessFileTask(string path, string[] arr_Extensions)
		{
			helpers objHelps = new helpers();
			string strSourceDir = this.txtBatchSourceDir.StringValue;
			string sSourceDir = strSourceDir + Path.DirectorySeparatorChar.ToString();
			string temp1 = Path.DirectorySeparatorChar.ToString();

			string sTaskFile = (string)this.sortedList[this.cmbBatchFunction.SelectedValue.ToString()];
			string errorFiles = "";
			string sTestFile = "";
			string sInputFile = "";

			mengine60.mengine60 engine = objHelps.CreateMARCEngine();
			if (engine.b_CancelEvent == true)
			{
				return "";
			}

			// Every file that reaches this point, matching or not, advances the counter.
			objMARC_UpdateStatus(this, new EventArgs());

			if (arr_Extensions.Length == 1 && arr_Extensions[0] == "")
			{
				sInputFile = path;
			}

			if (sInputFile.Length == 0)
			{
				foreach (string ext in arr_Extensions)
				{
					if (path.ToLower().EndsWith(ext.ToLower()))
					{
						sInputFile = path;
						break;
					}
				}
			} 

			// This editor is created even when the file is skipped.
			frmMarcEditorController fm = new frmMarcEditorController();

			if (sInputFile != "")
			{
				try
				{
					fm.LoadWindow();
					fm.LoadFile(sInputFile,false,true,false);
					fm.RunTask(sTaskFile, true);
					// sSourceDir comes from txtBatchSourceDir, not the folder being walked, so
					// files from every subfolder are saved side by side in one processed_files;
					// each name goes through NextAvailableFilename.
					sTestFile = sSourceDir + "processed_files" + temp1 + Path.GetFileNameWithoutExtension(sInputFile) + ".mrk";
					sTestFile = objHelps.NextAvailableFilename(sTestFile);
					fm.SaveFile(sTestFile, true, true, false);
					fm.Dispose();
					glret++;
				}
				catch
				{
					errorFiles = errorFiles + sInputFile + System.Environment.NewLine;
				}
			}

			return errorFiles;
		}

		/// <summary>
		/// [Outlet] properties are bound from the nib by name; they are null until the nib loads
		/// and again after ReleaseDesignerOutlets.
		/// </summary>
		[Outlet]
		NSButton ckBatchProcessIncludeSubfolders { get; set; }

		[Outlet]
		NSButton ckDelimitedNormalize { get; set; }

		[Outlet]
		NSButton ckExportBatch { get; set; }

		[Outlet]
		NSButton ckJoinIncludeSubfolders { get; set; }

		[Outlet]
		NSButton ckJoinIndividualFiles { get; set; }

		[Outlet]
		NSButton ckLoadTasks { get; set; }

		[Outlet]
		NSButton ckSplitNumFiles { get; set; }

		/// <summary>
		/// Holds the fixed functions plus function-list names, or task names when ckLoadTasks is
		/// on; its SelectedIndex and SelectedValue drive DoBatch.
		/// </summary>
		[Outlet]
		NSComboBox cmbBatchFunction { get; set; }

		[Outlet]
		NSComboBox cmbCharConversionFinalEncoding { get; set; }

		[Outlet]
		NSComboBox cmbCharConversionOrigEncoding { get; set; }

		[Outlet]
		NSComboBox cmbDelimitedDelimiter { get; set; }

		[Outlet]
		NSButton cmdAddFieldDelimited { get; set; }

		[Outlet]
		NSButton cmdBatchClose { get; set; }

		[Outlet]
		NSButton cmdBatchOpen { get; set; }

		[Outlet]
		NSButton cmdBatchProcess { get; set; }

		[Outlet]
		NSButton cmdCharConversionClose { get; set; }

		[Outlet]
		NSButton cmdCharConversionOpen { get; set; }

		[Outlet]
		NSButton cmdCharConversionProcess { get; set; }

		[Outlet]
		NSButton cmdCharConversionSave { get; set; }

		[Outlet]
		NSButton cmdDeleteFieldDelimited { get; set; }

		[Outlet]
		NSButton cmdDelimitedCancel { get; set; }

		[Outlet]
		NSButton cmdDelimitedOpen { get; set; }

		[Outlet]
		NSButton cmdDelimitedProcess { get; set; }

		[Outlet]
		NSButton cmdDelimitedSave { get; set; }

		[Outlet]
		NSButton cmdEditFile { get; set; }

		/// <summary>
		/// A pop-up whose chosen item title, "Load Settings" or "Save Settings", picks the action.
		/// </summary>
		[Outlet]
		NSPopUpButton cmdExportSettings { get; set; }

		[Outlet]
		NSButton cmdJoinClose { get; set; }

		[Outlet]
		NSButton cmdJoinOpen { get; set; }

		[Outlet]
		NSButton cmdJoinProcess { get; set; }

		[Outlet]
		NSButton cmdJoinSave { get; set; }

		[Outlet]
		NSButton cmdSplitClose { get; set; }

		[Outlet]
		NSButton cmdSplitOpen { get; set; }

		[Outlet]
		NSButton cmdSplitProcess { get; set; }

		[Outlet]
		NSButton cmdSplitSave { get; set; }

		[Outlet]
		NSTextField lbExportDest { get; set; }

		[Outlet]
		NSTextField lbExportExtension { get; set; }

		[Outlet]
		NSTextField lbExportSource { get; set; }

		[Outlet]
		NSTextField lbFunctions { get; set; }

		[Outlet]
		NSTextField lbJoinFileTypes { get; set; }

		[Outlet]
		NSTextField lbJoinObjects { get; set; }

		/// <summary>
		/// Rows are managed through tableController; RowCount bounds every loop over the field
		/// specs.
		/// </summary>
		[Outlet]
		NSTableView tableDelimitedArgs { get; set; }

		[Outlet]
		NSTabView tbMARCUtilities { get; set; }

		[Outlet]
		NSTextField txt_third_delimiter { get; set; }

		[Outlet]
		NSTextField txtBatchFileTypes { get; set; }

		/// <summary>
		/// Written by objMARC_UpdateStatus during a run and by DoBatch at the end.
		/// </summary>
		[Outlet]
		NSTextView txtBatchResults { get; set; }

		[Outlet]
		NSTextField txtBatchSourceDir { get; set; }

		[Outlet]
		NSScrollView txtBatchTextEditorFrame { get; set; }

		[Outlet]
		NSScrollView txtCharConversionResultsContainer { get; set; }

		[Outlet]
		NSTextView txtCharConversionResultsText { get; set; }

		[Outlet]
		NSTextField txtCharConversionSave { get; set; }

		[Outlet]
		NSTextField txtCharConversionSource { get; set; }

		[Outlet]
		NSTextField txtDelimitedInField { get; set; }

		[Outlet]
		NSTextField txtDelimitedSave { get; set; }

		[Outlet]
		NSTextField txtDelimitedSource { get; set; }

		[Outlet]
		NSTextField txtExportExtension { get; set; }

		[Outlet]
		NSTextField txtFieldDelimited { get; set; }

		[Outlet]
		NSTextField txtJoinFiles2Join { get; set; }

		[Outlet]
		NSTextField txtJoinFileTypes { get; set; }

		[Outlet]
		NSTextView txtJoinResults { get; set; }

		[Outlet]
		NSScrollView txtJoinResultsContainer { get; set; }

		[Outlet]
		NSTextField txtJoinSave { get; set; }

		[Outlet]
		NSTextField txtSplitNumFiles { get; set; }

		[Outlet]
		NSTextField txtSplitRecsPerFile { get; set; }

		[Outlet]
		NSScrollView txtSplitResultsContainer { get; set; }

		[Outlet]
		NSTextView txtSplitResultsText { get; set; }

		[Outlet]
		NSTextField txtSplitSaveFolder { get; set; }

		[Outlet]
		NSTextField txtSplitSource { get; set; }

		[Outlet]
		NSTextField txtSubfieldDelimited { get; set; }

		/// <summary>
		/// Disposes each outlet and sets it to null; after it runs, any handler touching an outlet
		/// throws NullReferenceException, so it has to follow the last use of the UI.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (ckBatchProcessIncludeSubfolders != null) {
				ckBatchProcessIncludeSubfolders.Dispose();
				ckBatchProcessIncludeSubfolders = null;
			}

			if (ckDelimitedNormalize != null) {
				ckDelimitedNormalize.Dispose();
				ckDelimitedNormalize = null;
			}

			if (ckExportBatch != null) {
				ckExportBatch.Dispose();
				ckExportBatch = null;
			}

			if (ckJoinIncludeSubfolders != null) {
				ckJoinIncludeSubfolders.Dispose();
				ckJoinIncludeSubfolders = null;
			}

			if (ckJoinIndividualFiles != null) {
				ckJoinIndividualFiles.Dispose();
				ckJoinIndividualFiles = null;
			}

			if (ckLoadTasks != null) {
				ckLoadTasks.Dispose();
				ckLoadTasks = null;
			}

			if (ckSplitNumFiles != null) {
				ckSplitNumFiles.Dispose();
				ckSplitNumFiles = null;
			}

			if (cmbBatchFunction != null) {
				cmbBatchFunction.Dispose();
				cmbBatchFunction = null;
			}

			if (cmbCharConversionFinalEncoding != null) {
				cmbCharConversionFinalEncoding.Dispose();
				cmbCharConversionFinalEncoding = null;
			}

			if (cmbCharConversionOrigEncoding != null) {
				cmbCharConversionOrigEncoding.Dispose();
				cmbCharConversionOrigEncoding = null;
			}

			if (cmbDelimitedDelimiter != null) {
				cmbDelimitedDelimiter.Dispose();
				cmbDelimitedDelimiter = null;
			}

			if (cmdAddFieldDelimited != null) {
				cmdAddFieldDelimited.Dispose();
				cmdAddFieldDelimited = null;
			}

			if (cmdBatchClose != null) {
				cmdBatchClose.Dispose();
				cmdBatchClose = null;
			}

			if (cmdBatchOpen != null) {
				cmdBatchOpen.Dispose();
				cmdBatchOpen = null;
			}

			if (cmdBatchProcess != null) {
				cmdBatchProcess.Dispose();
				cmdBatchProcess = null;
			}

			if (cmdCharConversionClose != null) {
				cmdCharConversionClose.Dispose();
				cmdCharConversionClose = null;
			}

			if (cmdCharConversionOpen != null) {
				cmdCharConversionOpen.Dispose();
				cmdCharConversionOpen = null;
			}

			if (cmdCharConversionProcess != null) {
				cmdCharConversionProcess.Dispose();
				cmdCharConversionProcess = null;
			}

			if (cmdCharConversionSave != null) {
				cmdCharConversionSave.Dispose();
				cmdCharConversionSave = null;
			}

			if (cmdDeleteFieldDelimited != null) {
				cmdDeleteFieldDelimited.Dispose();
				cmdDeleteFieldDelimited = null;
			}

			if (cmdDelimitedCancel != null) {
				cmdDelimitedCancel.Dispose();
				cmdDelimitedCancel = null;
			}

			if (cmdDelimitedOpen != null) {
				cmdDelimitedOpen.Dispose();
				cmdDelimitedOpen = null;
			}

			if (cmdDelimitedProcess != null) {
				cmdDelimitedProcess.Dispose();
				cmdDelimitedProcess = null;
			}

			if (cmdDelimitedSave != null) {
				cmdDelimitedSave.Dispose();
				cmdDelimitedSave = null;
			}

			if (cmdEditFile != null) {
				cmdEditFile.Dispose();
				cmdEditFile = null;
			}

			if (cmdExportSettings != null) {
				cmdExportSettings.Dispose();
				cmdExportSettings = null;
			}

			if (cmdJoinClose != null) {
				cmdJoinClose.Dispose();
				cmdJoinClose = null;
			}

			if (cmdJoinOpen != null) {
				cmdJoinOpen.Dispose();
				cmdJoinOpen = null;
			}

			if (cmdJoinProcess != null) {
				cmdJoinProcess.Dispose();
				cmdJoinProcess = null;
			}

			if (cmdJoinSave != null) {
				cmdJoinSave.Dispose();
				cmdJoinSave = null;
			}

			if (cmdSplitClose != null) {
				cmdSplitClose.Dispose();
				cmdSplitClose = null;
			}

			if (cmdSplitOpen != null) {
				cmdSplitOpen.Dispose();
				cmdSplitOpen = null;
			}

			if (cmdSplitProcess != null) {
				cmdSplitProcess.Dispose();
				cmdSplitProcess = null;
			}

			if (cmdSplitSave != null) {
				cmdSplitSave.Dispose();
				cmdSplitSave = null;
			}

			if (lbExportDest != null) {
				lbExportDest.Dispose();
				lbExportDest = null;
			}

			if (lbFunctions != null) {
				lbFunctions.Dispose();
				lbFunctions = null;
			}

			if (lbExportExtension != null) {
				lbExportExtension.Dispose();
				lbExportExtension = null;
			}

			if (lbExportSource != null) {
				lbExportSource.Dispose();
				lbExportSource = null;
			}

			if (lbJoinFileTypes != null) {
				lbJoinFileTypes.Dispose();
				lbJoinFileTypes = null;
			}

			if (lbJoinObjects != null) {
				lbJoinObjects.Dispose();
				lbJoinObjects = null;
			}

			if (tableDelimitedArgs != null) {
				tableDelimitedArgs.Dispose();
				tableDelimitedArgs = null;
			}

			if (tbMARCUtilities != null) {
				tbMARCUtilities.Dispose();
				tbMARCUtilities = null;
			}

			if (txt_third_delimiter != null) {
				txt_third_delimiter.Dispose();
				txt_third_delimiter = null;
			}

			if (txtBatchFileTypes != null) {
				txtBatchFileTypes.Dispose();
				txtBatchFileTypes = null;
			}

			if (txtBatchResults != null) {
				txtBatchResults.Dispose();
				txtBatchResults = null;
			}

			if (txtBatchSourceDir != null) {
				txtBatchSourceDir.Dispose();
				txtBatchSourceDir = null;
			}

			if (txtBatchTextEditorFrame != null) {
				txtBatchTextEditorFrame.Dispose();
				txtBatchTextEditorFrame = null;
			}

			if (txtCharConversionResultsContainer != null) {
				txtCharConversionResultsContainer.Dispose();
				txtCharConversionResultsContainer = null;
			}

			if (txtCharConversionResultsText != null) {
				txtCharConversionResultsText.Dispose();
				txtCharConversionResultsText = null;
			}

			if (txtCharConversionSave != null) {
				txtCharConversionSave.Dispose();
				txtCharConversionSave = null;
			}

			if (txtCharConversionSource != null) {
				txtCharConversionSource.Dispose();
				txtCharConversionSource = null;
			}

			if (txtDelimitedInField != null) {
				txtDelimitedInField.Dispose();
				txtDelimitedInField = null;
			}

			if (txtDelimitedSave != null) {
				txtDelimitedSave.Dispose();
				txtDelimitedSave = null;
			}

			if (txtDelimitedSource != null) {
				txtDelimitedSource.Dispose();
				txtDelimitedSource = null;
			}

			if (txtExportExtension != null) {
				txtExportExtension.Dispose();
				txtExportExtension = null;
			}

			if (txtFieldDelimited != null) {
				txtFieldDelimited.Dispose();
				txtFieldDelimited = null;
			}

			if (txtJoinFiles2Join != null) {
				txtJoinFiles2Join.Dispose();
				txtJoinFiles2Join = null;
			}

			if (txtJoinFileTypes != null) {
				txtJoinFileTypes.Dispose();
				txtJoinFileTypes = null;
			}

			if (txtJoinResults != null) {
				txtJoinResults.Dispose();
				txtJoinResults = null;
			}

			if (txtJoinResultsContainer != null) {
				txtJoinResultsContainer.Dispose();
				txtJoinResultsContainer = null;
			}

			if (txtJoinSave != null) {
				txtJoinSave.Dispose();
				txtJoinSave = null;
			}

			if (txtSplitNumFiles != null) {
				txtSplitNumFiles.Dispose();
				txtSplitNumFiles = null;
			}

			if (txtSplitRecsPerFile != null) {
				txtSplitRecsPerFile.Dispose();
				txtSplitRecsPerFile = null;
			}

			if (txtSplitResultsContainer != null) {
				txtSplitResultsContainer.Dispose();
				txtSplitResultsContainer = null;
			}

			if (txtSplitResultsText != null) {
				txtSplitResultsText.Dispose();
				txtSplitResultsText = null;
			}

			if (txtSplitSaveFolder != null) {
				txtSplitSaveFolder.Dispose();
				txtSplitSaveFolder = null;
			}

			if (txtSplitSource != null) {
				txtSplitSource.Dispose();
				txtSplitSource = null;
			}

			if (txtSubfieldDelimited != null) {
				txtSubfieldDelimited.Dispose();
				txtSubfieldDelimited = null;
			}
		}

	}
}
