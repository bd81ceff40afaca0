/*
 * Fetches remote data through one client session that the constructor creates from the retriever,
 * tagged with this assembly's version. Each public method fills a parameter dictionary, sends a
 * named request through that shared session and then turns the response stream into a result.
 * GetModulesAsync unpacks an archive of per-module archives into schemas; the other methods hand
 * the stream to a message parser or return it wrapped in a reader. Every request also carries the
 * same fixed "0" string parameter.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

internal class ModuleFetcher : LoaderBase {
	/// <summary>
	/// Source of both the session and every request sent by this class.
	/// </summary>
	private readonly DataRetriever retriever;
	/// <summary>
	/// Created once in the constructor and reused by every request, so all calls share the same
	/// session and version tag.
	/// </summary>
	private readonly ClientSession session;
	public ModuleFetcher(DataRetriever retriever) {
		this.retriever = retriever;
		string typeName = typeof(ModuleFetcher).AssemblyQualifiedName;
		System.Version version = new AssemblyName(typeName.Substring(typeName.IndexOf(", ", System.StringComparison.Ordinal) + 2)).Version;
		session = retriever.CreateRestRequest(StringDecoder.Decode(new byte[]{
			1,
			84,
			50,
			82,
			50,
			99,
			49,
			90,
			108,
			89,
			51,
			82,
			118,
			99,
			107,
			82,
			104,
			100,
			71,
			69,
			61
		}), version);
	}
	/// <summary>
	/// Returns one schema per module id; an empty archive gives an empty dictionary.
	/// </summary>
	public async Task<Dictionary<int, SchemaModel>> GetModulesAsync(int id, CancellationToken token = default) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			50,
			86,
			117,
			83,
			87,
			81,
			61
		}), id);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			86,
			105,
			90,
			71,
			57,
			116,
			89,
			87,
			108,
			117
		}), "0");
		ContentSourceBase source = await retriever.SendWithParametersAsync<object>(StringDecoder.Decode(new byte[]{
			1,
			98,
			50,
			82,
			50,
			99,
			49,
			120,
			122,
			89,
			50,
			104,
			108,
			98,
			87,
			69,
			61
		}), session, parameters, token).ConfigureAwait(false);
		Dictionary<string, byte[]> entries;
		// The reader and stream are closed once ReadEntries returns, so every entry must already
		// be copied into its byte array by then.
		using (Stream stream = await source.GetStreamAsync(token).ConfigureAwait(false))
		using (BinaryReader reader = new BinaryReader(stream)) {
			entries = ArchiveReader.ReadEntries(reader);
		}
		// All schemas are loaded against the assembly that holds GeometryCursor, whatever module
		// they come from.
		Assembly assembly = typeof(GeometryCursor).Assembly;
		Dictionary<int, SchemaModel> result = new Dictionary<int, SchemaModel>();
		foreach (KeyValuePair<string, byte[]> entry in entries) {
			// Each entry's bytes are themselves a compressed archive, so they are decompressed and
			// then read as a name-to-bytes map of files.
			Dictionary<string, byte[]> files = ArchiveReader.ReadDictionary(ArchiveReader.DecompressArchive(entry.Value));
			// Entry keys must be integer text in invariant form, or Parse throws and the whole
			// call fails; keys such as "1" and "01" give the same id, and the later one overwrites
			// the earlier in result.
			int moduleId = int.Parse(entry.Key, CultureInfo.InvariantCulture);
			// A module archive without this file makes the indexer throw KeyNotFoundException,
			// which aborts the call.
			using (MemoryStream schemaStream = new MemoryStream(files[StringDecoder.Decode(new byte[]{
				1,
				85,
				50,
				78,
				111,
				90,
				87,
				49,
				104,
				76,
				109,
				57,
				117,
				100,
				65,
				61,
				61
			})])) {
				result[moduleId] = SchemaModel.LoadSchema(schemaStream, assembly);
			}
		}
		return result;
	}
	/// <summary>
	/// Unlike the other methods, the raw response is not parsed here: the caller gets a reader over
	/// the stream and must dispose it, which also closes the stream.
	/// </summary>
	public async Task<BinaryReader> FetchPayloadAsync(int id, string name, string version, CancellationToken token = default) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			86,
			105,
			90,
			71,
			57,
			116,
			89,
			87,
			108,
			117
		}), "0");
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			50,
			86,
			117,
			83,
			87,
			81,
			61
		}), id);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			51,
			74,
			112,
			90,
			69,
			108,
			107
		}), name);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			78,
			118,
			100,
			88,
			74,
			106,
			90,
			81,
			61,
			61
		}), version);
		ContentSourceBase source = await retriever.SendWithParametersAsync<object>(StringDecoder.Decode(new byte[]{
			1,
			98,
			50,
			82,
			50,
			99,
			49,
			120,
			111,
			90,
			87,
			70,
			107,
			90,
			88,
			73,
			61
		}), session, parameters, token).ConfigureAwait(false);
		// The stream is left open inside the returned reader so the caller can read it after this
		// method ends.
		return new BinaryReader(await source.GetStreamAsync(token).ConfigureAwait(false));
	}
	/// <summary>
	/// The enum is sent as its integer value, so the server sees the numeric value of the DataKind
	/// member.
	/// </summary>
	public async Task<ChunkIndexMessage> GetResourceAsync(DataKind kind, int id, CancellationToken token = default) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			82,
			53,
			99,
			71,
			86,
			74,
			90,
			65,
			61,
			61
		}), (int)kind);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			74,
			106
		}), id);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			86,
			105,
			90,
			71,
			57,
			116,
			89,
			87,
			108,
			117
		}), "0");
		ContentSourceBase source = await retriever.SendWithParametersAsync<object>(StringDecoder.Decode(new byte[]{
			1,
			98,
			50,
			82,
			50,
			99,
			49,
			120,
			50,
			90,
			88,
			74,
			122,
			97,
			87,
			57,
			117
		}), session, parameters, token).ConfigureAwait(false);
		// The whole response body is parsed into a ChunkIndexMessage before the task completes.
		return ChunkIndexMessage.ReadFrom(await source.GetStreamAsync(token).ConfigureAwait(false));
	}
	/// <summary>
	/// Same request shape as GetResourceAsync, but the id goes under a different parameter name and
	/// the reply is parsed as a DataIndexMessage.
	/// </summary>
	public async Task<DataIndexMessage> GetDocumentAsync(DataKind kind, int id, CancellationToken token = default) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			82,
			53,
			99,
			71,
			86,
			74,
			90,
			65,
			61,
			61
		}), (int)kind);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			90,
			108,
			99,
			110,
			78,
			112,
			98,
			50,
			52,
			61
		}), id);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			86,
			105,
			90,
			71,
			57,
			116,
			89,
			87,
			108,
			117
		}), "0");
		ContentSourceBase source = await retriever.SendWithParametersAsync<object>(StringDecoder.Decode(new byte[]{
			1,
			98,
			50,
			82,
			50,
			99,
			49,
			120,
			112,
			98,
			109,
			82,
			108,
			101,
			65,
			61,
			61
		}), session, parameters, token).ConfigureAwait(false);
		return DataIndexMessage.ReadFrom(await source.GetStreamAsync(token).ConfigureAwait(false));
	}
	/// <summary>
	/// Extends the GetDocumentAsync parameters with the tile key's QuadTileId, so one call targets
	/// one tile of the given kind and id.
	/// </summary>
	public async Task<ChunkResponseMessage> GetBundleAsync(DataKind kind, int id, TileKey context, CancellationToken token = default) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			82,
			53,
			99,
			71,
			86,
			74,
			90,
			65,
			61,
			61
		}), (int)kind);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			90,
			71,
			70,
			48,
			89,
			86,
			90,
			108,
			99,
			110,
			78,
			112,
			98,
			50,
			52,
			61
		}), id);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			89,
			50,
			104,
			49,
			98,
			109,
			116,
			74,
			90,
			65,
			61,
			61
		}), context.QuadTileId);
		parameters.Add(StringDecoder.Decode(new byte[]{
			1,
			99,
			51,
			86,
			105,
			90,
			71,
			57,
			116,
			89,
			87,
			108,
			117
		}), "0");
		ContentSourceBase source = await retriever.SendWithParametersAsync<object>(StringDecoder.Decode(new byte[]{
			1,
			98,
			50,
			82,
			50,
			99,
			49,
			120,
			106,
			97,
			72,
			86,
			117,
			97,
			119,
			61,
			61
		}), session, parameters, token).ConfigureAwait(false);
		// The response is parsed as a ChunkResponseMessage directly from the stream.
		return ChunkResponseMessage.ReadFrom(await source.GetStreamAsync(token).ConfigureAwait(false));
	}
}
