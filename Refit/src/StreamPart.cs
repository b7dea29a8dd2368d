/*
 * Wraps a caller-supplied stream as a multipart upload item, passing file name, content type and
 * name to the base and building HTTP content from the stream in the CreateContent override.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Refit;

/// <summary>
/// Multipart upload item backed by a <see cref="Stream"/>.
/// </summary>
[DebuggerDisplay("{" + nameof(Value) + "}")]
public class StreamPart : MultipartItem
{
    public StreamPart(Stream value, string fileName, string? contentType = null, string? name = null)
        : base(fileName, contentType, name)
    {
        // A null stream is rejected here, so CreateContent can rely on Value being set.
        Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public Stream Value { get; }

    protected override HttpContent CreateContent()
    {
        return GeneratedRequestRunner.CreateStreamContent(Value);
    }
}
