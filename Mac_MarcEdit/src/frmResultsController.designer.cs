// WARNING
//
// This file has been generated automatically by Xamarin Studio Business to store
// outlets and actions made in the Xcode designer. If it is removed, they will be
// lost.
//
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmResultsController")]
	partial class frmResultsController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSScrollView txtResultsContainer { get; set; }

		[Outlet]
		AppKit.NSTextView txtResultsView { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (txtResultsContainer != null) {
				txtResultsContainer.Dispose ();
				txtResultsContainer = null;
			}

			if (txtResultsView != null) {
				txtResultsView.Dispose ();
				txtResultsView = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
	}
}
