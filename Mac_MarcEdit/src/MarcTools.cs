/*
 * NSWindow subclass registered as "MarcTools" so nib loading can create it from a native handle or
 * coder.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	[Register ("MarcTools")]
	public class MarcTools : NSWindow {
		public MarcTools (IntPtr handle) : base (handle) {
		}
		
		[Export ("initWithCoder:")]
		public MarcTools (NSCoder coder) : base (coder) {
		}

		public override void AwakeFromNib () {
			base.AwakeFromNib ();
		}
	}
}
