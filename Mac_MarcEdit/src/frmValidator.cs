using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	[Register ("frmValidator")]
	public partial class frmValidator : NSWindow {

		#region Constructors

		// Called when created from unmanaged code
		public frmValidator (IntPtr handle) : base (handle) {}
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmValidator (NSCoder coder) : base (coder) {}

		#endregion

		/// <summary>
		/// Only defers to the base class.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
