using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for frmDuplicate; it only forwards nib loading to the base NSWindow.
	/// </summary>
	[Register ("frmDuplicate")]
	public class frmDuplicate : NSWindow
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmDuplicate(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmDuplicate(NSCoder coder) : base (coder)
		{
		}
		#endregion

		#region Public Methods
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
		#endregion
	}
}
