using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the editor; it only forwards nib loading to the base NSWindow.
	/// </summary>
	[Register ("frmEditXMLFunctions")]
	public class frmEditXMLFunctions : AppKit.NSWindow
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmEditXMLFunctions(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmEditXMLFunctions(NSCoder coder) : base (coder)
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
