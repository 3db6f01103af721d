using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmOpenRefine")]
	public class frmOpenRefine : NSWindow
	{
		// Called when created from unmanaged code
		public frmOpenRefine (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmOpenRefine (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
