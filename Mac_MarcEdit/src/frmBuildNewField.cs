using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmBuildNewField")]
	public class frmBuildNewField : NSWindow
	{
		// Called when created from unmanaged code
		public frmBuildNewField (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmBuildNewField (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
