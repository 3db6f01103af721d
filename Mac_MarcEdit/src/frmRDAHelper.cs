/*
 * NSWindow subclass registered as frmRDAHelper. AppKit builds it from a native handle or a nib
 * coder, and AwakeFromNib only defers to the base.
 */
using System;
using Foundation;
using AppKit;


namespace Mac_MarcEdit
{

    [Register("frmRDAHelper")]
    public class frmRDAHelper : NSWindow
    {
        public frmRDAHelper (IntPtr handle) : base (handle)
        {}

        [Export ("initWithCoder:")]
        public frmRDAHelper (NSCoder coder) : base (coder)
        {}


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
