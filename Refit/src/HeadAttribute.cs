using System;
using System.Diagnostics;
using System.Net.Http;

namespace Refit
{
    /// <summary>
    /// Attribute used to indicate an HTTP HEAD request
    /// </summary>
    [DebuggerDisplay("{Method}")]
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HeadAttribute(string path) : HttpMethodAttribute(path)
    {
        /// <inheritdoc/>
        public override HttpMethod Method => HttpMethod.Head;
    }
}
