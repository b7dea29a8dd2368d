using System.Net.Http.Headers;

namespace Refit;

/// <summary>
/// A part of a multipart/form-data upload.
/// </summary>
/// <param name="fileName">The file name of the part.</param>
/// <param name="contentType">The content type of the part.</param>
/// <param name="name">The name of the part.</param>
public abstract class MultipartItem(string? fileName, string? contentType, string? name)
{
    /// <summary>
    /// The file name of the part.
    /// </summary>
    public string? FileName { get; } = fileName;

    /// <summary>
    /// The content type of the part.
    /// </summary>
    public string? ContentType { get; } = contentType;

    /// <summary>
    /// The name of the part.
    /// </summary>
    public string? Name { get; } = name;

    /// <summary>
    /// Builds the content of the part, with the headers that <see cref="MultipartFormDataContent"/> needs.
    /// </summary>
    /// <returns>The content, ready for <see cref="MultipartContent.Add(HttpContent)"/>.</returns>
    public HttpContent ToContent()
    {
        var content = CreateContent();
        if (!string.IsNullOrEmpty(ContentType))
        {
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(ContentType);
        }

        // Quoted as MultipartFormDataContent quotes the name and file name it is given.
        content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
        {
            Name = Quote(Name),
            FileName = Quote(FileName),
        };
        return content;
    }

    /// <summary>
    /// Creates the content that carries the part's value.
    /// </summary>
    /// <returns>The content of the part.</returns>
    protected abstract HttpContent CreateContent();

    private static string? Quote(string? value) => value is null ? null : $"\"{value}\"";
}
