/*
 * Lets every text edit through unchanged and, after each change, sets the editor's txt_change
 * flag, which the window delegate checks before closing.
 */
namespace Mac_MarcEdit
{
	using AppKit;
	using CoreGraphics;
	using Foundation;

	public class TextViewDelegate: NSTextViewDelegate
	{
		private frmMarcEditorController pEditor;

		public TextViewDelegate (frmMarcEditorController objm) : base()
		{
			this.pEditor = objm;
		}

		public override bool ShouldChangeTextInRange (NSTextView textView, NSRange affectedCharRange, string replacementString)
		{
			return true;
		}

		public override bool ShouldChangeTextInRanges (NSTextView textView, NSValue[] affectedRanges, string[] replacementStrings)
		{
			return true;
		}

		public override void TextDidChange (NSNotification notification)
		{
			// Any change marks the content unsaved, even one that restores earlier text.
			this.pEditor.txt_change = true;
		}
	}
}
