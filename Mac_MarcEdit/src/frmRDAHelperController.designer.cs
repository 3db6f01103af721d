using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmRDAHelperController")]
	partial class frmRDAHelperController
	{
		[Outlet]
		AppKit.NSButton ck040 { get; set; }

		[Outlet]
		AppKit.NSButton ck260264 { get; set; }

		[Outlet]
		AppKit.NSButton ck336 { get; set; }

		[Outlet]
		AppKit.NSButton ck337338 { get; set; }

		[Outlet]
		AppKit.NSButton ck344 { get; set; }

		[Outlet]
		AppKit.NSButton ck345 { get; set; }

		[Outlet]
		AppKit.NSButton ck346 { get; set; }

		[Outlet]
		AppKit.NSButton ck347 { get; set; }

		[Outlet]
		AppKit.NSButton ck380 { get; set; }

		[Outlet]
		AppKit.NSButton ck381 { get; set; }

		[Outlet]
		AppKit.NSButton ckAbbrev { get; set; }

		[Outlet]
		AppKit.NSButton ckalwaysUTF { get; set; }

		[Outlet]
		AppKit.NSButton ckCreateGMD { get; set; }

		[Outlet]
		AppKit.NSButton ckDeleteGMD { get; set; }

		[Outlet]
		AppKit.NSButton ckQualifyingData { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpen { get; set; }

		[Outlet]
		AppKit.NSButton cmdProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbSave { get; set; }

		[Outlet]
		AppKit.NSTextField lbSource { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixAbbrev { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdEditFields { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdEditList { get; set; }

		[Outlet]
		AppKit.NSTextField txtSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtSource { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ck040 != null) {
				ck040.Dispose ();
				ck040 = null;
			}

			if (ck260264 != null) {
				ck260264.Dispose ();
				ck260264 = null;
			}

			if (ck336 != null) {
				ck336.Dispose ();
				ck336 = null;
			}

			if (ck337338 != null) {
				ck337338.Dispose ();
				ck337338 = null;
			}

			if (ck344 != null) {
				ck344.Dispose ();
				ck344 = null;
			}

			if (ck345 != null) {
				ck345.Dispose ();
				ck345 = null;
			}

			if (ck346 != null) {
				ck346.Dispose ();
				ck346 = null;
			}

			if (ck347 != null) {
				ck347.Dispose ();
				ck347 = null;
			}

			if (ck380 != null) {
				ck380.Dispose ();
				ck380 = null;
			}

			if (ck381 != null) {
				ck381.Dispose ();
				ck381 = null;
			}

			if (ckAbbrev != null) {
				ckAbbrev.Dispose ();
				ckAbbrev = null;
			}

			if (ckalwaysUTF != null) {
				ckalwaysUTF.Dispose ();
				ckalwaysUTF = null;
			}

			if (ckCreateGMD != null) {
				ckCreateGMD.Dispose ();
				ckCreateGMD = null;
			}

			if (ckDeleteGMD != null) {
				ckDeleteGMD.Dispose ();
				ckDeleteGMD = null;
			}

			if (ckQualifyingData != null) {
				ckQualifyingData.Dispose ();
				ckQualifyingData = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpen != null) {
				cmdOpen.Dispose ();
				cmdOpen = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (matrixAbbrev != null) {
				matrixAbbrev.Dispose ();
				matrixAbbrev = null;
			}

			if (rdEditFields != null) {
				rdEditFields.Dispose ();
				rdEditFields = null;
			}

			if (rdEditList != null) {
				rdEditList.Dispose ();
				rdEditList = null;
			}

			if (txtSave != null) {
				txtSave.Dispose ();
				txtSave = null;
			}

			if (txtSource != null) {
				txtSource.Dispose ();
				txtSource = null;
			}

			if (lbSource != null) {
				lbSource.Dispose ();
				lbSource = null;
			}

			if (lbSave != null) {
				lbSave.Dispose ();
				lbSave = null;
			}
		}
	}
}
