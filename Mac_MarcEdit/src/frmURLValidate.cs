using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmURLValidate")]
	public class frmURLValidate : NSWindow
	{
		// Called when created from unmanaged code
		public frmURLValidate (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmURLValidate (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
