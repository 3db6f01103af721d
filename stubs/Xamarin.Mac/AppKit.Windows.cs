// A stand-in for Xamarin.Mac: AppKit windows, window controllers with lazy nib loading, alerts and the open/save panels, all reported on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender)
        {
            return true;
        }

        public virtual void WillClose(NSNotification notification)
        {
        }
    }

    public class NSWindow : NSResponder
    {
        string sTitle = "";

        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(nint handle) : base((IntPtr)handle) { }
        public NSWindow(NSCoder coder) : base(coder) { }

        public event EventHandler WillClose;

        public string Title { get { return sTitle; } set { sTitle = value ?? ""; } }
        public CGRect Frame { get; private set; } = new CGRect(0, 0, 800, 600);
        public CGSize MinSize { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSView ContentView { get; set; } = new NSView();
        public NSWindowDelegate Delegate { get; set; }
        public NSWindowController WindowController { get; set; }
        internal string NibName { get; set; }

        // What the user sees at the top of the window: its title, else its registered name.
        internal string DisplayName
        {
            get
            {
                if (sTitle != "")
                    return sTitle;
                RegisterAttribute objReg = (RegisterAttribute)Attribute.GetCustomAttribute(GetType(), typeof(RegisterAttribute), false);
                if (objReg != null && objReg.Name != null)
                    return objReg.Name;
                return NibName ?? GetType().Name;
            }
        }

        public bool IsVisible
        {
            get { lock (NSApplication.lOpenWindows) { return NSApplication.lOpenWindows.Contains(this); } }
            set
            {
                if (value)
                    Show();
                else
                    OrderOut(null);
            }
        }

        /// <summary>
        /// The display argument is ignored. Only Frame changes, and nothing is redrawn.
        /// </summary>
        public void SetFrame(CGRect frameRect, bool display)
        {
            Frame = frameRect;
        }

        /// <summary>
        /// Empty here. Cocoa would center the window on screen, but this Frame stays as it was.
        /// </summary>
        public void Center()
        {
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            Show();
        }

        public void OrderOut(NSObject sender)
        {
            lock (NSApplication.lOpenWindows)
            {
                NSApplication.lOpenWindows.Remove(this);
            }
        }

        /// <summary>
        /// Instead of putting the window on screen, the stub moves it to the end of the open-window
        /// list and prints its name.
        /// </summary>
        internal void Show()
        {
            lock (NSApplication.lOpenWindows)
            {
                NSApplication.lOpenWindows.Remove(this);
                NSApplication.lOpenWindows.Add(this);
            }
            NSApplication.Report("window: " + DisplayName);
        }

        public void PerformClose(NSObject sender)
        {
            if (Delegate != null && !Delegate.WindowShouldClose(sender))
                return;
            Close();
        }

        public virtual void Close()
        {
            lock (NSApplication.lOpenWindows)
            {
                if (!NSApplication.lOpenWindows.Remove(this))
                    return;
            }
            NSApplication.Report("closed: " + DisplayName);
            if (Delegate != null)
                Delegate.WillClose(new NSNotification { Name = "NSWindowWillCloseNotification", Object = this });
            if (WillClose != null)
                WillClose(this, EventArgs.Empty);
        }
    }

    public class NSPanel : NSWindow
    {
        public NSPanel() { }
        public NSPanel(IntPtr handle) : base(handle) { }
    }

    public class NSWindowController : NSResponder
    {
        NSWindow oWindow;
        bool bLoaded;

        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(nint handle) : base((IntPtr)handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }

        public string WindowNibName { get; private set; }

        public NSWindow Window
        {
            get
            {
                if (oWindow == null && !bLoaded && WindowNibName != null)
                    LoadWindow();
                return oWindow;
            }
            set
            {
                oWindow = value;
                if (value != null)
                    value.WindowController = this;
            }
        }

        // The nib: the window (of the type of this controller's own Window property, else the
        // registered window of the nib's name, else NSWindow), then every outlet, then AwakeFromNib.
        public virtual void LoadWindow()
        {
            if (bLoaded)
                return;
            bLoaded = true;
            Type tWindow = null;
            for (Type t = GetType(); t != null && t != typeof(NSWindowController) && tWindow == null; t = t.BaseType)
            {
                foreach (PropertyInfo objProp in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (objProp.Name == "Window" && typeof(NSWindow).IsAssignableFrom(objProp.PropertyType))
                    {
                        tWindow = objProp.PropertyType;
                        break;
                    }
                }
            }
            if (tWindow == null && WindowNibName != null)
                tWindow = Nib.FindRegistered(WindowNibName, typeof(NSWindow));
            NSWindow objWindow = (NSWindow)Nib.Create(tWindow ?? typeof(NSWindow));
            objWindow.NibName = WindowNibName;
            Window = objWindow;
            Nib.FillOutlets(objWindow, objWindow.ContentView);
            Nib.FillOutlets(this, objWindow.ContentView);
            objWindow.AwakeFromNib();
            AwakeFromNib();
        }

        public virtual void ShowWindow(NSObject sender)
        {
            if (Window != null)
                Window.Show();
        }

        public virtual void Close()
        {
            if (oWindow != null)
                oWindow.Close();
        }
    }

    // What a nib would have made: objects of the declared types, found by reflection.
    internal static class Nib
    {
        internal static Type FindRegistered(string sName, Type tBase)
        {
            foreach (Assembly objAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = objAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch
                {
                    continue;
                }
                foreach (Type t in types)
                {
                    if (!tBase.IsAssignableFrom(t) || t.IsAbstract)
                        continue;
                    RegisterAttribute objReg = (RegisterAttribute)Attribute.GetCustomAttribute(t, typeof(RegisterAttribute), false);
                    if (objReg != null && objReg.Name == sName)
                        return t;
                }
            }
            return null;
        }

        // The parameterless, IntPtr, nint or NSCoder constructor, whichever the type has.
        internal static object Create(Type t)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo objCtor = t.GetConstructor(flags, null, new Type[] { typeof(IntPtr) }, null);
            if (objCtor != null)
                return objCtor.Invoke(new object[] { IntPtr.Zero });
            objCtor = t.GetConstructor(flags, null, new Type[] { typeof(nint) }, null);
            if (objCtor != null)
                return objCtor.Invoke(new object[] { (nint)0 });
            objCtor = t.GetConstructor(flags, null, Type.EmptyTypes, null);
            if (objCtor != null)
                return objCtor.Invoke(new object[0]);
            objCtor = t.GetConstructor(flags, null, new Type[] { typeof(NSCoder) }, null);
            if (objCtor != null)
                return objCtor.Invoke(new object[] { new NSCoder() });
            return null;
        }

        internal static IEnumerable<PropertyInfo> Outlets(Type tOwner)
        {
            for (Type t = tOwner; t != null && t != typeof(NSObject); t = t.BaseType)
            {
                foreach (PropertyInfo objProp in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (objProp.IsDefined(typeof(OutletAttribute), false) && objProp.CanWrite)
                        yield return objProp;
                }
            }
        }

        internal static void FillOutlets(object objOwner, NSView objContent)
        {
            foreach (PropertyInfo objProp in Outlets(objOwner.GetType()))
            {
                if (objProp.GetValue(objOwner, null) != null)
                    continue;
                object o = null;
                try
                {
                    o = Create(objProp.PropertyType);
                }
                catch
                {
                }
                if (o == null)
                    continue;
                objProp.SetValue(objOwner, o, null);
                if (objContent != null && o is NSView && !(o is NSWindow))
                    objContent.AddSubview((NSView)o);
            }
            foreach (PropertyInfo objProp in Outlets(objOwner.GetType()))
            {
                NSObject o = objProp.GetValue(objOwner, null) as NSObject;
                if (o != null && !(o is NSWindow) && !(o is NSWindowController))
                    o.AwakeFromNib();
            }
        }
    }

    public enum NSAlertStyle : ulong
    {
        Warning = 0,
        Informational = 1,
        Critical = 2
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> lButtons = new List<NSButton>();

        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSWindow Window { get; } = new NSPanel();

        public NSButton AddButton(string title)
        {
            NSButton objButton = new NSButton { Title = title };
            lButtons.Add(objButton);
            return objButton;
        }

        // The alert is printed; the answer is the first button, 1000.
        public nint RunModal()
        {
            string s = "alert: " + MessageText;
            if (!String.IsNullOrEmpty(InformativeText))
                s += " -- " + InformativeText;
            if (lButtons.Count == 0)
                AddButton("OK");
            s += " [" + String.Join("|", lButtons.Select(b => b.Title)) + "]";
            NSApplication.Report(s);
            return 1000;
        }

        /// <summary>
        /// The sheet window is ignored, and the alert goes through RunModal. Xamarin.Mac would
        /// attach it to that window as a sheet.
        /// </summary>
        public nint RunSheetModal(NSWindow sheetWindow)
        {
            return RunModal();
        }

    }

    // The panel's title is printed and one line of standard input answers it: a path (several
    // separated by ';' where multiple selection is allowed) is OK (1), an empty line or the end of input Cancel (0).
    public class NSSavePanel : NSPanel
    {
        protected readonly List<NSUrl> lUrls = new List<NSUrl>();

        /// <summary>
        /// Kept but never enforced. RunModal accepts any typed path, where the Cocoa panel offers
        /// only the allowed types.
        /// </summary>
        public string[] AllowedFileTypes { get; set; }
        public bool AllowsOtherFileTypes { get; set; }
        public NSUrl DirectoryUrl { get; set; }
        public bool ExtensionHidden { get; set; }
        public string NameFieldStringValue { get; set; } = "";

        public NSUrl Url { get { return lUrls.Count > 0 ? lUrls[0] : null; } }

        protected virtual bool AllowsMany { get { return false; } }
        protected virtual string DefaultTitle { get { return "Save"; } }

        public nint RunModal()
        {
            lUrls.Clear();
            NSApplication.Report("panel: " + (Title != "" ? Title : DefaultTitle));
            string sLine = NSApplication.ReadInputLine();
            if (sLine == null || sLine.Trim() == "")
                return 0;
            string[] paths = AllowsMany ? sLine.Split(';') : new string[] { sLine };
            foreach (string sPath in paths)
            {
                if (sPath.Trim() != "")
                    lUrls.Add(NSUrl.FromFilename(System.IO.Path.GetFullPath(sPath.Trim())));
            }
            return lUrls.Count > 0 ? 1 : 0;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        /// <summary>
        /// Neither this nor CanChooseDirectories restricts the answer. A typed path is accepted
        /// whether it names a file, a directory or nothing that exists.
        /// </summary>
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public NSUrl[] Urls { get { return lUrls.ToArray(); } }

        protected override bool AllowsMany { get { return AllowsMultipleSelection; } }
        protected override string DefaultTitle { get { return "Open"; } }
    }
}
