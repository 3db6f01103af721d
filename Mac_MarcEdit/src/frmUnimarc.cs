using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmUnimarc")]
    public class frmUnimarc : AppKit.NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmUnimarc (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmUnimarc (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// The window needs no extra setup; the controller hooks all events.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
