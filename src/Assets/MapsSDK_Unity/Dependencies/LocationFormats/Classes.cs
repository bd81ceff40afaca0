/*
 * Provides a session-aware data retriever plus several small value types: a four-string lookup
 * key, session settings, and the parts of a 4x4 block colour codec. SessionClient is built only
 * through its async factories, which construct it, fetch a session result from its
 * MapSessionClient store, and optionally fetch and merge extra configuration. Each request through
 * SendWithParametersAsync, except one whose path equals the log path, first fetches that session
 * and puts its Name into the x-BM-Key header before calling the base retriever. DecodedBlock
 * expands a CompressedBlock's two RGB565 endpoints into four colours using Rgb565Color's
 * unpacking, and PackIndex builds the 2-bit-per-pixel index word.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 1591

#nullable enable
/// <summary>
/// Adds session handling on top of DataRetriever2. The constructor is private, so callers must go
/// through CreateAsync or CreateWithRetrieverAsync, which also perform the first session fetch.
/// </summary>
internal class SessionClient : DataRetriever2 {

	/// <summary>
	/// Created in the constructor with this client passed in, so the store and this client hold
	/// references to each other.
	/// </summary>
	private readonly MapSessionClient store;
	/// <summary>
	/// Requests whose path matches this exactly skip the session lookup and header stamping in
	/// SendWithParametersAsync.
	/// </summary>
	private readonly string logPath;
	private readonly System.Version version;

	public MapSessionClient GetStore() {
		return store;
	}

	/// <summary>
	/// Builds an ApiClient from the configuration and cacheProvider, using a fresh ClientOptions
	/// when cacheProvider is null, then runs the same setup as CreateWithRetrieverAsync.
	/// </summary>
	public static async System.Threading.Tasks.Task<SessionClient> CreateAsync(string? clientId, string? key, string? sessionKey, System.Version version, ConfigurationStore configuration, ClientOptions? cacheProvider = null, SessionSettings? loggingOptions = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		return await CreateWithRetrieverAsync(clientId, key, sessionKey, version, configuration, new ApiClient(configuration, cacheProvider ?? new ClientOptions()), loggingOptions, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Order matters. It checks configuration for null, defaults the settings, constructs the
	/// client, then awaits one session result. Only after that can the optional configuration
	/// request use the session's Region and Segment as its query values.
	/// </summary>
	public static async System.Threading.Tasks.Task<SessionClient> CreateWithRetrieverAsync(string? clientId, string? key, string? sessionKey, System.Version version, ConfigurationStore configuration, DataRetriever dataRetreiver, SessionSettings? loggingOptions = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		if (configuration == null) {
			throw new System.ArgumentNullException("configuration");
		}

		loggingOptions = loggingOptions ?? new SessionSettings();

		var session = new SessionClient(clientId, key, sessionKey, version, configuration, dataRetreiver, loggingOptions);

		var response = await session.GetStore().GetResultAsync(null, cancellationToken).ConfigureAwait(false);

		// The "configuration" request goes through this client's own SendWithParametersAsync, so
		// it fetches the session again and carries the x-BM-Key header. Its parsed text is merged
		// into the same ConfigurationStore the caller passed in.
		if (configuration.HasKey("configuration")) {
			var reqConfigResult = await session.SendWithParametersAsync<object>("configuration", null, new Dictionary<string, object> {
				{ "market", response.Region },
				{ "region", response.Segment }
			}, cancellationToken).ConfigureAwait(false);
			var keyResponse = ConfigurationReader.Parse(await reqConfigResult.ReadTextAsync(cancellationToken).ConfigureAwait(false));
			configuration.Merge(keyResponse);
		}

		return session;
	}

	/// <summary>
	/// The version check runs before anything else in this body. A null version therefore throws
	/// before the log path is resolved or the store is created.
	/// </summary>
	private SessionClient(string? clientId, string? key, string? sessionKey, System.Version version, ConfigurationStore configuration, DataRetriever dataRetriever, SessionSettings loggingOptions) : base(configuration, dataRetriever, loggingOptions) {
		this.version = version ?? throw new System.ArgumentNullException("version");
		// A null, empty or whitespace-only log path in the settings falls back to DefaultLogPath.
		logPath = string.IsNullOrWhiteSpace(loggingOptions.GetLogPath()) ? SessionSettings.DefaultLogPath : loggingOptions.GetLogPath();

		if (dataRetriever == null) {
			throw new System.ArgumentNullException("dataRetriever");
		}

		// Created last, once version and logPath are set, because the store receives this partly
		// built client.
		store = new MapSessionClient(clientId, key, sessionKey, version, this, loggingOptions);
	}

	/// <summary>
	/// Returns the store's session result unchanged. No request is sent through this client's own
	/// send path.
	/// </summary>
	public async System.Threading.Tasks.Task<ExpiringAccessInfo> RequestAsync(ClientSession? additionalHeaders = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		return await GetStore().GetResultAsync(additionalHeaders, cancellationToken).ConfigureAwait(false);
	}

	public override async System.Threading.Tasks.Task<ContentSourceBase> SendRequestAsync(string path, ClientSession? additionalHeaders = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		return await SendWithParametersAsync<object>(path, additionalHeaders, null, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// The path is compared to logPath with ordinary string equality, which is case-sensitive.
	/// </summary>
	public override async System.Threading.Tasks.Task<ContentSourceBase> SendWithParametersAsync<T>(string path, ClientSession? additionalHeaders = null, Dictionary<string, T>? queryString = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		if (path != logPath) {
			//Explictly get the session key here so we can incude it in the additional headers. This allows us to hang onto the 
			//base request parameters for use by subsequent requests in the session.
			var session = await GetStore().GetResultAsync(additionalHeaders, cancellationToken).ConfigureAwait(false);
			// Headers are created only when the caller passed none. A caller-supplied
			// ClientSession is changed in place by the SetHeader call below.
			if (additionalHeaders == null) {
				additionalHeaders = CreateRestRequest("SessionDataRetreiver", version);
			}
			// The header value is the Name of the session result just fetched, so every non-log
			// request triggers a store lookup first.
			additionalHeaders.SetHeader("x-BM-Key", session.Name);
		}
		return await BaseSendWithParametersAsync(path, additionalHeaders, queryString, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Calls the base implementation directly, so the path and headers go out without passing
	/// through this class's override again.
	/// </summary>
	private System.Threading.Tasks.Task<ContentSourceBase> BaseSendWithParametersAsync<T>(string path, ClientSession? additionalHeaders = null, Dictionary<string, T>? queryString = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken)) {
		return base.SendWithParametersAsync(path, additionalHeaders, queryString, cancellationToken);
	}
}

/// <summary>
/// Immutable key whose equality and hash cover all four strings in order. The default struct value
/// has four null strings, and two such keys compare equal.
/// </summary>
internal readonly struct LookupKey : System.IEquatable<LookupKey> {
	readonly string first;
	readonly string second;
	readonly string third;
	readonly string fourth;

	public override bool Equals(object? obj) {
		if (obj is LookupKey) {
			var key = (LookupKey)obj;
			return Equals(key);
		}

		return false;
	}

	public bool Equals(LookupKey other) {
		return GetFirst() == other.GetFirst() &&
			GetSecond() == other.GetSecond() &&
			GetThird() == other.GetThird() &&
			GetFourth() == other.GetFourth();
	}

	/// <summary>
	/// Folds each string's hash into a running value by multiplying and adding, which wraps on
	/// overflow in the default unchecked context. EqualityComparer&lt;string&gt;.Default gives 0
	/// for a null string, so partly null keys still hash.
	/// </summary>
	public override int GetHashCode() {
		var hashCode = 1146792720;
		hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(GetFirst());
		hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(GetSecond());
		hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(GetThird());
		hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(GetFourth());
		return hashCode;
	}

	public string GetFirst() {
		return first;
	}

	public string GetSecond() {
		return second;
	}

	public string GetThird() {
		return third;
	}

	public string GetFourth() {
		return fourth;
	}

	public static bool operator ==(LookupKey a, LookupKey b) {
		return a.Equals(b);
	}

	public static bool operator !=(LookupKey a, LookupKey b) {
		return !(a == b);
	}

	/// <summary>
	/// Arguments map in order to first, second, third and fourth. Equality depends on this order,
	/// so swapped arguments produce a different key.
	/// </summary>
	public LookupKey(string pubky, string pcreg, string eureg, string mkt) {
		first = pubky;
		second = pcreg;
		third = eureg;
		fourth = mkt;
	}
}

/// <summary>
/// Supplies the log path that SessionClient compares request paths against, plus a label.
/// </summary>
internal class SessionSettings : SettingsBase {
	internal const string DefaultLogPath = "logging\\session";

	public string GetLogPath() {
		return logPath;
	}

	public void SetLogPath(string value) {
		logPath = value;
	}

	/// <summary>
	/// Starts as DefaultLogPath until SetLogPath is called. SessionClient still replaces a blank
	/// value with the default.
	/// </summary>
	string logPath = DefaultLogPath;

	public string GetLabel() {
		return label;
	}

	public void SetLabel(string value) {
		label = value;
	}

	/// <summary>
	/// Holds null until SetLabel is called.
	/// </summary>
	string label;
}

/// <summary>
/// One 4x4 compressed block, 64 bits in all: two 16-bit RGB565 endpoints and a 32-bit word holding
/// 16 pixels of 2 bits each.
/// </summary>
internal readonly struct CompressedBlock : System.IEquatable<CompressedBlock> {

	/// <summary>
	/// Width and height of a block in pixels.
	/// </summary>
	public const uint BlockDimension = 4u;

	/// <summary>
	/// Number of pixels in a block.
	/// </summary>
	public const uint BlockPixelCount = 16u;

	/// <summary>
	/// First color encoded in RGB565.
	/// </summary>
	readonly ushort color0;

	/// <summary>
	/// Second color encoded in RGB565.
	/// </summary>
	readonly ushort color1;

	/// <summary>
	/// 2-bit color index for each of the 16 pixels.
	/// </summary>
	readonly uint indices;

	/// <summary>
	/// First color encoded in RGB565.
	/// </summary>
	public ushort Color0() {
		return color0;
	}
	/// <summary>
	/// Second color encoded in RGB565.
	/// </summary>
	public ushort Color1() {
		return color1;
	}
	/// <summary>
	/// 2-bit color index for each of the 16 pixels.
	/// </summary>
	public uint Indices() {
		return indices;
	}

	public override bool Equals(object? obj) {
		if (obj is CompressedBlock) {
			var block = (CompressedBlock)obj;
			return Equals(block);
		}

		return false;
	}

	public bool Equals(CompressedBlock other) {
		return Color0() == other.Color0() &&
			Color1() == other.Color1() &&
			Indices() == other.Indices();
	}

	public override int GetHashCode() {
		var hashCode = 1397529896;
		hashCode = hashCode * -1521134295 + Color0().GetHashCode();
		hashCode = hashCode * -1521134295 + Color1().GetHashCode();
		hashCode = hashCode * -1521134295 + Indices().GetHashCode();
		return hashCode;
	}

	public static bool operator ==(CompressedBlock a, CompressedBlock b) {
		return a.Equals(b);
	}

	public static bool operator !=(CompressedBlock a, CompressedBlock b) {
		return !(a == b);
	}

	/// <summary>
	/// Arguments map in order to color0, color1 and indices. Nothing is validated.
	/// </summary>
	public CompressedBlock(ushort a, ushort b, uint c) {
		color0 = a;
		color1 = b;
		indices = c;
	}
}

/// <summary>
/// Expanded block
/// </summary>
internal readonly struct DecodedBlock : System.IEquatable<DecodedBlock> {
	/// <summary>
	/// Represents a Color
	/// </summary>
	readonly Rgb565Color color0;
	/// <summary>
	/// Represents a Color
	/// </summary>
	readonly Rgb565Color color1;
	/// <summary>
	/// Represents a Color
	/// </summary>

	readonly Rgb565Color color2;
	/// <summary>
	/// Represents a Color
	/// </summary>
	readonly Rgb565Color color3;
	/// <summary>
	/// Copied unchanged from the compressed block. Each 2-bit field selects colour 0 to 3 for one
	/// pixel.
	/// </summary>
	readonly uint indices;

	/// <summary>
	/// Represents a Color
	/// </summary>
	public Rgb565Color GetColor0() {
		return color0;
	}
	/// <summary>
	/// Represents a Color
	/// </summary>
	public Rgb565Color GetColor1() {
		return color1;
	}
	/// <summary>
	/// Represents a Color
	/// </summary>
	public Rgb565Color GetColor2() {
		return color2;
	}
	/// <summary>
	/// Represents a Color
	/// </summary>
	public Rgb565Color GetColor3() {
		return color3;
	}
	public uint GetIndices() {
		return indices;
	}

	public override bool Equals(object? obj) {
		if (obj is DecodedBlock) {
			var block = (DecodedBlock)obj;
			return Equals(block);
		}

		return false;
	}

	public bool Equals(DecodedBlock other) {
		return GetColor0().Equals(other.GetColor0()) &&
			GetColor1().Equals(other.GetColor1()) &&
			GetColor2().Equals(other.GetColor2()) &&
			GetColor3().Equals(other.GetColor3()) &&
			GetIndices() == other.GetIndices();
	}

	public override int GetHashCode() {
		var hashCode = -1578272942;
		hashCode = hashCode * -1521134295 + GetColor0().GetHashCode();
		hashCode = hashCode * -1521134295 + GetColor1().GetHashCode();
		hashCode = hashCode * -1521134295 + GetColor2().GetHashCode();
		hashCode = hashCode * -1521134295 + GetColor3().GetHashCode();
		hashCode = hashCode * -1521134295 + GetIndices().GetHashCode();
		return hashCode;
	}

	public static bool operator ==(DecodedBlock a, DecodedBlock b) {
		return a.Equals(b);
	}

	public static bool operator !=(DecodedBlock a, DecodedBlock b) {
		return !(a == b);
	}

	public DecodedBlock(in Rgb565Color color0, in Rgb565Color color1, in Rgb565Color color2, in Rgb565Color color3, uint a) {
		this.color0 = color0;
		this.color1 = color1;
		this.color2 = color2;
		this.color3 = color3;
		indices = a;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static unsafe DecodedBlock FromCompressedBlock(CompressedBlock* a) {
		var c0 = Rgb565Color.FromRgb565((*a).Color0());
		var c1 = Rgb565Color.FromRgb565((*a).Color1());

		//Interpolate colors.
		var c2 = new Rgb565Color(
			(byte)((2 * c0.Red() + c1.Red() + 1) / 3),
			(byte)((2 * c0.Green() + c1.Green() + 1) / 3),
			(byte)((2 * c0.Blue() + c1.Blue() + 1) / 3));

		// Each channel of c2 is (2*c0 + c1 + 1)/3 and c3 is the mirror, (c0 + 2*c1 + 1)/3, both in
		// integer arithmetic. For example, with red endpoints 255 and 0, c2 = 511/3 = 170 and c3 =
		// 256/3 = 85. The largest sum is 766/3 = 255, so the byte casts never overflow.
		var c3 = new Rgb565Color(
			(byte)((c0.Red() + 2 * c1.Red() + 1) / 3),
			(byte)((c0.Green() + 2 * c1.Green() + 1) / 3),
			(byte)((c0.Blue() + 2 * c1.Blue() + 1) / 3));

		return new DecodedBlock(in c0, in c1, in c2, in c3, (*a).Indices());
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static uint PackIndex(uint block, byte colorNdx, byte x, byte y) {
		block |= (uint)(colorNdx << 2 * (x + y * 4));
		return block;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public static uint PackIndexWide(uint block, byte colorNdx, uint x, uint y) {
		// Same layout as PackIndex but takes uint coordinates. The shift is computed once and
		// narrowed to a byte.
		byte shift = (byte)(2 * (x + y * 4));
		block |= (uint)(colorNdx << shift);
		return block;
	}
}

/// <summary>
/// Color Approximations
/// </summary>
internal static class ColorMath {

	/// <summary>
	/// Convert (lossy) byte to linear float
	/// </summary>
	/// <param name="n">value to convert</param>
	/// <returns>restored float value</returns>
	public static float ToLinear(byte n) {
		// Squares the byte and divides by 255 squared (65025), mapping 0 to 255 onto 0 to 1. For
		// example, 128 gives 16384/65025, about 0.252.
		return (n * n) / 65025f;
	}

	/// <summary>
	/// Convert (lossy) float to byte
	/// </summary>
	/// <param name="x">value to convert</param>
	/// <returns>restored byte value</returns>
	public static byte ToGamma(float x) {
		// Inverts ToLinear with a square root scaled by 255. The cast truncates rather than
		// rounds, so the result is meant for inputs from 0 to 1.
		return (byte)(255f * (float)System.Math.Sqrt(x));
	}
}

/// <summary>
/// Represents a color
/// </summary>
internal readonly struct Rgb565Color : System.IEquatable<Rgb565Color> {
	/// <summary>
	/// These hold raw 5/6/5-bit values when built by FromRaw565 and full 8-bit values when built by
	/// FromRgb565. ToRgb565 shifts without rescaling, so it expects the raw ranges.
	/// </summary>
	readonly byte red;
	readonly byte green;
	readonly byte blue;

	public byte Red() {
		return red;
	}
	public byte Green() {
		return green;
	}
	public byte Blue() {
		return blue;
	}

	public override bool Equals(object? obj) {
		if (obj is Rgb565Color) {
			var color = (Rgb565Color)obj;
			return Equals(color);
		}

		return false;
	}

	public bool Equals(Rgb565Color other) {
		return Red() == other.Red() &&
			Green() == other.Green() &&
			Blue() == other.Blue();
	}

	public override int GetHashCode() {
		var hashCode = -839137856;
		hashCode = hashCode * -1521134295 + Red().GetHashCode();
		hashCode = hashCode * -1521134295 + Green().GetHashCode();
		hashCode = hashCode * -1521134295 + Blue().GetHashCode();
		return hashCode;
	}

	public static bool operator ==(Rgb565Color a, Rgb565Color b) {
		return a.Equals(b);
	}

	public static bool operator !=(Rgb565Color a, Rgb565Color b) {
		return !(a == b);
	}

	public Rgb565Color(byte r, byte g, byte b) {
		red = r;
		green = g;
		blue = b;
	}

	//Pack color to Rgb565
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	internal ushort ToRgb565() {
		// Puts red in bits 11 to 15, green in 5 to 10 and blue in 0 to 4. For example, raw (31,
		// 63, 31) packs to 0xFFFF.
		return (ushort)(Red() << 11 | Green() << 5 | Blue());
	}

	//Get squared color distance
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public int DistanceSquared(in Rgb565Color color) {
		// Squared Euclidean distance over the three channels without weighting. For example,
		// (10,0,0) to (13,4,0) gives 9 + 16 = 25.
		int d1 = color.Red() - Red(), d2 = color.Green() - Green(), d3 = color.Blue() - Blue();
		return d1 * d1 + d2 * d2 + d3 * d3;
	}

	//unpack from Rgb565
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	internal static Rgb565Color FromRaw565(ushort value) {
		// Masks out each field and shifts it down without scaling, so red and blue range 0 to 31
		// and green 0 to 63.
		byte r = (byte)((value & 0xF800) >> 11);
		byte g = (byte)((value & 0x7E0) >> 5);
		byte b = (byte)(value & 0x1F);
		return new Rgb565Color(r, g, b);
	}

	/// <summary>
	/// Convert Rgb565 to an 8-bit color
	/// </summary>
	/// <param name="value">value to convert</param>
	/// <returns>reconstructed color</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	internal static Rgb565Color FromRgb565(ushort value) {
		//Convert and scale to 8-bit.
		byte r = (byte)(((value & 0xF800) >> 11) * 527 + 23 >> 6);
		// Each channel is scaled to 0 to 255 as (v*527 + 23) >> 6 for 5-bit fields and (v*259 +
		// 33) >> 6 for 6-bit green. Addition binds tighter than the shift. Red 31 gives 16360 >> 6
		// = 255, green 63 gives 16350 >> 6 = 255, and zero stays 0.
		byte g = (byte)(((value & 0x7E0) >> 5) * 259 + 33 >> 6);
		byte b = (byte)((((value & 0x1f)) * 527 + 23) >> 6);
		return new Rgb565Color(r, g, b);
	}
}
