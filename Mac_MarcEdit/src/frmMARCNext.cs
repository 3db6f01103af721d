using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmMARCNext")]
	public class frmMARCNext : NSWindow
	{
		// Called when created from unmanaged code
		public frmMARCNext (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMARCNext (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
