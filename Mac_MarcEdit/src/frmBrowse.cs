using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmBrowse")]
	public class frmBrowse : NSWindow
	{
		// Called when created from unmanaged code
		public frmBrowse (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmBrowse (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
