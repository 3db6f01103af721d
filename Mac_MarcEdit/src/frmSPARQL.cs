using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmSPARQL")]
	public class frmSPARQL : NSWindow
	{
		// Called when created from unmanaged code
		public frmSPARQL (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmSPARQL (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
