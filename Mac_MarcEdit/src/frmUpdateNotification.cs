using AppKit;
using System;
using System.Linq;
using Foundation;

namespace Mac_MarcEdit
{
  [Register("frmUpdateNotification")]
  public partial class frmUpdateNotification : NSWindow
  {
    #region Constructors

    // Called when created from unmanaged code
    public frmUpdateNotification(IntPtr handle) : base(handle)
    {
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public frmUpdateNotification(NSCoder coder) : base(coder)
    {
    }
#endregion

    /// <summary>
    /// Window class loaded from the frmUpdateNotification XIB; adds no behaviour of its own, so
    /// outlets and events live on the controller.
    /// </summary>
    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }
  }
}
