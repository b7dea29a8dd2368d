/*
 * In-memory stream that holds a request body so it can be sent again, throwing
 * HttpRequestException once a write or SetLength would make the stream longer than the limit. Each
 * override checks the operation token and the resulting end position before handing off to
 * MemoryStream.
 */
namespace Refit;

/// <summary>
/// Memory buffer for replayable request content that rejects writes past its limit.
/// </summary>
internal sealed class RetryRequestContentBuffer(int limit, CancellationToken operationToken)
    : MemoryStream
{
    public override void Write(byte[] buffer, int offset, int count)
    {
        // The check uses the end position of this write, so overwriting earlier bytes after
        // seeking back is not counted twice; with limit 10 and position 8, writing 3 bytes reaches
        // 11 and throws.
        CheckLength(Position + count);
        base.Write(buffer, offset, count);
    }

    public override void Write(ReadOnlySpan<byte> buffer)
    {
        CheckLength(Position + buffer.Length);
        base.Write(buffer);
    }

    public override void WriteByte(byte value)
    {
        CheckLength(Position + 1L);
        base.WriteByte(value);
    }

    public override Task WriteAsync(
        byte[] buffer,
        int offset,
        int count,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        CheckLength(Position + count);
        return base.WriteAsync(buffer, offset, count, cancellationToken);
    }

    public override ValueTask WriteAsync(
        ReadOnlyMemory<byte> buffer,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        CheckLength(Position + buffer.Length);
        return base.WriteAsync(buffer, cancellationToken);
    }

    public override void SetLength(long value)
    {
        CheckLength(value);
        base.SetLength(value);
    }

    private void CheckLength(long length)
    {
        operationToken.ThrowIfCancellationRequested();
        // A length exactly equal to the limit is still allowed.
        if (length > limit)
        {
            throw new HttpRequestException(
                "The request body exceeds MaxRequestContentBufferSize."
            );
        }
    }
}
