using Foundation;

namespace Mac_MarcEdit
{
  public partial class frmFindReplaceController
  {
    [Outlet]
    private AppKit.NSButton ckExactMatch { get; set; }

    [Outlet]
    private AppKit.NSButton ckFile { get; set; }

    [Outlet]
    private AppKit.NSButton ckFindMatchCase { get; set; }

    [Outlet]
    private AppKit.NSButton ckFindUseRegularExpressions { get; set; }

    [Outlet]
    private AppKit.NSButton ckPerformConditional { get; set; }

    [Outlet]
    private AppKit.NSButton ckReplaceMatchCase { get; set; }

    [Outlet]
    private AppKit.NSButton ckReplaceMultiline { get; set; }

    [Outlet]
    private AppKit.NSButton ckReplaceUseRegularExpressions { get; set; }

    [Outlet]
    private AppKit.NSComboBox cmbConditionalType { get; set; }

    [Outlet]
    private AppKit.NSButton cmdFindAll { get; set; }

    [Outlet]
    private AppKit.NSButton cmdFindClose { get; set; }

    [Outlet]
    private AppKit.NSButton cmdRConditionalOpen { get; set; }

    [Outlet]
    private AppKit.NSButton cmdReplaceAll { get; set; }

    [Outlet]
    private AppKit.NSButton cmdReplaceClose { get; set; }

    [Outlet]
    private AppKit.NSButton cmdROpen { get; set; }

    [Outlet]
    private AppKit.NSButton cmdRReplaceOpen { get; set; }

    [Outlet]
    private AppKit.NSTextField lb_R_Status { get; set; }

    [Outlet]
    private AppKit.NSTextField lbIf { get; set; }

    [Outlet]
    private AppKit.NSTabView tabContainer { get; set; }

    [Outlet]
    private AppKit.NSTextField txtConditionalText { get; set; }

    [Outlet]
    private AppKit.NSTextField txtFindFindText { get; set; }

    [Outlet]
    private AppKit.NSTextField txtReplaceFind { get; set; }

    [Outlet]
    private AppKit.NSTextField txtReplaceReplace { get; set; }

    private void ReleaseDesignerOutlets()
    {
      if (ckFile != null)
      {
        ckFile.Dispose();
        ckFile = null;
      }

      if (ckFindMatchCase != null)
      {
        ckFindMatchCase.Dispose();
        ckFindMatchCase = null;
      }

      if (ckFindUseRegularExpressions != null)
      {
        ckFindUseRegularExpressions.Dispose();
        ckFindUseRegularExpressions = null;
      }

      if (ckPerformConditional != null)
      {
        ckPerformConditional.Dispose();
        ckPerformConditional = null;
      }

      if (ckReplaceMatchCase != null)
      {
        ckReplaceMatchCase.Dispose();
        ckReplaceMatchCase = null;
      }

      if (ckReplaceMultiline != null)
      {
        ckReplaceMultiline.Dispose();
        ckReplaceMultiline = null;
      }

      if (ckReplaceUseRegularExpressions != null)
      {
        ckReplaceUseRegularExpressions.Dispose();
        ckReplaceUseRegularExpressions = null;
      }

      if (cmbConditionalType != null)
      {
        cmbConditionalType.Dispose();
        cmbConditionalType = null;
      }

      if (cmdFindAll != null)
      {
        cmdFindAll.Dispose();
        cmdFindAll = null;
      }

      if (cmdFindClose != null)
      {
        cmdFindClose.Dispose();
        cmdFindClose = null;
      }

      if (cmdRConditionalOpen != null)
      {
        cmdRConditionalOpen.Dispose();
        cmdRConditionalOpen = null;
      }

      if (cmdReplaceAll != null)
      {
        cmdReplaceAll.Dispose();
        cmdReplaceAll = null;
      }

      if (cmdReplaceClose != null)
      {
        cmdReplaceClose.Dispose();
        cmdReplaceClose = null;
      }

      if (cmdROpen != null)
      {
        cmdROpen.Dispose();
        cmdROpen = null;
      }

      if (cmdRReplaceOpen != null)
      {
        cmdRReplaceOpen.Dispose();
        cmdRReplaceOpen = null;
      }

      if (lb_R_Status != null)
      {
        lb_R_Status.Dispose();
        lb_R_Status = null;
      }

      if (lbIf != null)
      {
        lbIf.Dispose();
        lbIf = null;
      }

      if (tabContainer != null)
      {
        tabContainer.Dispose();
        tabContainer = null;
      }

      if (txtConditionalText != null)
      {
        txtConditionalText.Dispose();
        txtConditionalText = null;
      }

      if (txtFindFindText != null)
      {
        txtFindFindText.Dispose();
        txtFindFindText = null;
      }

      if (txtReplaceFind != null)
      {
        txtReplaceFind.Dispose();
        txtReplaceFind = null;
      }

      if (txtReplaceReplace != null)
      {
        txtReplaceReplace.Dispose();
        txtReplaceReplace = null;
      }

      if (ckExactMatch != null)
      {
        ckExactMatch.Dispose();
        ckExactMatch = null;
      }
    }
  }
}
