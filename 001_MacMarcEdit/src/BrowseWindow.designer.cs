using Foundation;

namespace Mac_MarcEdit
{
	[Register ("BrowseWindow")]
	partial class BrowseWindow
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
