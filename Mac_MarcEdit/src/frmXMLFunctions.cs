using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the function list; it only forwards nib loading to the base NSWindow and
	/// holds no state of its own.
	/// </summary>
	[Register ("frmXMLFunctions")]
	public class frmXMLFunctions : AppKit.NSWindow
	{
		#region Constructors
		// Called when created from unmanaged code
		public frmXMLFunctions(IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmXMLFunctions(NSCoder coder) : base (coder)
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
