using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmBuildNewFieldController")]
	partial class frmBuildNewFieldController
	{
		[Outlet]
		AppKit.NSButton ckAddIfNotPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckAlwaysAdd { get; set; }

		[Outlet]
		AppKit.NSButton ckEscapeData { get; set; }

		[Outlet]
		AppKit.NSButton ckReplaceData { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSTextField txtPattern { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ckAddIfNotPresent != null) {
				ckAddIfNotPresent.Dispose ();
				ckAddIfNotPresent = null;
			}

			if (ckAlwaysAdd != null) {
				ckAlwaysAdd.Dispose ();
				ckAlwaysAdd = null;
			}

			if (ckEscapeData != null) {
				ckEscapeData.Dispose ();
				ckEscapeData = null;
			}

			if (ckReplaceData != null) {
				ckReplaceData.Dispose ();
				ckReplaceData = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (txtPattern != null) {
				txtPattern.Dispose ();
				txtPattern = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
	}
}
