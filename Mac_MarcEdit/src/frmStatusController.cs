/*
 * Controller for the status window. It loads the nib named frmStatus, sizes its labels once the
 * nib wakes, and lets callers replace the single status line through SetStatus.
 */
using System;

using Foundation;
using CoreGraphics;
using AppKit;

namespace Mac_MarcEdit
{
    [Register("frmStatusController")]
    public class frmStatusController : NSWindowController
    {
		#region Constructors

		public frmStatusController(IntPtr handle) : base (handle)
		{
		}
		
		[Export("initWithCoder:")]
		public frmStatusController(NSCoder coder) : base(coder)
		{
		}

		public frmStatusController() : base("frmStatus")
		{
		}

		#endregion

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
		}
        /// <summary>
        /// Calls DoEvents straight after setting the text, so callers running a long job in the
        /// same handler can show progress between steps.
        /// </summary>
        public void SetStatus(String s)
        {
            helpers h = new helpers();
            this.lbStatus.StringValue = s;
            h.DoEvents();
        }

		//strongly typed window accessor
		public new frmStatus Window
		{
			get
			{
				return (frmStatus)base.Window;
			}
		}

		[Outlet]
        AppKit.NSTextFieldCell lbStatus { get; set; }

		void ReleaseDesignerOutlets ()
		{
            if (this.lbStatus != null)
			{
                this.lbStatus.Dispose();
                this.lbStatus = null;
			}
		}
    }
}
