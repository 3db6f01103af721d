// Stand-in for Zoom.Net (the .NET binding of YAZ's ZOOM API): only the members the program calls, over Debian's libyaz.
using System;
using System.Collections.Generic;

namespace Zoom.Net
{
    /// <summary>
    /// Declares the record syntaxes, the query, record and result-set interfaces, and the
    /// exceptions Native.CheckError throws, where InvalidQueryException is a kind of
    /// QueryException.
    /// </summary>
    public enum RecordSyntax
    {
        USMARC,
        UKMARC,
        XML
    }

    public interface IPrefixQuery
    {
        string Query { get; }
    }

    public interface IRecord
    {
        byte[] Content { get; }
    }

    public interface IResultSet : IDisposable
    {
        IDictionary<string, string> Options { get; }
        uint Size { get; }
        IRecord this[uint index] { get; }
    }

    public class ZoomImplementationException : Exception
    {
        public ZoomImplementationException(string message) : base(message) { }
    }

    public class Bib1Exception : Exception
    {
        public Bib1Exception(string message) : base(message) { }
    }

    public class ConnectionTimeoutException : Exception
    {
        public ConnectionTimeoutException(string message) : base(message) { }
    }

    public class ConnectionUnavailableException : Exception
    {
        public ConnectionUnavailableException(string message) : base(message) { }
    }

    public class InitRejectedException : Exception
    {
        public InitRejectedException(string message) : base(message) { }
    }

    public class QueryException : Exception
    {
        public QueryException(string message) : base(message) { }
    }

    public class InvalidQueryException : QueryException
    {
        public InvalidQueryException(string message) : base(message) { }
    }
}
