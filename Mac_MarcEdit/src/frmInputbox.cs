using System;
using System.Linq;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmInputbox")]
    public partial class frmInputbox : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmInputbox (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmInputbox (NSCoder coder) : base (coder)
        {
        }
        #endregion

    /// <summary>
    /// Window class for the single-line input dialog; the controller does all setup.
    /// </summary>
    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }
  }
}
