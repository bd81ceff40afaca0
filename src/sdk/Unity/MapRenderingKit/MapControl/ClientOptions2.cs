/// <summary>
/// Options of a <see cref="TileImageryClient"/>: decoding options, coordinate space and the products of its elevation,
/// coverage map and model tiles.
/// </summary>
internal class ClientOptions2
{
    public ChunkOptions ChunkOptions { get; set; }

    public TileModeOption TileMode { get; set; }

    public string ElevationUriPattern { get; set; } = "hrdtm";

    public string CoverageUriPattern { get; set; } = "hrdtm";

    public string ModelUriPattern { get; set; } = "3dv3";
}
