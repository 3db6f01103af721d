// A stand-in for Xamarin.Mac: the native-sized number types System.nint, System.nuint and System.nfloat (64-bit).
using System.Globalization;

namespace System
{
    [Serializable]
    public struct nint : IComparable, IComparable<nint>, IEquatable<nint>, IFormattable
    {
        readonly long v;

        public nint(int value) { v = value; }
        public nint(long value) { v = value; }

        public static implicit operator nint(int value) { return new nint(value); }
        public static explicit operator nint(long value) { return new nint(value); }
        public static explicit operator nint(uint value) { return new nint((long)value); }
        public static explicit operator nint(ulong value) { return new nint((long)value); }
        public static explicit operator nint(double value) { return new nint((long)value); }
        public static explicit operator nint(IntPtr value) { return new nint(value.ToInt64()); }
        public static explicit operator nint(nuint value) { return new nint((long)(ulong)value); }
        public static implicit operator long(nint value) { return value.v; }
        public static explicit operator int(nint value) { return (int)value.v; }
        public static explicit operator uint(nint value) { return (uint)value.v; }
        public static explicit operator ulong(nint value) { return (ulong)value.v; }
        public static explicit operator short(nint value) { return (short)value.v; }
        public static explicit operator byte(nint value) { return (byte)value.v; }
        public static explicit operator IntPtr(nint value) { return new IntPtr(value.v); }

        /// <summary>
        /// Only these arithmetic and comparison operators exist. Xamarin.Mac's nint also has
        /// bitwise and shift operators, and code using them will not compile against this stub.
        /// </summary>
        public static nint operator +(nint a) { return a; }
        public static nint operator -(nint a) { return new nint(-a.v); }
        public static nint operator ++(nint a) { return new nint(a.v + 1); }
        public static nint operator --(nint a) { return new nint(a.v - 1); }
        public static nint operator +(nint a, nint b) { return new nint(a.v + b.v); }
        public static nint operator -(nint a, nint b) { return new nint(a.v - b.v); }
        public static nint operator *(nint a, nint b) { return new nint(a.v * b.v); }
        public static nint operator /(nint a, nint b) { return new nint(a.v / b.v); }
        public static nint operator %(nint a, nint b) { return new nint(a.v % b.v); }
        public static bool operator ==(nint a, nint b) { return a.v == b.v; }
        public static bool operator !=(nint a, nint b) { return a.v != b.v; }
        public static bool operator <(nint a, nint b) { return a.v < b.v; }
        public static bool operator >(nint a, nint b) { return a.v > b.v; }
        public static bool operator <=(nint a, nint b) { return a.v <= b.v; }
        public static bool operator >=(nint a, nint b) { return a.v >= b.v; }

        public int CompareTo(nint other) { return v.CompareTo(other.v); }
        public int CompareTo(object obj) { return obj is nint ? v.CompareTo(((nint)obj).v) : v.CompareTo(obj); }
        public bool Equals(nint other) { return v == other.v; }
        public override bool Equals(object obj) { return obj is nint && ((nint)obj).v == v; }
        public override int GetHashCode() { return v.GetHashCode(); }
        public override string ToString() { return v.ToString(); }
        public string ToString(string format) { return v.ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return v.ToString(format, provider); }
        public static nint Parse(string s) { return new nint(long.Parse(s)); }
    }

    [Serializable]
    public struct nuint : IComparable, IComparable<nuint>, IEquatable<nuint>, IFormattable
    {
        readonly ulong v;

        public nuint(uint value) { v = value; }
        public nuint(ulong value) { v = value; }

        public static implicit operator nuint(uint value) { return new nuint(value); }
        public static explicit operator nuint(int value) { return new nuint((ulong)value); }
        public static explicit operator nuint(long value) { return new nuint((ulong)value); }
        public static explicit operator nuint(ulong value) { return new nuint(value); }
        public static explicit operator nuint(nint value) { return new nuint((ulong)(long)value); }
        public static implicit operator ulong(nuint value) { return value.v; }
        public static explicit operator int(nuint value) { return (int)value.v; }
        public static explicit operator uint(nuint value) { return (uint)value.v; }
        public static explicit operator long(nuint value) { return (long)value.v; }

