/*
 * Associates a parameter with a converter type for its query value.
 */
namespace Refit;

[AttributeUsage(AttributeTargets.Parameter)]
[System.Diagnostics.DebuggerDisplay("{ConverterType}")]
public sealed class QueryConverterAttribute(Type converterType) : Attribute
{
    /// <summary>
    /// Stored as given; nothing here checks that it is a converter.
    /// </summary>
    public Type ConverterType { get; } = converterType;
}
