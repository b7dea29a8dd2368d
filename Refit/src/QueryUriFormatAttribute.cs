/*
 * Attaches a UriFormat to a method for shaping its query string.
 */
namespace Refit;

/// <summary>
/// Specifies the format for the URI
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
[System.Diagnostics.DebuggerDisplay("{UriFormat}")]
public sealed class QueryUriFormatAttribute(UriFormat uriFormat) : Attribute
{
    /// <summary>
    /// Stored unchanged from the constructor argument.
    /// </summary>
    public UriFormat UriFormat { get; } = uriFormat;
}
