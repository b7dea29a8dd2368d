/*
 * Marks an interface method as a PUT request to the given path.
 */
namespace Refit;

/// <summary>
/// An attribute that is used to describe a method that creates a REST PUT request
/// </summary>
/// <param name="path">The path for the request</param>
[AttributeUsage(AttributeTargets.Method)]
[System.Diagnostics.DebuggerDisplay("{Method}")]
public sealed class PutAttribute(string path) : HttpMethodAttribute(path)
{
    /// <summary>
    /// Returns the shared HttpMethod.Put instance rather than building a new one.
    /// </summary>
    public override HttpMethod Method => HttpMethod.Put;
}
