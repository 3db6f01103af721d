using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Frm build links.
    /// </summary>
    [Register("frmBuildLinks")]
    public class frmBuildLinks: NSWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Mac_MarcEdit.frmBuildLinks"/> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public frmBuildLinks(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Mac_MarcEdit.frmBuildLinks"/> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public frmBuildLinks(NSCoder coder)
            : base(coder){

        }

        /// <summary>
        /// No setup beyond the base class; the window's behaviour lives in its controller.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
