/*
 * Abstract contract for a content source that exposes headers, each header name mapping to a list
 * of values, and reads its content as a stream, a byte array or text, each call cancellable.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal abstract class ContentSourceBase
{
    public abstract Dictionary<string, List<string>> Headers { get; }

    public abstract Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default(CancellationToken));

    public abstract Task<byte[]> GetByteArrayAsync(CancellationToken cancellationToken = default(CancellationToken));

    public abstract Task<string> ReadTextAsync(CancellationToken cancellationToken = default(CancellationToken));
}
