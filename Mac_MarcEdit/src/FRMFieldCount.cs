/*
 * Declares the native window class registered as frmFieldCount, adding nothing beyond the base
 * NSWindow constructors and nib wake-up.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmFieldCount")]
	public class frmFieldCount : NSWindow
	{
		#region Constructors

		public frmFieldCount (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmFieldCount (NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			
		}


		#endregion
	}
}
