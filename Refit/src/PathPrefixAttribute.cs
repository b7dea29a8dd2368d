/*
 * Supplies the prefix joined to an interface's relative request paths.
 */
namespace Refit;

/// <summary>
/// Prepends a path to every relative path declared by a Refit interface.
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
[System.Diagnostics.DebuggerDisplay("{Prefix}")]
public sealed class PathPrefixAttribute(string prefix) : Attribute
{
    /// <summary>
    /// Stored exactly as passed, with no validation or trimming.
    /// </summary>
    public string Prefix { get; } = prefix;
}
