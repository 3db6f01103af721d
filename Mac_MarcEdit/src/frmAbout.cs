using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Window class for the about screen, loaded from its XIB.
	/// </summary>
	[Register("frmAbout")]
	public class frmAbout : AppKit.NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmAbout (nint handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmAbout(NSCoder coder) : base (coder)
		{
		}

		#endregion

        //Custom Method
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            
        }
	}
}
