using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmDelimitedText")]
	public class frmDelimitedText : NSWindow
	{
		// Called when created from unmanaged code
		public frmDelimitedText (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmDelimitedText (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
