using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class registered under this name so the XIB can instantiate it; the controller casts
	/// its base Window to this type.
	/// </summary>
	[Register ("OCLCBulkDownload")]
	public class OCLCBulkDownload : NSWindow
	{
		// Called when created from unmanaged code
		public OCLCBulkDownload (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public OCLCBulkDownload (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
