using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	/// <summary>
	/// Window class registered under this name so the nib can create it; it adds no behaviour of
	/// its own.
	/// </summary>
	[Register ("frmOCLCClassify")]
	public class frmOCLCClassify : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmOCLCClassify (nint handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmOCLCClassify (NSCoder coder) : base (coder)
		{
		}

		#endregion
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
