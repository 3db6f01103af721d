using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmJumpList")]
	public class frmJumpList : NSWindow
	{
		// Called when created from unmanaged code
		public frmJumpList (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmJumpList (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
