using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
  /// <summary>
  /// Editor window class registered for the XIB; behaviour lives on its controller.
  /// </summary>
  [Register("frmMarcEditor")]
  public class frmMarcEditor : NSWindow
  {
    #region Constructors

    // Called when created from unmanaged code
    public frmMarcEditor(IntPtr handle) : base(handle)
    {
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public frmMarcEditor(NSCoder coder) : base(coder)
    {
    }
    #endregion

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }
  }
}
