/*
 * Names the key under which a parameter or property value is stored on the request.
 */
namespace Refit;

/// <summary>
/// An attribute that is uses to describe a method parameter value to be set to HttpRequestMessageOptions otherwise HttpRequestMessage.Properties
/// </summary>
/// <param name="key">Property key to be set, if not specified parameter name will be used</param>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
[System.Diagnostics.DebuggerDisplay("Property: {Key}")]
public sealed class PropertyAttribute : Attribute
{
    /// <summary>
    /// Leaves Key null; per the summary, the parameter name is then used as the key.
    /// </summary>
    public PropertyAttribute() { }

    public PropertyAttribute(string key) => Key = key;

    public string? Key { get; }
}