        /// <summary>
        /// No unary, bitwise or shift operators here, unlike Xamarin.Mac's nuint.
        /// </summary>
        public static nuint operator +(nuint a, nuint b) { return new nuint(a.v + b.v); }
        public static nuint operator -(nuint a, nuint b) { return new nuint(a.v - b.v); }
        public static nuint operator *(nuint a, nuint b) { return new nuint(a.v * b.v); }
        public static nuint operator /(nuint a, nuint b) { return new nuint(a.v / b.v); }
        public static nuint operator ++(nuint a) { return new nuint(a.v + 1); }
        public static nuint operator --(nuint a) { return new nuint(a.v - 1); }
        public static bool operator ==(nuint a, nuint b) { return a.v == b.v; }
        public static bool operator !=(nuint a, nuint b) { return a.v != b.v; }
        public static bool operator <(nuint a, nuint b) { return a.v < b.v; }
        public static bool operator >(nuint a, nuint b) { return a.v > b.v; }
        public static bool operator <=(nuint a, nuint b) { return a.v <= b.v; }
        public static bool operator >=(nuint a, nuint b) { return a.v >= b.v; }

        public int CompareTo(nuint other) { return v.CompareTo(other.v); }
        public int CompareTo(object obj) { return obj is nuint ? v.CompareTo(((nuint)obj).v) : v.CompareTo(obj); }
        public bool Equals(nuint other) { return v == other.v; }
        public override bool Equals(object obj) { return obj is nuint && ((nuint)obj).v == v; }
        public override int GetHashCode() { return v.GetHashCode(); }
        public override string ToString() { return v.ToString(); }
        public string ToString(string format, IFormatProvider provider) { return v.ToString(format, provider); }
    }

    [Serializable]
    public struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
    {
        readonly double v;

        public nfloat(float value) { v = value; }
        public nfloat(double value) { v = value; }

        public static implicit operator nfloat(int value) { return new nfloat((double)value); }
        public static implicit operator nfloat(long value) { return new nfloat((double)value); }
        public static implicit operator nfloat(float value) { return new nfloat(value); }
        public static explicit operator nfloat(double value) { return new nfloat(value); }
        public static explicit operator nfloat(decimal value) { return new nfloat((double)value); }
        public static implicit operator nfloat(nint value) { return new nfloat((double)(long)value); }
        public static implicit operator double(nfloat value) { return value.v; }
        public static explicit operator float(nfloat value) { return (float)value.v; }
        public static explicit operator int(nfloat value) { return (int)value.v; }
        public static explicit operator long(nfloat value) { return (long)value.v; }
        public static explicit operator nint(nfloat value) { return (nint)(long)value.v; }

        public static nfloat operator +(nfloat a) { return a; }
        public static nfloat operator -(nfloat a) { return new nfloat(-a.v); }
        public static nfloat operator +(nfloat a, nfloat b) { return new nfloat(a.v + b.v); }
        public static nfloat operator -(nfloat a, nfloat b) { return new nfloat(a.v - b.v); }
        public static nfloat operator *(nfloat a, nfloat b) { return new nfloat(a.v * b.v); }
        public static nfloat operator /(nfloat a, nfloat b) { return new nfloat(a.v / b.v); }
        public static nfloat operator %(nfloat a, nfloat b) { return new nfloat(a.v % b.v); }
        public static bool operator ==(nfloat a, nfloat b) { return a.v == b.v; }
        public static bool operator !=(nfloat a, nfloat b) { return a.v != b.v; }
        public static bool operator <(nfloat a, nfloat b) { return a.v < b.v; }
        public static bool operator >(nfloat a, nfloat b) { return a.v > b.v; }
        public static bool operator <=(nfloat a, nfloat b) { return a.v <= b.v; }
        public static bool operator >=(nfloat a, nfloat b) { return a.v >= b.v; }

        public int CompareTo(nfloat other) { return v.CompareTo(other.v); }
        public int CompareTo(object obj) { return obj is nfloat ? v.CompareTo(((nfloat)obj).v) : v.CompareTo(obj); }
        public bool Equals(nfloat other) { return v.Equals(other.v); }
        public override bool Equals(object obj) { return obj is nfloat && ((nfloat)obj).v.Equals(v); }
        public override int GetHashCode() { return v.GetHashCode(); }
        public override string ToString() { return v.ToString(CultureInfo.CurrentCulture); }
        public string ToString(string format, IFormatProvider provider) { return v.ToString(format, provider); }
    }
}
