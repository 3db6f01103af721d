using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("fmrBrowseDatabaseSelector")]
	public class fmrBrowseDatabaseSelector : NSWindow
	{
		// Called when created from unmanaged code
		public fmrBrowseDatabaseSelector (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public fmrBrowseDatabaseSelector (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
