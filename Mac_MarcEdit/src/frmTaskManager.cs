using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmTaskManager")]
	public class frmTaskManager : NSWindow
	{
		// Called when created from unmanaged code
		public frmTaskManager (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmTaskManager (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
