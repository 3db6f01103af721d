/*
 * Declares a window class registered with the Objective-C runtime as frmSelectRecords, which adds
 * nothing to NSWindow, and a value type that holds a start and an end offset as 64-bit integers.
 * Both offset fields are public and are assigned together by the constructor.
 */
using System;
using Foundation;
using AppKit;


namespace Mac_MarcEdit
{
    [Register("frmSelectRecords")]
    public class frmSelectRecords : NSWindow
    {
        #region Constructors
        // Called when created from unmanaged code
        public frmSelectRecords(IntPtr handle) : base(handle) { }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmSelectRecords(NSCoder coder) : base(coder) { }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
       }
    }
    #endregion

    public struct RecordOffsets
    {
        public Int64 sOffset;
        public Int64 eOffset;

        public RecordOffsets(Int64 sOffset, Int64 eOffset)
        {
            this.sOffset = sOffset;
            this.eOffset = eOffset;
        }
    }
}
