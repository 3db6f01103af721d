// A stand-in for Xamarin.Mac: CoreGraphics geometry (CGPoint, CGSize, CGRect).
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public nfloat X { get; set; }
        public nfloat Y { get; set; }

        public CGPoint(nfloat x, nfloat y) : this()
        {
            X = x;
            Y = y;
        }
    }

    public struct CGSize
    {
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }

        public CGSize(nfloat width, nfloat height) : this()
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Unlike Xamarin.Mac's CGRect, there are no X, Y, Width or Height properties here.
    /// </summary>
    public struct CGRect
    {
        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) : this()
        {
            Location = new CGPoint(x, y);
            Size = new CGSize(width, height);
        }
    }
}
