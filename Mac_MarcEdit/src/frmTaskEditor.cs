using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmTaskEditor")]
	public class frmTaskEditor : NSWindow
	{
		// Called when created from unmanaged code
		public frmTaskEditor (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmTaskEditor (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
