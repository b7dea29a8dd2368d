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

/// <summary>
/// A stream part for <see cref="MultipartFormDataContent"/>.
/// </summary>
/// <param name="value">The stream value of the part.</param>
/// <param name="fileName">The file name of the part.</param>
/// <param name="contentType">The content type of the part.</param>
/// <param name="name">The name of the part.</param>
[DebuggerDisplay("{Value}")]
public class StreamPart(
    Stream value,
    string? fileName,
    string? contentType = null,
    string? name = null
) : MultipartItem(fileName, contentType, name)
{
    protected override HttpContent CreateContent() =>
        GeneratedRequestRunner.CreateStreamContent(Value);

    /// <summary>
    /// The stream value of the part.
    /// </summary>
    public Stream Value { get; } = value ?? throw new ArgumentNullException(nameof(value));
}
