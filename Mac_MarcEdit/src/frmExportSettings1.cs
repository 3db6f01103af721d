/*
 * NSWindow subclass instantiated from the nib by handle or coder, with no behaviour beyond the
 * base window.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmExportSettings : AppKit.NSWindow
	{
		public frmExportSettings(IntPtr handle) : base(handle)
		{

		}

		[Export("initWithCoder:")]
		public frmExportSettings(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
