using System;
using System.Diagnostics;

namespace Refit
{
    /// <summary>
    /// Attribute used to indicate a header- and value-pair that should be added when a method is invoked
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class HeaderCollectionAttribute : Attribute;
}
