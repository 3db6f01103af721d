using Foundation;

namespace Mac_MarcEdit
{
  public partial class frmUpdateNotificationController
  {
    [Outlet]
    private AppKit.NSButton cmdClose { get; set; }

    [Outlet]
    private AppKit.NSButton cmdDownload { get; set; }

    [Outlet]
    private AppKit.NSTextView txtTextEditor { get; set; }

    private void ReleaseDesignerOutlets()
    {
      if (cmdDownload != null)
      {
        cmdDownload.Dispose();
        cmdDownload = null;
      }

      if (cmdClose != null)
      {
        cmdClose.Dispose();
        cmdClose = null;
      }

      if (txtTextEditor != null)
      {
        txtTextEditor.Dispose();
        txtTextEditor = null;
      }
    }
  }
}
