using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmExportSettingsController")]
	partial class frmExportSettingsController
	{
		[Outlet]
		AppKit.NSButton ckConfig { get; set; }

		[Outlet]
		AppKit.NSButton ckTasks { get; set; }

		[Outlet]
		AppKit.NSButton ckTemplates { get; set; }

		[Outlet]
		AppKit.NSButton ckXSLT { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdExport { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (ckConfig != null) {
				ckConfig.Dispose ();
				ckConfig = null;
			}

			if (ckXSLT != null) {
				ckXSLT.Dispose ();
				ckXSLT = null;
			}

			if (ckTasks != null) {
				ckTasks.Dispose ();
				ckTasks = null;
			}

			if (ckTemplates != null) {
				ckTemplates.Dispose ();
				ckTemplates = null;
			}

			if (cmdExport != null) {
				cmdExport.Dispose ();
				cmdExport = null;
			}
		}
	}
}
