/*
 * Declares an AppKit window class that the Objective-C runtime can create from a nib, adding
 * nothing to the base behaviour.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmMARCUtilities")]
    public class frmMARCUtilities : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmMARCUtilities(nint handle) : base(handle)
        {
        }

        #endregion

        #region "IGeneratedRegister Implementation"

        /// <summary>
        /// Used when the window is decoded from an archived interface file.
        /// </summary>
        [Export("initWithCoder:")]
        public frmMARCUtilities(NSCoder coder) : base(coder)
        {
        }
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
