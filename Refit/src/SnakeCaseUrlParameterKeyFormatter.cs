using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Refit;

/// <summary>
/// Formats URL parameter keys as snake_case.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public class SnakeCaseUrlParameterKeyFormatter : IUrlParameterKeyFormatter
{
    /// <inheritdoc/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string Format(string key) => SeparatedCaseFormatter.Format(key, '_');
}
