// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmSPARQLController")]
	partial class frmSPARQLController
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSComboBox cmbOutput { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdSearch { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField txtEndpoint { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextView txtQuery { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextView txtResults { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdSearch != null) {
				cmdSearch.Dispose ();
				cmdSearch = null;
			}

			if (txtEndpoint != null) {
				txtEndpoint.Dispose ();
				txtEndpoint = null;
			}

			if (txtQuery != null) {
				txtQuery.Dispose ();
				txtQuery = null;
			}

			if (txtResults != null) {
				txtResults.Dispose ();
				txtResults = null;
			}

			if (cmbOutput != null) {
				cmbOutput.Dispose ();
				cmbOutput = null;
			}
		}
	}
}
