using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmSRUProperties : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmSRUProperties (IntPtr handle) : base (handle)
		{
			// Both constructors call Initialize, so setup runs on either creation path.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmSRUProperties (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

        /// <summary>
        /// Runs after the nib's outlets are connected; keep the base call.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
