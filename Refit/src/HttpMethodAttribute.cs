namespace Refit;

/// <summary>
/// The base of the attributes that mark an interface method as an HTTP request.
/// </summary>
/// <param name="path">The relative path / URL</param>
[AttributeUsage(AttributeTargets.Method)]
public abstract class HttpMethodAttribute(string path) : Attribute
{
    /// <summary>
    /// The HTTP method of the request.
    /// </summary>
    public abstract HttpMethod Method { get; }

    /// <summary>
    /// The relative path / URL of the request, as given.
    /// </summary>
    public string Path { get; } = path;
}
