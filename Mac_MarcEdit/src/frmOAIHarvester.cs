/*
 * Declares the harvester window type under its nib class name; construction and nib wake-up pass
 * straight through to NSWindow.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmOAIHarvester")]
	public class frmOAIHarvester : NSWindow
	{
		public frmOAIHarvester (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmOAIHarvester (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}


}
