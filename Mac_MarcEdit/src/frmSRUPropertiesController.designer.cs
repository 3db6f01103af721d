using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmSRUPropertiesController")]
	partial class frmSRUPropertiesController
	{
		[Outlet]
		AppKit.NSButton ckShow { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbProfile { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbSchema { get; set; }

		[Outlet]
		AppKit.NSComboBox cmbVersion { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdProfileHelp { get; set; }

		[Outlet]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet]
		AppKit.NSTextField txtAdditionalParams { get; set; }

		[Outlet]
		AppKit.NSTextField txtAuthor { get; set; }

		[Outlet]
		AppKit.NSTextField txtCustomProfile { get; set; }

		[Outlet]
		AppKit.NSTextField txtISBN { get; set; }

		[Outlet]
		AppKit.NSTextField txtISSN { get; set; }

		[Outlet]
		AppKit.NSTextField txtKeyword { get; set; }

		[Outlet]
		AppKit.NSTextField txtName { get; set; }

		[Outlet]
		AppKit.NSTextField txtRecNumber { get; set; }

		[Outlet]
		AppKit.NSTextField txtSubject { get; set; }

		[Outlet]
		AppKit.NSTextField txtTitle { get; set; }

		[Outlet]
		AppKit.NSTextField txtURL { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (txtKeyword != null) {
				txtKeyword.Dispose ();
				txtKeyword = null;
			}

			if (txtRecNumber != null) {
				txtRecNumber.Dispose ();
				txtRecNumber = null;
			}

			if (txtISSN != null) {
				txtISSN.Dispose ();
				txtISSN = null;
			}

			if (txtName != null) {
				txtName.Dispose ();
				txtName = null;
			}

			if (txtURL != null) {
				txtURL.Dispose ();
				txtURL = null;
			}

			if (cmbVersion != null) {
				cmbVersion.Dispose ();
				cmbVersion = null;
			}

			if (cmbSchema != null) {
				cmbSchema.Dispose ();
				cmbSchema = null;
			}

			if (cmbProfile != null) {
				cmbProfile.Dispose ();
				cmbProfile = null;
			}

			if (txtTitle != null) {
				txtTitle.Dispose ();
				txtTitle = null;
			}

			if (txtAuthor != null) {
				txtAuthor.Dispose ();
				txtAuthor = null;
			}

			if (txtSubject != null) {
				txtSubject.Dispose ();
				txtSubject = null;
			}

			if (txtISBN != null) {
				txtISBN.Dispose ();
				txtISBN = null;
			}

			if (txtAdditionalParams != null) {
				txtAdditionalParams.Dispose ();
				txtAdditionalParams = null;
			}

			if (ckShow != null) {
				ckShow.Dispose ();
				ckShow = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (txtCustomProfile != null) {
				txtCustomProfile.Dispose ();
				txtCustomProfile = null;
			}

			if (cmdProfileHelp != null) {
				cmdProfileHelp.Dispose ();
				cmdProfileHelp = null;
			}
		}
	}
}
