using Foundation;

namespace Mac_MarcEdit
{
  public partial class frmInputboxController
  {
    [Outlet]
    private AppKit.NSButton cmdCancel { get; set; }

    [Outlet]
    private AppKit.NSButton cmdOK { get; set; }

    [Outlet]
    private AppKit.NSTextField lbMessage { get; set; }

    [Outlet]
    private AppKit.NSTextField txtInput { get; set; }

    private void ReleaseDesignerOutlets()
    {
      if (lbMessage != null)
      {
        lbMessage.Dispose();
        lbMessage = null;
      }

      if (txtInput != null)
      {
        txtInput.Dispose();
        txtInput = null;
      }

      if (cmdOK != null)
      {
        cmdOK.Dispose();
        cmdOK = null;
      }

      if (cmdCancel != null)
      {
        cmdCancel.Dispose();
        cmdCancel = null;
      }
    }
  }
}
