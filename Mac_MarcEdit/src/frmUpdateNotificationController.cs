/*
 * Shows a notification text with Download and Close buttons. Download opens
 * clsGlobal.MacDownloadURI through helpers.ShellOpen, and Close only closes the window.
 * LoadMessage writes into the text view outlet, so the window must be loaded before it is called.
 */
using System;
using System.Diagnostics;
using System.Linq;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
  [Register("frmUpdateNotificationController")]
  public partial class frmUpdateNotificationController : NSWindowController
  {
    #region Constructors

    // Called when created from unmanaged code
    public frmUpdateNotificationController(IntPtr handle) : base(handle)
    {
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public frmUpdateNotificationController(NSCoder coder) : base(coder)
    {
    }

    // Call to load from the XIB/NIB file
    public frmUpdateNotificationController() : base("frmUpdateNotification")
    {
    }
    #endregion


    public override void AwakeFromNib()
    {
      base.AwakeFromNib();

      //Events
      cmdClose.Activated += CmdClose_Activated;
      cmdDownload.Activated += CmdDownload_Activated;

      helpers h = new helpers();
      h.SizeLabels(Window, null);
    }

    private void CmdDownload_Activated(object sender, EventArgs e)
    {
      helpers.ShellOpen(clsGlobal.MacDownloadURI);
    }

    private void CmdClose_Activated(object sender, EventArgs e)
    {
      this.Close();
    }

    //strongly typed window accessor
    public frmUpdateNotification Window
    {
      get
      {
        return (frmUpdateNotification)base.Window;
      }
    }

    public void LoadMessage(string sNotification)
    {
      // txtTextEditor exists only once the nib is loaded, for example after Window has been read.
      txtTextEditor.Value = sNotification;
    }
  }
}
