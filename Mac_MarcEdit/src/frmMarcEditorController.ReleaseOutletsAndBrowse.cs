/*
 * Holds part of the editor window controller: a file-kind enumeration, a pair of long positions,
 * the release of the interface outlets and the handling of one record browser window.
 * ReleaseDesignerOutlets disposes each outlet field it lists and sets it to null.
 * LoadBrowseWindow, ShowBrowseWindow and GetAnyDatabaseBrowserWindowOpen share the field
 * pBrowseWindow and the static list BrowseWindow.OpenBrowsers. A load must succeed before
 * ShowBrowseWindow shows anything, and a failed load clears the field.
 */
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
    {
		/// <summary>
		/// The numbers are set by hand and do not follow declaration order: txt is 3 and
		/// needs_location is 4. Any int stored as or cast to this type must use these values.
		/// </summary>
		public enum file_types
		{
			mrk = 0,
			mrk8 = 1,
			rtf = 2,
			needs_location = 4,
			txt = 3
		}



		/// <summary>
		/// Two long positions kept together as a value type, so each assignment copies both. Being
		/// long, they can exceed the int range.
		/// </summary>
		private struct Page_Positions
		{
			public long start_position;
			public long end_position;


			/// <summary>
			/// A struct constructor has to assign every field, so both are set here.
			/// </summary>
			public Page_Positions(long start, long end)
			{
				this.start_position = start;
				this.end_position = end;
			}
		}



		/// <summary>
		/// Each block tests one outlet field, disposes its managed wrapper and nulls the field. A
		/// later access then sees null rather than a disposed object, and a second call skips every
		/// field.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			// The null test skips an outlet that was never connected instead of throwing a
			// NullReferenceException.
			if (cmdFirst != null) {
				cmdFirst.Dispose();
				cmdFirst = null;
			}

			// Dispose comes before the null assignment; clearing the field first would drop this
			// reference and leave the wrapper undisposed.
			if (cmdLast != null) {
				cmdLast.Dispose();
				cmdLast = null;
			}

			if (cmdNext != null) {
				cmdNext.Dispose();
				cmdNext = null;
			}

			if (cmdPrevious != null) {
				cmdPrevious.Dispose();
				cmdPrevious = null;
			}

			if (cmdShowAutoSave != null) {
				cmdShowAutoSave.Dispose();
				cmdShowAutoSave = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose();
				lbStatus = null;
			}

			if (lbTotalPages != null) {
				lbTotalPages.Dispose();
				lbTotalPages = null;
			}

			// The mnuEdit006 items are separate fields, so each one needs its own test, Dispose
			// and null assignment.
			if (mnuEdit006Book != null) {
				mnuEdit006Book.Dispose();
				mnuEdit006Book = null;
			}

			if (mnuEdit006CartoR != null) {
				mnuEdit006CartoR.Dispose();
				mnuEdit006CartoR = null;
			}

			if (mnuEdit006CR != null) {
				mnuEdit006CR.Dispose();
				mnuEdit006CR = null;
			}

			if (mnuEdit006Edit != null) {
				mnuEdit006Edit.Dispose();
				mnuEdit006Edit = null;
			}

			if (mnuEdit006ER != null) {
				mnuEdit006ER.Dispose();
				mnuEdit006ER = null;
			}

			if (mnuEdit006MM != null) {
				mnuEdit006MM.Dispose();
				mnuEdit006MM = null;
			}

			if (mnuEdit006Score != null) {
				mnuEdit006Score.Dispose();
				mnuEdit006Score = null;
			}

			if (mnuEdit006SR != null) {
				mnuEdit006SR.Dispose();
				mnuEdit006SR = null;
			}

			if (mnuEdit006VM != null) {
				mnuEdit006VM.Dispose();
				mnuEdit006VM = null;
			}

			if (mnuEditChangeCaseCapitalizeInitial != null) {
				mnuEditChangeCaseCapitalizeInitial.Dispose();
				mnuEditChangeCaseCapitalizeInitial = null;
			}

			if (mnuEditChangeCaseInitial != null) {
				mnuEditChangeCaseInitial.Dispose();
				mnuEditChangeCaseInitial = null;
			}

			if (mnuEditChangeCaseTitle != null) {
				mnuEditChangeCaseTitle.Dispose();
				mnuEditChangeCaseTitle = null;
			}

			if (mnuEditChangeCasetoLower != null) {
				mnuEditChangeCasetoLower.Dispose();
				mnuEditChangeCasetoLower = null;
			}

			if (mnuEditChangeCasetoUpper != null) {
				mnuEditChangeCasetoUpper.Dispose();
				mnuEditChangeCasetoUpper = null;
			}

			if (mnuEditConvertClipboard2Marc8 != null) {
				mnuEditConvertClipboard2Marc8.Dispose();
				mnuEditConvertClipboard2Marc8 = null;
			}

			if (mnuEditConvertClipboard2UTF8 != null) {
				mnuEditConvertClipboard2UTF8.Dispose();
				mnuEditConvertClipboard2UTF8 = null;
			}

			if (mnuEditEditShortcutsFindDuplicateTags != null) {
				mnuEditEditShortcutsFindDuplicateTags.Dispose();
				mnuEditEditShortcutsFindDuplicateTags = null;
			}

			if (mnuEditEditShortCutsMathToDecimalDegrees != null) {
				mnuEditEditShortCutsMathToDecimalDegrees.Dispose();
				mnuEditEditShortCutsMathToDecimalDegrees = null;
			}

			if (mnuEditFieldEditsFindRecords != null) {
				mnuEditFieldEditsFindRecords.Dispose();
				mnuEditFieldEditsFindRecords = null;
			}

			if (mnuEditFieldEditsLimitFieldNumber != null) {
				mnuEditFieldEditsLimitFieldNumber.Dispose();
				mnuEditFieldEditsLimitFieldNumber = null;
			}

			if (mnuEditFind != null) {
				mnuEditFind.Dispose();
				mnuEditFind = null;
			}

			if (mnuEditJump2Page != null) {
				mnuEditJump2Page.Dispose();
				mnuEditJump2Page = null;
			}

			if (mnuEditJump2Record != null) {
				mnuEditJump2Record.Dispose();
				mnuEditJump2Record = null;
			}

			if (mnuEditReplace != null) {
				mnuEditReplace.Dispose();
				mnuEditReplace = null;
			}

			if (mnuEditShortCutsClearSmartCharacters != null) {
				mnuEditShortCutsClearSmartCharacters.Dispose();
				mnuEditShortCutsClearSmartCharacters = null;
			}

			if (mnuEditShortcutsMarkRecords != null) {
				mnuEditShortcutsMarkRecords.Dispose();
				mnuEditShortcutsMarkRecords = null;
			}

			if (mnuEditSpecialUndo != null) {
				mnuEditSpecialUndo.Dispose();
				mnuEditSpecialUndo = null;
			}

			if (mnuFileClose != null) {
				mnuFileClose.Dispose();
				mnuFileClose = null;
			}

			if (mnuFileCompile != null) {
				mnuFileCompile.Dispose();
				mnuFileCompile = null;
			}

			if (mnuFileCompileToMARC8 != null) {
				mnuFileCompileToMARC8.Dispose();
				mnuFileCompileToMARC8 = null;
			}

			if (mnuFileCompileToUTF8 != null) {
				mnuFileCompileToUTF8.Dispose();
				mnuFileCompileToUTF8 = null;
			}

			if (mnuFileExit != null) {
				mnuFileExit.Dispose();
				mnuFileExit = null;
			}

			if (mnuFileExportOpenRefine != null) {
				mnuFileExportOpenRefine.Dispose();
				mnuFileExportOpenRefine = null;
			}

			if (mnuFileImportOpenRefine != null) {
				mnuFileImportOpenRefine.Dispose();
				mnuFileImportOpenRefine = null;
			}

			if (mnuFileNew != null) {
				mnuFileNew.Dispose();
				mnuFileNew = null;
			}

			if (mnuFileOpen != null) {
				mnuFileOpen.Dispose();
				mnuFileOpen = null;
			}

			if (mnuFileReturn2Main != null) {
				mnuFileReturn2Main.Dispose();
				mnuFileReturn2Main = null;
			}

			if (mnuFileSave != null) {
				mnuFileSave.Dispose();
				mnuFileSave = null;
			}

			if (mnuFileSaveAs != null) {
				mnuFileSaveAs.Dispose();
				mnuFileSaveAs = null;
			}

			// Disposing a parent menu wrapper does not null the fields of its items, so items and
			// parents each keep their own block.
			if (mnuILSMenu != null) {
				mnuILSMenu.Dispose();
				mnuILSMenu = null;
			}

			if (mnuILSParent != null) {
				mnuILSParent.Dispose();
				mnuILSParent = null;
			}

			if (mnuILSParentButton != null) {
				mnuILSParentButton.Dispose();
				mnuILSParentButton = null;
			}

			if (mnuILSSearch != null) {
				mnuILSSearch.Dispose();
				mnuILSSearch = null;
			}

			if (mnuILSUpdate != null) {
				mnuILSUpdate.Dispose();
				mnuILSUpdate = null;
			}

			if (mnuPluginButtonHost != null) {
				mnuPluginButtonHost.Dispose();
				mnuPluginButtonHost = null;
			}

			if (mnuPluginPluginManager != null) {
				mnuPluginPluginManager.Dispose();
				mnuPluginPluginManager = null;
			}

			if (mnuPluginsMain != null) {
				mnuPluginsMain.Dispose();
				mnuPluginsMain = null;
			}

			if (mnuReportsAdvancedLogManagement != null) {
				mnuReportsAdvancedLogManagement.Dispose();
				mnuReportsAdvancedLogManagement = null;
			}

			if (mnuReportsDeleteLogs != null) {
				mnuReportsDeleteLogs.Dispose();
				mnuReportsDeleteLogs = null;
			}

			if (mnuReportsFieldCount != null) {
				mnuReportsFieldCount.Dispose();
				mnuReportsFieldCount = null;
			}

			if (mnuReportsLogsViewAll != null) {
				mnuReportsLogsViewAll.Dispose();
				mnuReportsLogsViewAll = null;
			}

			if (mnuReportsLogViewCurrent != null) {
				mnuReportsLogViewCurrent.Dispose();
				mnuReportsLogViewCurrent = null;
			}

			if (mnuReportsMarcValidator != null) {
				mnuReportsMarcValidator.Dispose();
				mnuReportsMarcValidator = null;
			}

			if (mnuReportsMaterialTypeBooks != null) {
				mnuReportsMaterialTypeBooks.Dispose();
				mnuReportsMaterialTypeBooks = null;
			}

			if (mnuReportsMaterialTypeComputerFiles != null) {
				mnuReportsMaterialTypeComputerFiles.Dispose();
				mnuReportsMaterialTypeComputerFiles = null;
			}

			if (mnuReportsMaterialTypeContinuingResources != null) {
				mnuReportsMaterialTypeContinuingResources.Dispose();
				mnuReportsMaterialTypeContinuingResources = null;
			}

			if (mnuReportsMaterialTypesGenerateReport != null) {
				mnuReportsMaterialTypesGenerateReport.Dispose();
				mnuReportsMaterialTypesGenerateReport = null;
			}

			if (mnuReportsMaterialTypesMaps != null) {
				mnuReportsMaterialTypesMaps.Dispose();
				mnuReportsMaterialTypesMaps = null;
			}

			if (mnuReportsMaterialTypesMixMaterials != null) {
				mnuReportsMaterialTypesMixMaterials.Dispose();
				mnuReportsMaterialTypesMixMaterials = null;
			}

			if (mnuReportsMaterialTypesScores != null) {
				mnuReportsMaterialTypesScores.Dispose();
				mnuReportsMaterialTypesScores = null;
			}

			if (mnuReportsMaterialTypesSoundRecordings != null) {
				mnuReportsMaterialTypesSoundRecordings.Dispose();
				mnuReportsMaterialTypesSoundRecordings = null;
			}

			if (mnuReportsMaterialTypesVisualMaterials != null) {
				mnuReportsMaterialTypesVisualMaterials.Dispose();
				mnuReportsMaterialTypesVisualMaterials = null;
			}

			if (mnuReportsValidateHeadings != null) {
				mnuReportsValidateHeadings.Dispose();
				mnuReportsValidateHeadings = null;
			}

			if (mnuReportsValidateISBNs != null) {
				mnuReportsValidateISBNs.Dispose();
				mnuReportsValidateISBNs = null;
			}

			if (mnuReportsValidateISSN != null) {
				mnuReportsValidateISSN.Dispose();
				mnuReportsValidateISSN = null;
			}

			if (mnuTaskMenu != null) {
				mnuTaskMenu.Dispose();
				mnuTaskMenu = null;
			}

			// In every block, the field in the test, the Dispose call and the assignment must be
			// the same. A mismatch would dispose one outlet while clearing another.
			if (mnuToolsAddDeleteField != null) {
				mnuToolsAddDeleteField.Dispose();
				mnuToolsAddDeleteField = null;
			}

			if (mnuToolsBuildLinks != null) {
				mnuToolsBuildLinks.Dispose();
				mnuToolsBuildLinks = null;
			}

			if (mnuToolsBuildNewField != null) {
				mnuToolsBuildNewField.Dispose();
				mnuToolsBuildNewField = null;
			}

			if (mnuToolsCatalogingCalculator != null) {
				mnuToolsCatalogingCalculator.Dispose();
				mnuToolsCatalogingCalculator = null;
			}

			if (mnuToolsCopyField != null) {
				mnuToolsCopyField.Dispose();
				mnuToolsCopyField = null;
			}

			if (mnuToolsCuttersSanborn3 != null) {
				mnuToolsCuttersSanborn3.Dispose();
				mnuToolsCuttersSanborn3 = null;
			}

			if (mnuToolsEditFields != null) {
				mnuToolsEditFields.Dispose();
				mnuToolsEditFields = null;
			}

			if (mnuToolsEditIndicators != null) {
				mnuToolsEditIndicators.Dispose();
				mnuToolsEditIndicators = null;
			}

			if (mnuToolsEditSubfields != null) {
				mnuToolsEditSubfields.Dispose();
				mnuToolsEditSubfields = null;
			}

			if (mnuToolsGenerateCallNumbers != null) {
				mnuToolsGenerateCallNumbers.Dispose();
				mnuToolsGenerateCallNumbers = null;
			}

			if (mnuToolsGenerateControlNumbers != null) {
				mnuToolsGenerateControlNumbers.Dispose();
				mnuToolsGenerateControlNumbers = null;
			}

			if (mnuToolsGenerateCutters != null) {
				mnuToolsGenerateCutters.Dispose();
				mnuToolsGenerateCutters = null;
			}

			if (mnuToolsGenerateMARCfromURL != null) {
				mnuToolsGenerateMARCfromURL.Dispose();
				mnuToolsGenerateMARCfromURL = null;
			}

			if (mnuToolsHarvestOAI != null) {
				mnuToolsHarvestOAI.Dispose();
				mnuToolsHarvestOAI = null;
			}

			if (mnuToolsManageTasks != null) {
				mnuToolsManageTasks.Dispose();
				mnuToolsManageTasks = null;
			}

			if (mnuToolsNormalizeLC != null) {
				mnuToolsNormalizeLC.Dispose();
				mnuToolsNormalizeLC = null;
			}

			if (mnuToolsNormalizeMicrolif != null) {
				mnuToolsNormalizeMicrolif.Dispose();
				mnuToolsNormalizeMicrolif = null;
			}

			if (mnuToolsRDAHelper != null) {
				mnuToolsRDAHelper.Dispose();
				mnuToolsRDAHelper = null;
			}

			if (mnuToolsRemoveBlankLines != null) {
				mnuToolsRemoveBlankLines.Dispose();
				mnuToolsRemoveBlankLines = null;
			}

			if (mnuToolsRemoveEmptyFields_Subfields != null) {
				mnuToolsRemoveEmptyFields_Subfields.Dispose();
				mnuToolsRemoveEmptyFields_Subfields = null;
			}

			if (mnuToolsSwapFields != null) {
				mnuToolsSwapFields.Dispose();
				mnuToolsSwapFields = null;
			}

			if (mnuToolsValidateRecords != null) {
				mnuToolsValidateRecords.Dispose();
				mnuToolsValidateRecords = null;
			}

			if (mnuToolsZ3950Client != null) {
				mnuToolsZ3950Client.Dispose();
				mnuToolsZ3950Client = null;
			}

			if (objToolBar != null) {
				objToolBar.Dispose();
				objToolBar = null;
			}

			// OpenRecentItem1 to OpenRecentItem5 are five separate fields, not a collection, so
			// each has its own block.
			if (OpenRecentItem1 != null) {
				OpenRecentItem1.Dispose();
				OpenRecentItem1 = null;
			}

			if (OpenRecentItem2 != null) {
				OpenRecentItem2.Dispose();
				OpenRecentItem2 = null;
			}

			if (OpenRecentItem3 != null) {
				OpenRecentItem3.Dispose();
				OpenRecentItem3 = null;
			}

			if (OpenRecentItem4 != null) {
				OpenRecentItem4.Dispose();
				OpenRecentItem4 = null;
			}

			if (OpenRecentItem5 != null) {
				OpenRecentItem5.Dispose();
				OpenRecentItem5 = null;
			}

			// rEdit is released before rEditContainer; each block touches only its own field.
			if (rEdit != null) {
				rEdit.Dispose();
				rEdit = null;
			}

			if (rEditContainer != null) {
				rEditContainer.Dispose();
				rEditContainer = null;
			}

			if (txtFirstPage != null) {
				txtFirstPage.Dispose();
				txtFirstPage = null;
			}

			if (txtLastPage != null) {
				txtLastPage.Dispose();
				txtLastPage = null;
			}

			// This block sits outside the alphabetical order of the others. That has no effect,
			// since no block reads another field.
			if (mnuFilePackage4Debugging != null) {
				mnuFilePackage4Debugging.Dispose();
				mnuFilePackage4Debugging = null;
			}
		}

		/// <summary>
		/// Loads the records of the folder dir into the editor's record browser.
		/// </summary>
		internal void LoadBrowseWindow(string dir)
		{
			// The old browser is reused only while it is still in BrowseWindow.OpenBrowsers. If it
			// is missing from that list, or there is none, a new instance replaces it.
			if (pBrowseWindow == null || !BrowseWindow.OpenBrowsers.Contains(pBrowseWindow))
				pBrowseWindow = new BrowseWindow();
			// When loading dir fails, the field is cleared, so ShowBrowseWindow does nothing until
			// a later load succeeds.
			if (!pBrowseWindow.LogManagerRecordURL(dir))
				pBrowseWindow = null;
		}

		/// <summary>
		/// Null until a load succeeds and again after a failed one. It may still point to a window
		/// gone from OpenBrowsers, which LoadBrowseWindow checks before reuse.
		/// </summary>
		private BrowseWindow pBrowseWindow;

		internal void ShowBrowseWindow()
		{
			// Shows the browser kept by the last successful load, passing this controller. With
			// none kept, the call does nothing.
			if (pBrowseWindow != null)
				pBrowseWindow.ShowWindow(this);
		}

		/// <summary>
		/// The databases of the record browsers that are open now.
		/// </summary>
		internal System.Collections.Generic.IList<string> GetAnyDatabaseBrowserWindowOpen()
		{
			// ConvertAll builds a new list with one RecordLog per open browser, in the order of
			// OpenBrowsers. The list is empty when none are open and keeps duplicates.
			return BrowseWindow.OpenBrowsers.ConvertAll(b => b.RecordLog);
		}
	}




}
