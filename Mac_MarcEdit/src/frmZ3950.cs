using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmZ3950")]
	public class frmZ3950 : NSWindow
	{
		// Called when created from unmanaged code
		public frmZ3950 (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmZ3950 (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
