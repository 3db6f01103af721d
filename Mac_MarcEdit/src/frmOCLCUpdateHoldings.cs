using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the holdings window, registered for XIB loading.
	/// </summary>
	[Register ("frmOCLCUpdateHoldings")]
	public class frmOCLCUpdateHoldings : NSWindow
	{
		// Called when created from unmanaged code
		public frmOCLCUpdateHoldings (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmOCLCUpdateHoldings (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
