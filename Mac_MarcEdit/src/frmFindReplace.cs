using System;
using System.Linq;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmFindReplace")]
    public partial class frmFindReplace : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmFindReplace (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmFindReplace (NSCoder coder) : base (coder)
        {
        }

    /// <summary>
    /// Window class for the find and replace dialog; the controller does all setup.
    /// </summary>
    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }
    #endregion
  }
}
