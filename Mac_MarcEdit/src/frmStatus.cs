/*
 * Window class for the status nib; it adds no outlets or behaviour, and frmStatusController drives
 * its single status label.
 */
using System;

using Foundation;
using CoreGraphics;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmStatus")]
    public class frmStatus : NSWindow
    {
		#region Constructors

		public frmStatus(IntPtr handle) : base (handle)
		{
		}
		
		[Export("initWithCoder:")]
		public frmStatus(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		#endregion

		private void ReleaseDesignerOutlets ()
		{

		}
    }
}
