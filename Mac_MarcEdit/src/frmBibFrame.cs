/*
 * NSWindow subclass created from the nib by handle or coder; its controller reaches it by casting
 * its Window property.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmBibFrame : AppKit.NSWindow
	{
		public frmBibFrame(IntPtr handle) : base(handle)
		{

		}

		[Export("initWithCoder:")]
		public frmBibFrame(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
