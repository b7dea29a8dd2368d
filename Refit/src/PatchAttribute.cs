/*
 * Marks an interface method as a PATCH request to the given path.
 */
namespace Refit;

/// <summary>
/// An attribute that is used to describe a method that creates a REST PATCH request
/// </summary>
/// <param name="path">The path for the request</param>
[AttributeUsage(AttributeTargets.Method)]
[System.Diagnostics.DebuggerDisplay("{Method}")]
public sealed class PatchAttribute(string path) : HttpMethodAttribute(path)
{
    /// <summary>
    /// Builds a new PATCH HttpMethod instance on every read.
    /// </summary>
    public override HttpMethod Method => new("PATCH");
}
