namespace Refit;

/// <summary>
/// Formats the keys of URL parameters.
/// </summary>
public interface IUrlParameterKeyFormatter
{
    /// <summary>
    /// Formats a URL parameter key.
    /// </summary>
    /// <param name="key">The key to format.</param>
    /// <returns>The formatted key.</returns>
    string Format(string key);
}
