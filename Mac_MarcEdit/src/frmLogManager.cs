using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the log manager, registered for XIB loading.
	/// </summary>
	[Register ("frmLogManager")]
	public class frmLogManager : NSWindow
	{
		// Called when created from unmanaged code
		public frmLogManager (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmLogManager (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
