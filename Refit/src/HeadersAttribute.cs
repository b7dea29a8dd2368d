using System;
using System.Diagnostics;

namespace Refit
{
    /// <summary>
    /// Attribute used to indicate header- and value-pairs that should be added at the interface and/or method level
    /// </summary>
    [DebuggerDisplay("{Headers}")]
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class HeadersAttribute(params string[] headers) : Attribute
    {
        /// <summary>
        /// HTTP headers and values stored in "Header: value" format
        /// </summary>
        public string[] Headers { get; } = headers ?? [];
    }
}
