// A stand-in for Xamarin.Mac: AppKit views, controls, cells, menus, fonts, colours and the pasteboard, holding their state in plain fields.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> lSubviews = new List<NSView>();

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }

        public virtual bool Hidden { get; set; }
        public NSView[] Subviews { get { return lSubviews.ToArray(); } }
        public NSView Superview { get; private set; }

        public void AddSubview(NSView aView)
        {
            if (aView.Superview != null)
                aView.RemoveFromSuperview();
            lSubviews.Add(aView);
            aView.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            if (Superview != null)
                Superview.lSubviews.Remove(this);
            Superview = null;
        }

        public virtual void UpdateConstraints()
        {
        }
    }

    public class NSControl : NSView
    {
        public NSControl() { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }

        public event EventHandler Activated;

        public void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, EventArgs.Empty);
        }

        public virtual string StringValue { get; set; } = "";
        public virtual bool Enabled { get; set; } = true;
        public NSFont Font { get; set; }
    }

    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(IntPtr handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }

        public virtual NSCellStateValue State { get; set; }
        public virtual string Title { get; set; } = "";
        public NSImage Image { get; set; }
    }

    public class NSTextField : NSControl
    {
        public NSTextField() { }
        public NSTextField(IntPtr handle) : base(handle) { }
        public NSTextField(NSCoder coder) : base(coder) { }

        public NSColor BackgroundColor { get; set; }
    }

    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(IntPtr handle) : base(handle) { }
        public NSSecureTextField(NSCoder coder) : base(coder) { }
    }

    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> lItems = new List<NSObject>();
        string sValue = "";

        public NSComboBox() { }
        public NSComboBox(IntPtr handle) : base(handle) { }
        public NSComboBox(NSCoder coder) : base(coder) { }

        public nint SelectedIndex { get; private set; } = -1;
        public nint Count { get { return lItems.Count; } }
        public NSObject SelectedValue { get { return SelectedIndex >= 0 && SelectedIndex < lItems.Count ? lItems[(int)SelectedIndex] : null; } }

        // Setting the text selects the item that has that text, or none.
        public override string StringValue
        {
            get { return sValue; }
            set
            {
                sValue = value ?? "";
                SelectedIndex = lItems.FindIndex(o => o.ToString() == sValue);
            }
        }

        public NSObject GetItem(nint index)
        {
            return lItems[(int)index];
        }

        public void Add(NSObject value)
        {
            lItems.Add(value);
        }

        public void RemoveAll()
        {
            lItems.Clear();
            SelectedIndex = -1;
        }

        public void SelectItem(nint index)
        {
            if (index < 0 || index >= lItems.Count)
            {
                SelectedIndex = -1;
                return;
            }
            sValue = lItems[(int)index].ToString();
            SelectedIndex = index;
        }
    }

    public class NSPopUpButton : NSButton
    {
        public NSPopUpButton() { }
        public NSPopUpButton(IntPtr handle) : base(handle) { }
        public NSPopUpButton(NSCoder coder) : base(coder) { }

        public NSMenu Menu { get; set; } = new NSMenu();
        public nint IndexOfSelectedItem { get; private set; } = -1;
        public nint ItemCount { get { return Menu.Count; } }
        public NSMenuItem SelectedItem { get { return IndexOfSelectedItem >= 0 && IndexOfSelectedItem < Menu.Count ? Menu.ItemAt(IndexOfSelectedItem) : null; } }
        public string TitleOfSelectedItem { get { return SelectedItem == null ? null : SelectedItem.Title; } }

        /// <summary>
        /// This appends the item even when another item already has the same title. AppKit first
        /// removes the existing item with that title, so there the count does not grow and title
        /// lookups find the new item.
        /// </summary>
        public void AddItem(string title)
        {
            Menu.AddItem(new NSMenuItem(title));
            if (IndexOfSelectedItem < 0)
                IndexOfSelectedItem = 0;
        }

        public void SelectItem(nint index)
        {
            IndexOfSelectedItem = index >= 0 && index < Menu.Count ? index : -1;
        }

        public void SelectItem(string title)
        {
            IndexOfSelectedItem = Menu.IndexOf(title);
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(IntPtr handle) : base(handle) { }
        public NSImageView(NSCoder coder) : base(coder) { }
    }

    public class NSImage : NSObject
    {
    }

    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(IntPtr handle) : base(handle) { }
        public NSBox(NSCoder coder) : base(coder) { }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView() { }
        public NSScrollView(IntPtr handle) : base(handle) { }
        public NSScrollView(NSCoder coder) : base(coder) { }
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(IntPtr handle) : base(handle) { }
        public NSTableCellView(NSCoder coder) : base(coder) { }
    }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(IntPtr handle) : base(handle) { }
        public NSCell(NSCoder coder) : base(coder) { }
        public NSCell(string aString) { StringValue = aString; Title = aString; }

        public virtual NSCellStateValue State { get; set; }
        public virtual string StringValue { get; set; } = "";
        public virtual string Title { get; set; } = "";
        public virtual bool Enabled { get; set; } = true;
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(IntPtr handle) : base(handle) { }
        public NSActionCell(NSCoder coder) : base(coder) { }
        public NSActionCell(string aString) : base(aString) { }

        public event EventHandler Activated;

        public void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, EventArgs.Empty);
        }
    }

    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell() { }
        public NSButtonCell(IntPtr handle) : base(handle) { }
        public NSButtonCell(NSCoder coder) : base(coder) { }
        public NSButtonCell(string aString) : base(aString) { }
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(IntPtr handle) : base(handle) { }
        public NSTextFieldCell(NSCoder coder) : base(coder) { }
        public NSTextFieldCell(string aString) : base(aString) { }
    }

    public class NSPopUpButtonCell : NSButtonCell
    {
        public NSPopUpButtonCell() { }
        public NSPopUpButtonCell(IntPtr handle) : base(handle) { }
        public NSPopUpButtonCell(NSCoder coder) : base(coder) { }
    }

    // A radio group; one made from a nib has three cells.
    public class NSMatrix : NSControl
    {
        public NSMatrix() { Cells = new NSCell[] { new NSButtonCell(), new NSButtonCell(), new NSButtonCell() }; }
        public NSMatrix(IntPtr handle) : this() { }
        public NSMatrix(NSCoder coder) : this() { }

        public NSCell[] Cells { get; set; }

        public nint SelectedRow
        {
            get { return Array.FindIndex(Cells, c => c.State == NSCellStateValue.On); }
        }

        public void SelectCellAt(nint row, nint column)
        {
            for (int i = 0; i < Cells.Length; i++)
                Cells[i].State = i == row ? NSCellStateValue.On : NSCellStateValue.Off;
        }
    }

    public class NSTabViewItem : NSObject
    {
        public NSView View { get; set; } = new NSView();
    }

    // A tab view made from a nib does not know its tabs: asking for tab N makes tabs up to N.
    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> lItems = new List<NSTabViewItem>();

        public NSTabView() { }
        public NSTabView(IntPtr handle) : base(handle) { }
        public NSTabView(NSCoder coder) : base(coder) { }

        public NSTabViewItem[] Items { get { return lItems.ToArray(); } }
        public NSTabViewItem Selected { get; private set; }
        public nint Count { get { return lItems.Count; } }

        public nint SelectedIndex { get { return lItems.IndexOf(Selected); } }

        public NSTabViewItem Item(nint index)
        {
            // For an index past the last tab, this adds empty tabs until the index exists. AppKit
            // raises a range exception instead.
            while (lItems.Count <= index)
                lItems.Add(new NSTabViewItem());
            return lItems[(int)index];
        }

        public void SelectAt(nint index)
        {
            Selected = Item(index);
        }

        public void Add(NSTabViewItem tabViewItem)
        {
            lItems.Add(tabViewItem);
        }

        public void Remove(NSTabViewItem tabViewItem)
        {
            lItems.Remove(tabViewItem);
            if (Selected == tabViewItem)
                Selected = lItems.Count > 0 ? lItems[0] : null;
        }
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn(string identifier) { Identifier = identifier; }

        public string Identifier { get; set; }
        public NSCell HeaderCell { get; set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public NSTableViewDataSource() { }
        public NSTableViewDataSource(IntPtr handle) : base(handle) { }

        public virtual nint GetRowCount(NSTableView tableView)
        {
            return 0;
        }

        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return null;
        }
    }

    // A table made from a nib has the columns "column1" to "column10".
    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> lColumns = new List<NSTableColumn>();
        readonly SortedSet<long> lSelected = new SortedSet<long>();

        public NSTableView()
        {
            for (int i = 1; i <= 10; i++)
                lColumns.Add(new NSTableColumn("column" + i));
        }

        public NSTableView(IntPtr handle) : this() { }
        public NSTableView(NSCoder coder) : this() { }

        public NSTableViewDataSource DataSource { get; set; }
        public NSColor BackgroundColor { get; set; }

        public nint RowCount { get { return DataSource == null ? 0 : DataSource.GetRowCount(this); } }
        public nint ColumnCount { get { return lColumns.Count; } }
        public nint SelectedRowCount { get { return lSelected.Count; } }
        public nint SelectedRow { get { return lSelected.Count == 0 ? -1 : (nint)lSelected.Min; } }

        public void ReloadData()
        {
            long lCount = RowCount;
            lSelected.RemoveWhere(r => r >= lCount);
        }

        public NSTableColumn[] TableColumns()
        {
            return lColumns.ToArray();
        }

        public NSTableColumn FindTableColumn(NSObject identifier)
        {
            return lColumns.FirstOrDefault(c => c.Identifier == identifier.ToString());
        }

        public void RemoveColumn(NSTableColumn tableColumn)
        {
            lColumns.Remove(tableColumn);
        }

        public bool IsRowSelected(nint row)
        {
            return lSelected.Contains(row);
        }

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            if (!byExtendingSelection)
                lSelected.Clear();
            lSelected.Add(row);
        }

        public void DeselectRow(nint row)
        {
            lSelected.Remove(row);
        }

        public void SelectAll(NSObject sender)
        {
            lSelected.Clear();
            for (long i = 0; i < RowCount; i++)
                lSelected.Add(i);
        }

        public void DeselectAll(NSObject sender)
        {
            lSelected.Clear();
        }
    }

    public class NSTextViewDelegate : NSObject
    {
        public virtual bool ShouldChangeTextInRange(NSTextView textView, NSRange affectedCharRange, string replacementString)
        {
            return true;
        }

        public virtual bool ShouldChangeTextInRanges(NSTextView textView, NSValue[] affectedRanges, string[] replacementStrings)
        {
            return true;
        }

        public virtual void TextDidChange(NSNotification notification)
        {
        }
    }

    public class NSText : NSView
    {
        string sValue = "";

        public NSText() { }
        public NSText(IntPtr handle) : base(handle) { }
        public NSText(NSCoder coder) : base(coder) { }

        public virtual string Value
        {
            get { return sValue; }
            set
            {
                sValue = value ?? "";
                if (SelectedRange.Location + SelectedRange.Length > sValue.Length)
                    SelectedRange = new NSRange(sValue.Length, 0);
            }
        }

        public NSRange SelectedRange { get; set; }
        public NSFont Font { get; set; }
        public bool Editable { get; set; } = true;

        /// <summary>
        /// This body does nothing in this stub, while AppKit scrolls the enclosing scroll view
        /// until the range is visible.
        /// </summary>
        public void ScrollRangeToVisible(NSRange range)
        {
        }
    }

    public class NSTextView : NSText
    {
        public NSTextView() { }
        public NSTextView(IntPtr handle) : base(handle) { }
        public NSTextView(NSCoder coder) : base(coder) { }

        public NSTextViewDelegate Delegate { get; set; }
        public bool AutomaticDashSubstitutionEnabled { get; set; }
        public bool AutomaticLinkDetectionEnabled { get; set; }
        public bool AutomaticDataDetectionEnabled { get; set; }
        public bool AutomaticQuoteSubstitutionEnabled { get; set; }
        public bool AutomaticSpellingCorrectionEnabled { get; set; }
        public bool AutomaticTextReplacementEnabled { get; set; }

        public NSArray SelectedRanges { get { return new NSArray(NSValue.FromRange(SelectedRange)); } }

        public void SetSelectedRange(NSRange charRange)
        {
            SelectedRange = charRange;
        }

        // What typing does: the delegate is asked, the text changes, the delegate is told.
        internal void TypeValue(string sText)
        {
            if (Delegate != null && !Delegate.ShouldChangeTextInRange(this, new NSRange(0, Value.Length), sText))
                return;
            Value = sText;
            if (Delegate != null)
                Delegate.TextDidChange(new NSNotification { Name = "NSTextDidChangeNotification", Object = this });
        }
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> lItems = new List<NSMenuItem>();

        public NSMenu() { }
        public NSMenu(string title) { Title = title; }

        public string Title { get; set; } = "";
        public nint Count { get { return lItems.Count; } }

        public void AddItem(NSMenuItem newItem)
        {
            lItems.Add(newItem);
        }

        public void RemoveAllItems()
        {
            lItems.Clear();
        }

        public NSMenuItem ItemAt(nint index)
        {
            return lItems[(int)index];
        }

        public NSMenuItem ItemWithTitle(string title)
        {
            return lItems.FirstOrDefault(i => i.Title == title);
        }

        internal int IndexOf(string title)
        {
            return lItems.FindIndex(i => i.Title == title);
        }
    }

    public class NSMenuItem : NSObject
    {
        NSMenu oMenu;

        public NSMenuItem() { }
        public NSMenuItem(IntPtr handle) : base(handle) { }
        public NSMenuItem(NSCoder coder) : base(coder) { }
        public NSMenuItem(string title) { Title = title; }

        public event EventHandler Activated;

        public void RaiseActivated()
        {
            if (Activated != null)
                Activated(this, EventArgs.Empty);
        }

        public string Title { get; set; } = "";
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }

        // A menu item from a nib that holds other items: its menu.
        public NSMenu Menu
        {
            get
            {
                if (oMenu == null)
                    oMenu = new NSMenu(Title);
                return oMenu;
            }
            set { oMenu = value; }
        }
    }

    public class NSToolbar : NSObject
    {
        public NSToolbar() { }
        public NSToolbar(IntPtr handle) : base(handle) { }
        public NSToolbar(NSCoder coder) : base(coder) { }
    }

    public class NSColor : NSObject
    {
        public string Name { get; private set; }

        NSColor(string name) { Name = name; }

        public static NSColor White { get; } = new NSColor("White");
        public static NSColor Red { get; } = new NSColor("Red");
        public static NSColor Green { get; } = new NSColor("Green");

        public override string ToString()
        {
            return Name;
        }
    }

    public class NSFont : NSObject
    {
        public string FontName { get; private set; }
        public nfloat PointSize { get; private set; }

        NSFont(string name, nfloat size)
        {
            FontName = name;
            PointSize = size;
        }

        /// <summary>
        /// This always builds a font, whatever the name. AppKit returns null when no font has that
        /// name, so the stub never takes a caller's null path.
        /// </summary>
        public static NSFont FromFontName(string fontName, nfloat fontSize)
        {
            return new NSFont(fontName, fontSize);
        }

        public static NSFont UserFontOfSize(nfloat fontSize)
        {
            return new NSFont("Helvetica", fontSize);
        }
    }

    public class NSFontManager : NSObject
    {
        /// <summary>
        /// This is a fixed list of five names. AppKit lists the fonts installed on the machine, so
        /// a name missing here may exist there, and the other way round.
        /// </summary>
        public string[] AvailableFonts { get { return new string[] { "Courier", "Helvetica", "Menlo", "Monaco", "Times" }; } }
    }

    public class NSStringAttributes : NSObject
    {
        public NSFont Font { get; set; }
    }

    public static class NSStringDrawing
    {
        // A rough size: each character is 0.6 of the font size wide, a line 1.2 of it high (13 points by default).
        public static CGSize StringSize(this string str, NSStringAttributes attributes)
        {
            double dSize = attributes != null && attributes.Font != null ? (double)attributes.Font.PointSize : 13;
            return new CGSize((nfloat)(str.Length * dSize * 0.6), (nfloat)(dSize * 1.2));
        }
    }

    public class NSPasteboard : NSObject
    {
        /// <summary>
        /// This pasteboard is a dictionary held in the process and shared by every caller. It never
        /// reaches the system clipboard, so other applications neither see nor fill it.
        /// </summary>
        static readonly NSPasteboard oGeneral = new NSPasteboard();
        readonly Dictionary<string, string> dItems = new Dictionary<string, string>();

        public static NSPasteboard GeneralPasteboard { get { return oGeneral; } }

        /// <summary>
        /// This ignores the type list and the owner, and always returns 1. AppKit returns the
        /// pasteboard's change count, which rises with each declaration.
        /// </summary>
        public nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            dItems.Clear();
            return 1;
        }

        public bool SetStringForType(string str, string dataType)
        {
            dItems[dataType] = str;
            return true;
        }

        public string GetStringForType(string dataType)
        {
            string s;
            return dItems.TryGetValue(dataType, out s) ? s : null;
        }
    }
}
