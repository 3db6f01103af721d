using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmCharacterDetection")]
	public class frmCharacterDetection : NSWindow
	{
		// Called when created from unmanaged code
		public frmCharacterDetection (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmCharacterDetection (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
