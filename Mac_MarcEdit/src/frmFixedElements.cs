using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmFixedElements")]
	public class frmFixedElements : NSWindow
	{
		// Called when created from unmanaged code
		public frmFixedElements (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFixedElements (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
