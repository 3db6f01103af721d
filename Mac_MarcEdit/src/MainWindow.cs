using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Main application window class, loaded from its XIB.
	/// </summary>
	[Register("MainWindow")]
	public class MainWindow : AppKit.NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainWindow (nint handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainWindow(NSCoder coder) : base (coder)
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
