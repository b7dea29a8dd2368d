using System;
using System.Diagnostics;
using System.Net.Http;

namespace Refit
{
    /// <summary>
    /// Attribute used to indicate an HTTP GET request
    /// </summary>
    /// <param name="path">The relative path / URL</param>
    [DebuggerDisplay("{Method}")]
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GetAttribute(string path) : HttpMethodAttribute(path)
    {
        /// <inheritdoc/>
        public override HttpMethod Method => HttpMethod.Get;
    }
}
