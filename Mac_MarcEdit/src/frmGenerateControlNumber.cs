using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmGenerateControlNumber")]
	public class frmGenerateControlNumber : NSWindow
	{
		// Called when created from unmanaged code
		public frmGenerateControlNumber (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmGenerateControlNumber (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
