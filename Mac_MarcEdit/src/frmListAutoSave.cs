using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the autosave list, registered for XIB loading.
	/// </summary>
	[Register ("frmListAutoSave")]
	public class frmListAutoSave : NSWindow
	{
		// Called when created from unmanaged code
		public frmListAutoSave (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmListAutoSave (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
