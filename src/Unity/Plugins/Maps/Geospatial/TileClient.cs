/*
 * Requests tile level indexes, metadata schemas and tile contents from a DataRetriever source.
 * Each request builds a dictionary of level, version, index and key, plus caller options when
 * there are any, under parameter names decoded once at type initialization. It is sent with the
 * ClientSession created in the constructor. Only the version value differs between requests: "2"
 * for the level index parsed by LevelIndex.ReadFrom, "3" for a schema loaded by ReadMetadata, and
 * "0" followed by the tile key for a raw tile stream.
 */
using Microsoft.Geospatial;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

internal class TileClient : TileClientBase
{
    /// <summary>
    /// Version value for level-index requests; VersionThree is the one used for metadata.
    /// </summary>
    internal const string VersionTwo = "2";
    internal const string VersionThree = "3";

    private readonly DataRetriever m_source;
    private readonly ClientSession m_requestBuilder;

    public TileClient(DataRetriever source)
    {
        m_source = source;
        // The assembly version is passed with the decoded string when the session is created.
        var version = typeof(TileClient).Assembly.GetName().Version;
        m_requestBuilder = Source.CreateRestRequest(StringDecoder.Decode(new byte[] { 1, 86, 71, 108, 115, 90, 85, 78, 118, 100, 109, 86, 121, 89, 87, 100, 108, 84, 87, 70, 119, 99, 119, 61, 61 }), version);
    }

    /// <summary>
    /// Decoded once when the type initializes and reused by every request.
    /// </summary>
    private static readonly string UriMappingLevelName = StringDecoder.Decode(new byte[] { 1, 99, 51, 86, 105, 90, 71, 57, 116, 89, 87, 108, 117 });
    private static readonly string UriMappingVersionName = StringDecoder.Decode(new byte[] { 1, 100, 71, 108, 115, 90, 85, 108, 107 });
    private static readonly string UriMappingIndexName = StringDecoder.Decode(new byte[] { 1, 90, 50, 86, 117, 83, 87, 81, 61 });
    private static readonly string UriMappingKeyName = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 85, 101, 88, 66, 108 });
    private static readonly string UriMappingOptionsName = StringDecoder.Decode(new byte[] { 1, 89, 88, 82, 48, 97, 50, 86, 53, 80, 87, 70, 48, 100, 72, 90, 104, 98, 65, 61, 61 });
    private static readonly string UriMappingServiceName = StringDecoder.Decode(new byte[] { 1, 89, 50, 57, 50, 90, 88, 74, 104, 90, 50, 86, 78, 89, 88, 66, 99, 100, 71, 108, 115, 90, 81, 61, 61 });

    public DataRetriever Source => m_source;

    public ClientSession RequestBuilder => m_requestBuilder;

    /// <summary>
    /// The returned stream is read line by line into LevelInfo entries, and a malformed line faults
    /// the task with ReadFrom's exception.
    /// </summary>
    public async Task<LevelIndex> GetLevelsAsync(int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken))
    {
        var parameters = new Dictionary<string, object>
        {
            { UriMappingLevelName, level },
            { UriMappingVersionName, VersionTwo },
            { UriMappingIndexName, index },
            { UriMappingKeyName, key }
        };
        // A null or empty options collection is left out of the request rather than sent empty.
        if (options != null && options.Count > 0)
            parameters[UriMappingOptionsName] = options;

        var asset = await Source.SendWithParametersAsync<object>(UriMappingServiceName, RequestBuilder, parameters, cancellationToken).ConfigureAwait(false);
        var stream = await asset.GetStreamAsync(cancellationToken).ConfigureAwait(false);
        return LevelIndex.ReadFrom(stream);
    }

    public async Task<SchemaModel> GetMetadataAsync(int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken))
    {
        var parameters = new Dictionary<string, object>
        {
            { UriMappingLevelName, level },
            { UriMappingVersionName, VersionThree },
            { UriMappingIndexName, index },
            { UriMappingKeyName, key }
        };
        if (options != null && options.Count > 0)
            parameters[UriMappingOptionsName] = options;

        var asset = await Source.SendWithParametersAsync<object>(UriMappingServiceName, RequestBuilder, parameters, cancellationToken).ConfigureAwait(false);
        // The whole response is buffered into a byte array first, and the MemoryStream over it is
        // disposed once the schema is loaded.
        var bytes = await asset.GetByteArrayAsync(cancellationToken).ConfigureAwait(false);
        using (var stream = new MemoryStream(bytes))
        {
            return ReadMetadata(stream);
        }
    }

    public async Task<Stream> GetTileStreamAsync(TileId tileId, int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken))
    {
        // The version slot carries "0" plus tileId.ToKey() instead of a fixed version.
        var parameters = new Dictionary<string, object>
        {
            { UriMappingLevelName, level },
            { UriMappingVersionName, "0" + tileId.ToKey() },
            { UriMappingIndexName, index },
            { UriMappingKeyName, key }
        };
        if (options != null && options.Count > 0)
            parameters[UriMappingOptionsName] = options;

        var asset = await Source.SendWithParametersAsync<object>(UriMappingServiceName, RequestBuilder, parameters, cancellationToken).ConfigureAwait(false);
        // The response stream is returned unparsed, so disposing it falls to the caller.
        var bytes = await asset.GetStreamAsync(cancellationToken).ConfigureAwait(false);
        return bytes;
    }

    /// <summary>
    /// Loads a schema from any stream; the assembly holding CoverageMapEntry is passed with it to
    /// SchemaModel.LoadSchema.
    /// </summary>
    public static SchemaModel ReadMetadata(Stream stream)
    {
        Assembly assembly = typeof(CoverageMapEntry).Assembly;
        return SchemaModel.LoadSchema(stream, assembly);
    }
}
