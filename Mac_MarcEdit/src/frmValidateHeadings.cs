using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmValidateHeadings")]
	public class frmValidateHeadings : NSWindow
	{
		// Called when created from unmanaged code
		public frmValidateHeadings (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmValidateHeadings (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
