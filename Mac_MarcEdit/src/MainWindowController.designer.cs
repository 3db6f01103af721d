using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	partial class MainWindowController
	{
		[Outlet]
		AppKit.NSButton cmdPreferences { get; set; }

		[Outlet]
		AppKit.NSButton cmdZ3950 { get; set; }

		[Outlet]
		AppKit.NSButton GoHome { get; set; }

		[Outlet]
		AppKit.NSButton MarcEditorButton { get; set; }

		[Outlet]
		AppKit.NSButton MARCJoinButton { get; set; }

		[Outlet]
		AppKit.NSButton MARCNextButton { get; set; }

		[Outlet]
		AppKit.NSButton MARCSplitButton { get; set; }

		[Outlet]
		AppKit.NSButton MarcToolsButton { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuAdvancedLogManagement { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuDeleteLogFiles { get; set; }

		[Outlet]
		AppKit.NSButtonCell mnuHelpButton { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLC { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCDownloader { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuOCLCRecordsHoldings { get; set; }

		[Outlet]
		AppKit.NSPopUpButton mnuPluginButtonHost { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuPluginOpenPluginManager { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuPlugins { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsBatchProcess { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsBuildLinks { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsCharacterset { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsDelimitedTextTranslator { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsDuplicationRecords { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsExportDelimited { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsExtractDeleteSelected { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsHarvestOAI { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsJoin { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMARCSQLExplorer { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMARCValidator { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsMerge { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsOpenRefineExport { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsOpenRefineImport { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsSplit { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsUnimarcTools { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsValidateHeadings { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsVerifyURLs { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuToolsZ3950Client { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuViewAllLogFiles { get; set; }

		[Outlet]
		AppKit.NSButton RDAButton { get; set; }

		[Outlet]
		AppKit.NSButton ValidatorButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (mnuPluginOpenPluginManager != null) {
				mnuPluginOpenPluginManager.Dispose ();
				mnuPluginOpenPluginManager = null;
			}

			if (cmdPreferences != null) {
				cmdPreferences.Dispose ();
				cmdPreferences = null;
			}

			if (cmdZ3950 != null) {
				cmdZ3950.Dispose ();
				cmdZ3950 = null;
			}

			if (GoHome != null) {
				GoHome.Dispose ();
				GoHome = null;
			}

			if (MarcEditorButton != null) {
				MarcEditorButton.Dispose ();
				MarcEditorButton = null;
			}

			if (MARCJoinButton != null) {
				MARCJoinButton.Dispose ();
				MARCJoinButton = null;
			}

			if (MARCNextButton != null) {
				MARCNextButton.Dispose ();
				MARCNextButton = null;
			}

			if (MARCSplitButton != null) {
				MARCSplitButton.Dispose ();
				MARCSplitButton = null;
			}

			if (MarcToolsButton != null) {
				MarcToolsButton.Dispose ();
				MarcToolsButton = null;
			}

			if (mnuAdvancedLogManagement != null) {
				mnuAdvancedLogManagement.Dispose ();
				mnuAdvancedLogManagement = null;
			}

			if (mnuDeleteLogFiles != null) {
				mnuDeleteLogFiles.Dispose ();
				mnuDeleteLogFiles = null;
			}

			if (mnuHelpButton != null) {
				mnuHelpButton.Dispose ();
				mnuHelpButton = null;
			}

			if (mnuOCLC != null) {
				mnuOCLC.Dispose ();
				mnuOCLC = null;
			}

			if (mnuOCLCDownloader != null) {
				mnuOCLCDownloader.Dispose ();
				mnuOCLCDownloader = null;
			}

			if (mnuOCLCRecordsHoldings != null) {
				mnuOCLCRecordsHoldings.Dispose ();
				mnuOCLCRecordsHoldings = null;
			}

			if (mnuToolsBatchProcess != null) {
				mnuToolsBatchProcess.Dispose ();
				mnuToolsBatchProcess = null;
			}

			if (mnuToolsBuildLinks != null) {
				mnuToolsBuildLinks.Dispose ();
				mnuToolsBuildLinks = null;
			}

			if (mnuToolsCharacterset != null) {
				mnuToolsCharacterset.Dispose ();
				mnuToolsCharacterset = null;
			}

			if (mnuToolsDelimitedTextTranslator != null) {
				mnuToolsDelimitedTextTranslator.Dispose ();
				mnuToolsDelimitedTextTranslator = null;
			}

			if (mnuToolsDuplicationRecords != null) {
				mnuToolsDuplicationRecords.Dispose ();
				mnuToolsDuplicationRecords = null;
			}

			if (mnuToolsExportDelimited != null) {
				mnuToolsExportDelimited.Dispose ();
				mnuToolsExportDelimited = null;
			}

			if (mnuToolsExtractDeleteSelected != null) {
				mnuToolsExtractDeleteSelected.Dispose ();
				mnuToolsExtractDeleteSelected = null;
			}

			if (mnuToolsHarvestOAI != null) {
				mnuToolsHarvestOAI.Dispose ();
				mnuToolsHarvestOAI = null;
			}

			if (mnuToolsJoin != null) {
				mnuToolsJoin.Dispose ();
				mnuToolsJoin = null;
			}

			if (mnuToolsMARCSQLExplorer != null) {
				mnuToolsMARCSQLExplorer.Dispose ();
				mnuToolsMARCSQLExplorer = null;
			}

			if (mnuToolsMARCValidator != null) {
				mnuToolsMARCValidator.Dispose ();
				mnuToolsMARCValidator = null;
			}

			if (mnuToolsMerge != null) {
				mnuToolsMerge.Dispose ();
				mnuToolsMerge = null;
			}

			if (mnuToolsOpenRefineExport != null) {
				mnuToolsOpenRefineExport.Dispose ();
				mnuToolsOpenRefineExport = null;
			}

			if (mnuToolsOpenRefineImport != null) {
				mnuToolsOpenRefineImport.Dispose ();
				mnuToolsOpenRefineImport = null;
			}

			if (mnuToolsSplit != null) {
				mnuToolsSplit.Dispose ();
				mnuToolsSplit = null;
			}

			if (mnuToolsUnimarcTools != null) {
				mnuToolsUnimarcTools.Dispose ();
				mnuToolsUnimarcTools = null;
			}

			if (mnuToolsValidateHeadings != null) {
				mnuToolsValidateHeadings.Dispose ();
				mnuToolsValidateHeadings = null;
			}

			if (mnuToolsVerifyURLs != null) {
				mnuToolsVerifyURLs.Dispose ();
				mnuToolsVerifyURLs = null;
			}

			if (mnuToolsZ3950Client != null) {
				mnuToolsZ3950Client.Dispose ();
				mnuToolsZ3950Client = null;
			}

			if (mnuViewAllLogFiles != null) {
				mnuViewAllLogFiles.Dispose ();
				mnuViewAllLogFiles = null;
			}

			if (RDAButton != null) {
				RDAButton.Dispose ();
				RDAButton = null;
			}

			if (ValidatorButton != null) {
				ValidatorButton.Dispose ();
				ValidatorButton = null;
			}

			if (mnuPlugins != null) {
				mnuPlugins.Dispose ();
				mnuPlugins = null;
			}

			if (mnuPluginButtonHost != null) {
				mnuPluginButtonHost.Dispose ();
				mnuPluginButtonHost = null;
			}
		}
	}
}
