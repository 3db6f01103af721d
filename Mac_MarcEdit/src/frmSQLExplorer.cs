using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
    [Register ("frmSQLExplorer")]
    public class frmSQLExplorer : AppKit.NSWindow
    {
        #region Constructors
        // Called when created from unmanaged code
        public frmSQLExplorer (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public frmSQLExplorer (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// No setup beyond the base class is done here.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }
}
