// A stand-in for Xamarin.Mac: Foundation (NSObject, attributes, strings, ranges, URLs, bundle, run loop), plain and in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class RegisterAttribute : Attribute
    {
        public string Name { get; set; }
        public bool IsWrapper { get; set; }

        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public string Selector { get; set; }

        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) : base(name) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }

    public class NSObject : IDisposable
    {
        static long lLastHandle;

        public IntPtr Handle { get; private set; }

        public NSObject()
        {
            // Handles come from a process-wide counter starting at 1 and are not pointers to
            // native objects.
            Handle = new IntPtr(Interlocked.Increment(ref lLastHandle));
        }

        public NSObject(IntPtr handle) : this()
        {
            if (handle != IntPtr.Zero)
                Handle = handle;
        }

        public NSObject(NSCoder coder) : this()
        {
        }

        public virtual void AwakeFromNib()
        {
        }

        /// <summary>
        /// The action runs on whatever thread calls this and is not moved to the main thread.
        /// </summary>
        public void InvokeOnMainThread(Action action)
        {
            action();
        }

        /// <summary>
        /// The action runs at once on the calling thread. Xamarin.Mac would queue it for the main
        /// thread and return.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        /// <summary>
        /// Any value that is not an NSObject, numbers included, becomes an NSString of its text.
        /// Xamarin.Mac wraps numbers as NSNumber instead.
        /// </summary>
        public static NSObject FromObject(object obj)
        {
            if (obj == null)
                return null;
            if (obj is NSObject)
                return (NSObject)obj;
            return new NSString(Convert.ToString(obj));
        }

        /// <summary>
        /// Compares .NET type names up the inheritance chain rather than Objective-C classes.
        /// </summary>
        public bool IsKindOfClass(Class aClass)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                if (t.Name == aClass.Name)
                    return true;
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSNotification : NSObject
    {
        public string Name { get; set; }
        public NSObject Object { get; set; }
    }

    public class NSString : NSObject
    {
        readonly string sValue;

        public NSString(string str)
        {
            sValue = str ?? "";
        }

        // The whole line (with its line end) that holds the given range.
        public NSRange LineRangeForRange(NSRange range)
        {
            int iStart = (int)Math.Min(Math.Max(0, (long)range.Location), sValue.Length);
            int iEnd = (int)Math.Min(sValue.Length, Math.Max(iStart, (long)range.Location + (long)range.Length));
            while (iStart > 0 && sValue[iStart - 1] != '\n' && sValue[iStart - 1] != '\r')
                iStart--;
            if (iEnd > iStart && (sValue[iEnd - 1] == '\n' || sValue[iEnd - 1] == '\r'))
                iEnd--;
            while (iEnd < sValue.Length && sValue[iEnd] != '\n' && sValue[iEnd] != '\r')
                iEnd++;
            if (iEnd < sValue.Length && sValue[iEnd] == '\r')
                iEnd++;
            if (iEnd < sValue.Length && sValue[iEnd] == '\n')
                iEnd++;
            return new NSRange(iStart, iEnd - iStart);
        }

        public static implicit operator string(NSString str)
        {
            return str == null ? null : str.sValue;
        }

        public static explicit operator NSString(string str)
        {
            return str == null ? null : new NSString(str);
        }

        public override string ToString()
        {
            return sValue;
        }

        public override bool Equals(object obj)
        {
            return obj is NSString && ((NSString)obj).sValue == sValue;
        }

        public override int GetHashCode()
        {
            return sValue.GetHashCode();
        }
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public override string ToString()
        {
            return "[" + Location + "," + Length + "]";
        }
    }

    public class NSValue : NSObject
    {
        public NSRange RangeValue { get; private set; }

        public static NSValue FromRange(NSRange range)
        {
            return new NSValue { RangeValue = range };
        }
    }

    public class NSArray : NSObject
    {
        readonly List<NSObject> lItems = new List<NSObject>();

        public NSArray(params NSObject[] items)
        {
            lItems.AddRange(items);
        }

        public nuint Count { get { return (nuint)lItems.Count; } }

        public T GetItem<T>(nuint index) where T : NSObject
        {
            return (T)lItems[(int)index];
        }
    }

    public class NSUrl : NSObject
    {
        public string AbsoluteString { get; private set; }

        public NSUrl(string urlString)
        {
            if (urlString == null)
                throw new ArgumentNullException("urlString");
            AbsoluteString = urlString;
        }

        /// <summary>
        /// The path is appended without percent-encoding, but Path unescapes it. So "a%20b" comes
        /// back as "a b".
        /// </summary>
        public static NSUrl FromFilename(string path)
        {
            return new NSUrl("file://" + path);
        }

        public string Path
        {
            get
            {
                string sPath = AbsoluteString.StartsWith("file://") ? Uri.UnescapeDataString(AbsoluteString.Substring(7)) : AbsoluteString;
                if (sPath.Length > 1 && sPath.EndsWith("/"))
                    sPath = sPath.TrimEnd('/');
                return sPath;
            }
        }

        public override string ToString()
        {
            return AbsoluteString;
        }
    }

    public class NSDictionary : NSObject
    {
        internal readonly Dictionary<string, NSObject> dItems = new Dictionary<string, NSObject>();

        public NSObject this[string key]
        {
            get { NSObject o; return dItems.TryGetValue(key, out o) ? o : null; }
        }

    }

    public class NSBundle : NSObject
    {
        static NSBundle oMain;
        NSDictionary oInfo;

        public static NSBundle MainBundle
        {
            get
            {
                if (oMain == null)
                    oMain = new NSBundle();
                return oMain;
            }
        }

        // Info.plist beside the program: a <dict> of <key>/<string> pairs.
        public NSDictionary InfoDictionary
        {
            get
            {
                if (oInfo == null)
                {
                    oInfo = new NSDictionary();
                    string sPlist = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Info.plist");
                    if (File.Exists(sPlist))
                    {
                        XmlDocument objDoc = new XmlDocument();
                        objDoc.XmlResolver = null;
                        XmlReaderSettings objSettings = new XmlReaderSettings();
                        objSettings.DtdProcessing = DtdProcessing.Ignore;
                        using (XmlReader objReader = XmlReader.Create(sPlist, objSettings))
                        {
                            objDoc.Load(objReader);
                        }
                        XmlNode objDict = objDoc.SelectSingleNode("/plist/dict");
                        string sKey = null;
                        if (objDict != null)
                        {
                            foreach (XmlNode objNode in objDict.ChildNodes)
                            {
                                if (objNode.Name == "key")
                                    sKey = objNode.InnerText;
                                else if (sKey != null && objNode.NodeType == XmlNodeType.Element)
                                {
                                    // Every value becomes an NSString of its element's text, so
                                    // booleans, numbers, arrays and nested dicts are not typed as
                                    // a real plist would make them.
                                    oInfo.dItems[sKey] = new NSString(objNode.InnerText);
                                    sKey = null;
                                }
                            }
                        }
                    }
                }
                return oInfo;
            }
        }
    }

    public class NSDate : NSObject
    {
        public DateTime Value { get; private set; }

        public NSDate(DateTime value)
        {
            Value = value;
        }

        public static NSDate Now { get { return new NSDate(DateTime.Now); } }

        public NSDate AddSeconds(double seconds)
        {
            return new NSDate(Value.AddSeconds(seconds));
        }
    }

    // DoEvents does nothing here but wait the short time asked for, so polling loops do not spin.
    public class NSRunLoop : NSObject
    {
        static readonly NSRunLoop oCurrent = new NSRunLoop();

        public static NSRunLoop Current { get { return oCurrent; } }

        /// <summary>
        /// A wait of a second or more returns at once, and no events or timers are processed.
        /// </summary>
        public void RunUntil(NSDate date)
        {
            TimeSpan ts = date.Value - DateTime.Now;
            if (ts > TimeSpan.Zero && ts < TimeSpan.FromSeconds(1))
                Thread.Sleep(ts);
        }

        public void WakeUp()
        {
        }
    }
}
