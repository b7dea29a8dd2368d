/*
 * Marks an interface method as a POST request to the given path.
 */
namespace Refit;

/// <summary>
/// An attribute that is used to describe a method that creates a REST POST request
/// </summary>
/// <param name="path">The path for the request</param>
[AttributeUsage(AttributeTargets.Method)]
[System.Diagnostics.DebuggerDisplay("{Method}")]
public sealed class PostAttribute(string path) : HttpMethodAttribute(path)
{
    /// <summary>
    /// Returns the shared HttpMethod.Post instance rather than building a new one.
    /// </summary>
    public override HttpMethod Method => HttpMethod.Post;
}
