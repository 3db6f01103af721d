using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The XIB looks the class up by this Objective-C name, so renaming it breaks window loading.
    /// </summary>
    [Register("frmPreferences")]
    public class frmPreferences : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public frmPreferences(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmPreferences(NSCoder coder) : base(coder)
        {
        }


        /// <summary>
        /// Outlets are connected by the time this runs, so set up controls here rather than in the
        /// constructors.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
