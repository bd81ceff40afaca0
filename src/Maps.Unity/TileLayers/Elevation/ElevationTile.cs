using Microsoft.Geospatial;
using System;
using System.Threading.Tasks;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// An imagery tile containing elevation data.
    /// </summary>
    public class ElevationTile
    {
        /// <summary>
        /// The id of the tile, encoded using the standard Bing Maps System.
        /// </summary>
        public TileId TileId { get; }

        /// <summary>
        /// Gets the level of detail for tile.
        /// </summary>
        public TileLevelOfDetail LevelOfDetail { get; }

        /// <summary>
        /// Gets the width of the tile, in units.
        /// </summary>
        public int Width => DataSource().Width();

        /// <summary>
        /// Gets the height of the tile, in units.
        /// </summary>
        public int Height => DataSource().Height();

        /// <summary>
        /// Width and Height of the tile are read through this grid on every access rather than
        /// stored on the tile, so they always match the wrapped data.
        /// </summary>
        internal ElevationGrid DataSource() { return dataSource; }
        private readonly ElevationGrid dataSource;

        /// <summary>
        /// LevelOfDetail is computed once here from the tile id, so it always agrees with TileId
        /// for the lifetime of the tile.
        /// </summary>
        internal ElevationTile(TileId tileId, ElevationGrid rawTile)
        {
            TileId = tileId;
            LevelOfDetail = TileOperations.CalculateLevelOfDetail(tileId);
            dataSource = rawTile;
        }

        /// <summary>
        /// Creates an <see cref="ElevationTile"/> object from a row-major array of height values.
        /// </summary>
        /// <param name="tileId">
        /// The id of the tile, encoded using the standard Bing Maps System.
        /// </param>
        /// <param name="width">
        /// The width of the tile, in units.
        /// </param>
        /// <param name="height">
        /// The height of the tile, in units.
        /// </param>
        /// <param name="dataInMeters">
        /// An array of elevation values (row-major order).
        /// The length of this array must be exactly the same as <paramref name="width"/> times the <paramref name="height"/>.
        /// </param>
        /// <returns>A new <see cref="ElevationTile"/>.</returns>
        public static ElevationTile FromDataInMeters(TileId tileId, int width, int height, float[] dataInMeters)
        {
            //Argument validation
            if (tileId == TileId.Null)
            {
                // A tile id equal to TileId.Null is rejected before anything else, so every tile
                // built here has a real id from which the level of detail can be computed.
                throw new ArgumentException($"{nameof(tileId)} is invalid: {tileId}");
            }
            // Each side needs at least two samples, so 1x1 grids and zero or negative sizes are
            // rejected.
            if (width <= 1 || height <= 1)
            {
                throw new ArgumentException($"{width}x{height} dimension is invalid.");
            }
            // Only square grids are accepted; a 256x257 request throws even when the array length
            // matches.
            if (width != height)
            {
                throw new ArgumentException($"Dimensions must be square. Actual: {width}x{height}");
            }
            if (dataInMeters == null)
            {
                throw new ArgumentNullException(nameof(dataInMeters));
            }
            // Both a shorter and a longer array are rejected. For example, width 257 needs exactly
            // 66049 floats.
            if (dataInMeters.Length != width * height)
            {
                throw new ArgumentException($"{nameof(dataInMeters)} does not contain {width}x{height} floating point values.");
            }

            //Construct the internal raw tile object
            var rawtile = new FloatElevationTileData(width, height, dataInMeters);

            //Wrap the raw tile in an external container, and return to caller.
            return new ElevationTile(tileId, rawtile);
        }

        /// <summary>
        /// Creates an <see cref="ElevationTile"/> object from an array of bytes containing
        /// a row-major array of height values. Each value is stored as a 32-bit floating-point
        /// value in little-endian byte order.
        /// </summary>
        /// <param name="tileId">
        /// The id of the tile, encoded using the standard Bing Maps System.
        /// </param>
        /// <param name="width">
        /// The width of the tile, in units.
        /// </param>
        /// <param name="height">
        /// The height of the tile, in units.
        /// </param>
        /// <param name="dataInMetersAsBytes">
        /// An array of elevation values (row-major order).
        /// </param>
        /// <param name="dataOffset">
        /// The starting byte offset into <paramref name="dataInMetersAsBytes"/> that the first
        /// height value will be read.
        /// </param>
        /// <returns>A new <see cref="ElevationTile"/>.</returns>
        public static ElevationTile FromDataInMeters(TileId tileId, int width, int height, byte[] dataInMetersAsBytes, int dataOffset = 0)
        {
            //Argument validation
            if (tileId == TileId.Null)
            {
                throw new ArgumentException($"{nameof(tileId)} is invalid: {tileId}");
            }
            // Same size and shape rules as the float[] overload: both sides at least 2 and equal.
            if (width <= 1 || height <= 1)
            {
                throw new ArgumentException($"{width}x{height} dimension is invalid.");
            }
            if (width != height)
            {
                throw new ArgumentException($"Dimensions must be square. Actual: {width}x{height}");
            }
            if (dataInMetersAsBytes == null)
            {
                throw new ArgumentNullException(nameof(dataInMetersAsBytes));
            }
            // Each height is a 4-byte float, so the byte array must hold width * height * 4 bytes
            // from dataOffset onward.
            const int bytesPerValue = 4;
            // For a 257x257 tile this is 66049 * 4 = 264196 bytes.
            int squaresize = width * height * bytesPerValue;
            // Extra bytes after the grid are allowed here, unlike the float[] overload, which
            // demands an exact length.
            if (dataOffset + squaresize > dataInMetersAsBytes.Length)
            {
                throw new ArgumentOutOfRangeException($"{dataOffset} and {squaresize} exceed length of {nameof(dataInMetersAsBytes)}");
            }

            //Construct the internal raw tile object
            var rawtile = new FloatElevationGrid(width, height, dataInMetersAsBytes, dataOffset);

            //Wrap the raw tile in an external container, and return to caller.
            return new ElevationTile(tileId, rawtile);
        }

        /// <summary>
        /// Creates an <see cref="ElevationTile"/> from a row-major array of normalized 16-bit values.
        /// For this constructor, <paramref name="minElevationInMeters"/> is the height, in meters
        /// represented by a normalized value of 0, and <paramref name="elevationRangeInMeters"/> is the
        /// range of elevation values contained in this tile. For example, when minElevationInMeters is
        /// 1000, and elevationRangeInMeters is 100, then a normalized value of 0 represents a height
        /// of 1000 meters, and a normalized value of 65535 represents a height of 1100 meters.
        /// Values between 0 and 65535 are mapped to heights linearly between 1000 and 1100.
        /// </summary>
        /// <param name="tileId">
        /// The id of the tile, encoded using the standard Bing Maps System.
        /// </param>
        /// <param name="width">
        /// The width of the tile, in units.
        /// </param>
        /// <param name="height">
        /// The height of the tile, in units.
        /// </param>
        /// <param name="minElevationInMeters">
        /// The elevation minimal elevation value of the tile in meters. Normalized heightmap values
        /// are relative to this elevation value. Heights at normalized value zero will be equal to
        /// <paramref name="minElevationInMeters"/>.
        /// </param>
        /// <param name="elevationRangeInMeters">
        /// The range of elevation values contained in this tile normalized to unsigned 16-bit integers.
        /// The sum of this value and <paramref name="minElevationInMeters"/> are used to calculate the
        /// maximum elevation value at the maximal normalized data value of 65535.
        /// <paramref name="minElevationInMeters"/> and <paramref name="elevationRangeInMeters"/> are
        /// combined to create a normalizing equation:
        /// </param>
        /// <param name="normalizedData">
        /// An array of normalized elevation values (row-major order).
        /// The length of this array must be exactly the same as <paramref name="width"/> times the <paramref name="height"/>.
        /// </param>
        /// <returns>A new <see cref="ElevationTile"/>.</returns>
        public static ElevationTile FromNormalizedData(TileId tileId, int width, int height, float minElevationInMeters, float elevationRangeInMeters, ushort[] normalizedData)
        {
            //Argument validation
            if (tileId == TileId.Null)
            {
                // Same argument rules as the float overloads; only the element type and the way
                // heights are scaled differ.
                throw new ArgumentException($"{nameof(tileId)} is invalid: {tileId}");
            }
            if (width <= 1 || height <= 1)
            {
                throw new ArgumentException($"{width}x{height} dimension is invalid.");
            }
            if (width != height)
            {
                throw new ArgumentException($"Dimensions must be square. Actual: {width}x{height}");
            }
            if (normalizedData == null)
            {
                throw new ArgumentNullException(nameof(normalizedData));
            }
            // The array must hold exactly one 16-bit value per sample, for example 66049 values
            // for a 257x257 tile.
            if (normalizedData.Length != width * height)
            {
                throw new ArgumentException($"{nameof(normalizedData)} does not contain {width}x{height} 16-bit values.");
            }

            //Construct the internal raw tile object
            var rawtile = new UInt16ElevationGrid(width, height, minElevationInMeters, elevationRangeInMeters, normalizedData);

            //Wrap the raw tile in an external container, and return to caller.
            return new ElevationTile(tileId, rawtile);
        }

        /// <summary>
        /// Creates an <see cref="ElevationTile"/> from an array of bytes containing a row-major array
        /// of normalized height values. Each value is stored as an unsigned 16-bit value in little-endian
        /// byte order. For this constructor, <paramref name="minElevationInMeters"/> is the height, in meters
        /// represented by a normalized value of 0, and <paramref name="elevationRangeInMeters"/> is the
        /// range of elevation values contained in this tile. For example, when minElevationInMeters is
        /// 1000, and elevationRangeInMeters is 100, then a normalized value of 0 represents a height
        /// of 1000 meters, and a normalized value of 65535 represents a height of 1100 meters.
        /// Values between 0 and 65535 are mapped to heights linearly between 1000 and 1100.
        /// </summary>
        /// <param name="tileId">
        /// The id of the tile, encoded using the standard Bing Maps System.
        /// </param>
        /// <param name="width">
        /// The width of the tile, in units.
        /// </param>
        /// <param name="height">
        /// The height of the tile, in units.
        /// </param>
        /// <param name="minElevationInMeters">
        /// The minimal elevation value of the tile in meters. Normalized heightmap values
        /// are relative to this elevation value. Heights at normalized value zero will be equal to
        /// <paramref name="minElevationInMeters"/>.
        /// </param>
        /// <param name="elevationRangeInMeters">
        /// The range of elevation values contained in this tile normalized to unsigned 16-bit integers.
        /// The sum of this value and <paramref name="minElevationInMeters"/> are used to calculate the
        /// maximum elevation value at the maximal normalized data value of 65535. The minimum and range
        /// are combined to create a normalizing equation:
        /// </param>
        /// <param name="normalizedDataAsBytes">
        /// An array of normalized elevation values.
        /// </param>
        /// <param name="dataOffset">
        /// The starting byte offset into <paramref name="normalizedDataAsBytes"/> that the first
        /// height value will be read.
        /// </param>
        /// <returns>A new <see cref="ElevationTile"/>.</returns>
        public static ElevationTile FromNormalizedData(TileId tileId, int width, int height, float minElevationInMeters, float elevationRangeInMeters, byte[] normalizedDataAsBytes, int dataOffset = 0)
        {
            //Argument validation
            if (tileId == TileId.Null)
            {
                throw new ArgumentException($"{nameof(tileId)} is invalid: {tileId}");
            }
            if (width <= 1 || height <= 1)
            {
                throw new ArgumentException($"{width}x{height} dimension is invalid.");
            }
            if (width != height)
            {
                throw new ArgumentException($"Dimensions must be square. Actual: {width}x{height}");
            }
            if (normalizedDataAsBytes == null)
            {
                throw new ArgumentNullException(nameof(normalizedDataAsBytes));
            }
            // Each normalized height is an unsigned 16-bit value, so 2 bytes per sample.
            const int bytesPerValue = 2;
            // For a 257x257 tile this is 66049 * 2 = 132098 bytes.
            int squaresize = width * height * bytesPerValue;
            // As with the float byte overload, trailing bytes past the grid are accepted.
            if (dataOffset + squaresize > normalizedDataAsBytes.Length)
            {
                throw new ArgumentOutOfRangeException($"{dataOffset} and {squaresize} exceed length of {nameof(normalizedDataAsBytes)}");
            }

            //Construct the internal raw tile object
            var rawtile = new ByteElevationGrid(width, height, minElevationInMeters, elevationRangeInMeters, normalizedDataAsBytes, dataOffset);

            //Wrap the raw tile in an external container, and return to caller.
            return new ElevationTile(tileId, rawtile);
        }

        /// <summary>
        /// One completed task is shared by every FromNull call, so callers receive the same
        /// instance and no task is allocated per call.
        /// </summary>
        static readonly Task<ElevationTile> nullTile =
            Task.FromResult<ElevationTile>(null);

        /// <summary>
        /// Asynchronous task that will return <c>null</c> when awaited.
        /// </summary>
        public static Task<ElevationTile> FromNull()
        {
            // Awaiting this yields null; callers must treat a null tile as no data.
            return nullTile;
        }
    }
}

/// <summary>
/// Base for the storage formats behind an ElevationTile; subclasses decide how samples are held and
/// turned into a native buffer plus a minimum height and a height range.
/// </summary>
internal abstract class ElevationGrid
{
    private readonly int width, height;

    /// <summary>
    /// Returns the sample buffer and reports the base height and the span above it through the out
    /// parameters.
    /// </summary>
    internal abstract NativeBuffer GetElevationRange(out float minHeight, out float heightRange);

    internal int Width() { return width; }
    internal int Height() { return height; }

    internal ElevationGrid(int width, int height)
    {
        this.width = width; this.height = height;
    }
}
