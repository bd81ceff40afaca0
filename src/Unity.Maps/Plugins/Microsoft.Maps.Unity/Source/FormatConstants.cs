/// <summary>
/// Numeric codes for the binary scene format that ModelSerializer writes: tile type codes, size
/// limits, vertex-attribute bit flags and the string tags placed in the header and in tiles.
/// WriteTo and its writers use most of these values as literals rather than through these names, so
/// a value changed here must also be changed there.
/// </summary>
internal class FormatConstants
{
    /// <summary>
    /// WriteTo throws ModelStateException for more meshes than this, which keeps every mesh index
    /// below the 65535 index used for the scene-level property bag.
    /// </summary>
    public const uint MaxShortIndex = 65534u;

    /// <summary>
    /// WritePoints throws ModelFormatException above this count, because the frame count is written
    /// as a ushort.
    /// </summary>
    public const uint MaxFrameCount = 65535u;

    public const byte FormatVersion = 1;

    public const byte NoneFlag = 0;

    public const ushort HeaderSize = 12;

    /// <summary>
    /// The 2-byte ushort end marker plus the 4-byte uint zero that WriteEndOfFileToStream emits.
    /// </summary>
    public const ushort FooterSize = 6;

    public const ushort SectionBounds = 256;

    public const ushort SectionOrigin = 257;

    public const ushort SectionStringMap = 512;

    public const ushort SectionScale = 768;

    public const ushort SectionMatrix = 1024;

    /// <summary>A tile that contains the serialized geometry data.</summary>
    public const ushort SectionVertices = 1280;

    /// <summary>A tile that contains the serialized geometry data indices.</summary>
    public const ushort SectionIndices = 1281;

    /// <summary>A tile that contains the serialized geometry.</summary>
    public const ushort SectionItemInfo = 1536;

    public const ushort SectionReserved = 1792;

    public const ushort SectionTags = 2048;

    public const ushort SectionTable = 2304;

    public const ushort SectionItemMaterials = 2305;

    public const ushort SectionPayload = 4096;

    public const ushort SectionPayloadAlt = 4097;

    /// <summary>A tile that indicates the end of the file.</summary>
    public const ushort EndMarker = 65535;

    /// <summary>
    /// AddMeshBuffers ORs these bits together. Positions are always set; each other bit is set only
    /// when the mesh's array for it is non-null and non-empty.
    /// </summary>
    public const ushort FlagPositions = 1;

    public const ushort FlagNormals = 2;

    public const ushort FlagColors = 4;

    public const ushort FlagWeights = 16;

    public const ushort FlagAlphas = 32;

    public const ushort FlagTangents = 64;

    public const ushort FlagBoneFlags = 128;

    public const ushort NoTagValue = 65535;

    public const byte ModeAbsolute = 0;

    public const byte ModeRelative = 1;

    public static readonly string HeaderMagic = StringDecoder.Decode(new byte[] { 1, 90, 50, 86, 118, 98, 87, 57, 107, 90, 87, 119, 61 });

    public static readonly byte[] EmptyBuffer = new byte[1];

    public static readonly string MatrixTag = StringDecoder.Decode(new byte[] { 1, 86, 48, 57, 83, 84, 69, 81, 61 });

    public static readonly string MaterialTag = StringDecoder.Decode(new byte[] { 1, 90, 109, 57, 118, 100, 65, 61, 61 });
}
