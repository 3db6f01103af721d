using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateCutters")]
	public class frmGenerateCutters : NSWindow
	{
		// Called when created from unmanaged code
		public frmGenerateCutters (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateCutters (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
