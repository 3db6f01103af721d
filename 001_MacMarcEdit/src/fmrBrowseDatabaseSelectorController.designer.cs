using Foundation;

namespace Mac_MarcEdit
{
	[Register ("fmrBrowseDatabaseSelectorController")]
	partial class fmrBrowseDatabaseSelectorController
	{
		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}
		}
	}
}
