using System;
using System.Diagnostics;

namespace Refit
{
    /// <summary>
    /// Attribute used to indicate a header- and value-pair that should be added when a method is invoked
    /// </summary>
    /// <param name="header">The header and value to be sent, in "Content-Foo: bar" form</param>
    [DebuggerDisplay("{Header}")]
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class HeaderAttribute(string header) : Attribute
    {
        /// <summary>
        /// An HTTP header and value stored in a "Header: value" format
        /// </summary>
        public string Header { get; } = header;
    }
}
