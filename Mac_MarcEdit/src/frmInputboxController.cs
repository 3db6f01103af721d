/*
 * Shows a modal prompt and captures one line of text. Callers set WindowTitle, WindowMessage and
 * DefaultValue before the window loads, because AwakeFromNib copies them into the controls once.
 * OK, or Return in a non-blank field, copies the text to UserInput. Both then go through the
 * Cancel path, which ends the modal session and closes the window.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmInputboxController")]
    public partial class frmInputboxController : NSWindowController
    {
        /// <summary>
        /// Stays empty unless OK or Return stored the field text, so after a cancel it still holds
        /// its earlier value.
        /// </summary>
        private string pUserInput = string.Empty;
        private string pWindowTitle = string.Empty;
        private string pMessage = string.Empty;
        private string pDefaultValue = string.Empty;

        public string UserInput
        {
            get { return pUserInput; }
            set { pUserInput = value; }
        }
        public string WindowTitle
        {
            get { return pWindowTitle; }
            set { pWindowTitle = value; }
        }
        public string WindowMessage
        {
            get { return pMessage; }
            set { pMessage = value; }
        }
        public string DefaultValue
        {
            get { return pDefaultValue; }
            set { pDefaultValue = value; }
        }

        #region Constructors

        // Called when created from unmanaged code
        public frmInputboxController (IntPtr handle) : base (handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmInputboxController (NSCoder coder) : base (coder)
        {
        }

    // Call to load from the XIB/NIB file
    public frmInputboxController () : base ("frmInputbox")
    {
    }
    #endregion

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();

      //Events
      this.cmdCancel.Activated += CmdCancel_Activated;
      this.cmdOK.Activated += CmdOK_Activated;
      this.txtInput.Activated += TxtInput_Activated;

      // Copied only at nib load; later changes to these properties do not update the window.
      this.lbMessage.StringValue = this.WindowMessage;
      this.Window.Title = this.WindowTitle;
      this.txtInput.StringValue = this.DefaultValue;

      helpers h = new helpers();
      h.SizeLabels(this.Window, null);
    }

    private void TxtInput_Activated(object sender, EventArgs e)
    {
      helpers h = new helpers();
      // Whitespace-only text does nothing, so Return on "  " leaves the window open; any other
      // text is submitted untrimmed.
      if(this.txtInput.StringValue.Trim().Length > 0)
      {
        this.CmdOK_Activated(sender, new EventArgs());
      }
    }

    /// <summary>
    /// OK
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdOK_Activated(object sender, EventArgs e)
    {
      this.UserInput = this.txtInput.StringValue;
      this.CmdCancel_Activated(sender, new EventArgs());
    }

    /// <summary>
    /// Cancel
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CmdCancel_Activated(object sender, EventArgs e)
    {
      // OK and Cancel both end the modal session with code 1, so the caller tells them apart only
      // through UserInput.
      NSApplication.SharedApplication.StopModalWithCode(1);
      this.Close();
    }

    //strongly typed window accessor
    public new frmInputbox Window
    {
      get
      {
        return (frmInputbox)base.Window;
      }
    }
  }
}
