using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmMarcEditorBatchEdits")]
	public class frmMarcEditorBatchEdits : NSWindow
	{
		// Called when created from unmanaged code
		public frmMarcEditorBatchEdits (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmMarcEditorBatchEdits (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
