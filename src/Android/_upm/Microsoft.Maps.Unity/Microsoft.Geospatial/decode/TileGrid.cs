using System;
using Microsoft.Geospatial;

/// <summary>
/// Base class for heightmap data. Heightmaps so far differ by size and the data type that the height representation is represented as.
/// </summary>
internal abstract class TileGrid
{
    /// <summary>The TileId (quadkey) coordinate value that this tile encodes.</summary>
    private readonly TileId tileId;

    /// <summary>
    /// The level of detail for the heightmap tile.
    /// </summary>
    private readonly TileLevelOfDetail levelOfDetail;

    /// <summary>
    /// The cached mercator bounding box.
    /// </summary>
    private readonly MercatorBoundingBox mercatorBoundingBox;

    /// <summary>
    /// The number of elements in the tile.
    /// </summary>
    private readonly int colCount;

    /// <summary>
    /// The number of elements in the tile.
    /// </summary>
    private readonly int rowCount;

    /// <summary>
    /// Gets the TileId this tile contains.
    /// </summary>
    /// <returns> TileId.</returns>
    public TileId Tile()
    {
        return this.tileId;
    }

    /// <summary>
    /// Gets the TileLevelOfDetail (zoom value) this tile contains.
    /// </summary>
    /// <returns> TileLevelOfDetail.</returns>
    public TileLevelOfDetail LevelOfDetail()
    {
        return this.levelOfDetail;
    }

    /// <summary>
    /// Gets the MercatorBoundingBox this tile contains.
    /// </summary>
    /// <returns> MercatorBoundingBox.</returns>
    public MercatorBoundingBox BoundingBox()
    {
        return this.mercatorBoundingBox;
    }

    /// <summary>
    /// Gets the column count (width) of this tile.
    /// </summary>
    /// <returns> Column count.</returns>
    public int Width()
    {
        return this.colCount;
    }

    /// <summary>
    /// Gets the row count (height) of this tile.
    /// </summary>
    /// <returns>Row count.</returns>
    public int Height()
    {
        return this.rowCount;
    }

    /// <summary>
    /// Gets the data by coordinates.
    /// </summary>
    /// <param name="row">Row coordinate.</param>
    /// <param name="col">Column coordinate.</param>
    /// <returns>The value at the coordinates.</returns>
    public abstract float GetValue(int row, int col);

    /// <summary>
    /// Sets the data by coordinates.
    /// </summary>
    /// <param name="row">Row coordinate.</param>
    /// <param name="col">Column coordinate.</param>
    /// <param name="value">The value to store.</param>
    public abstract void SetValue(int row, int col, float value);

    public abstract float[] GetSamples();

    /// <summary>
    /// True if all values are the same, and outputs that value to <paramref name="constantValue"/>.
    /// </summary>
    /// <param name="constantValue">If <code>true</code> is returned, is set to the only value in the TileGrid.</param>
    public abstract bool TryGetValue(out float constantValue);

    /// <summary>
    /// Samples include both edges: column 0 lies on the left edge and column Width - 1 on the right
    /// edge. Rows count down from the top edge.
    /// </summary>
    protected TileGrid(TileId tileId, int width, int height)
    {
        if (width < 0)
        {
            throw new ArgumentOutOfRangeException("width");
        }

        if (height < 0)
        {
            throw new ArgumentOutOfRangeException("height");
        }

        this.tileId = tileId;
        this.colCount = width;
        this.rowCount = height;
        // Level of detail and bounding box are computed once here and cached for every coordinate
        // conversion.
        this.levelOfDetail = TileOperations.CalculateLevelOfDetail(tileId);
        this.mercatorBoundingBox = tileId.ToMercatorBoundingBox();
    }

    /// <summary>
    /// Check that coordinates are valid.
    /// </summary>
    /// <param name="row">Row index to check.</param>
    /// <param name="col">Column index to check.</param>
    protected void CheckRowCol(int row, int col)
    {
        // Valid indices are 0 to Height - 1 and 0 to Width - 1; anything else throws
        // ArgumentOutOfRangeException.
        if (row < 0 || row >= this.Height())
        {
            throw new ArgumentOutOfRangeException("row");
        }

        if (col < 0 || col >= this.Width())
        {
            throw new ArgumentOutOfRangeException("col");
        }
    }

    /// <summary>
    /// Compute latitude and longitude given a grid of row and column coordinates.
    /// </summary>
    /// <param name="row">Row index.</param>
    /// <param name="col">Column index.</param>
    /// <returns>The gridded LatLon value.</returns>
    public LatLon GetLatLon(int row, int col)
    {
        // Throws for out-of-range indices. With Width 257, column 128 maps to the exact horizontal
        // middle of the bounding box.
        return this.GetMercatorCoordinate(row, col).ToLatLon();
    }

    /// <summary>
    /// Compute the Mercator coordinate given a grid of row and column coordinates.
    /// </summary>
    /// <param name="row">Row index.</param>
    /// <param name="col">Column index.</param>
    /// <returns>The gridded MercatorCoordinate value.</returns>
    public MercatorCoordinate GetMercatorCoordinate(int row, int col)
    {
        // Check that our coordinates are in bounds.
        this.CheckRowCol(row, col);

        // Compute the Mercator coordinate.
        // We could have done this inverse of the forward mapping, but ran into odd precition behavior when calculating errors using the inverse.
        // Hence take this path, instead.
        // Get from Grid to Mercator.
        return new MercatorCoordinate(
            this.BoundingBox().BottomLeft.X + (this.BoundingBox().Width * col) / (this.Width() - 1),
            this.BoundingBox().TopRight.Y - (this.BoundingBox().Height * row) / (this.Height() - 1));
    }

    /// <summary>
    /// The LatLon to Grid conversion.
    /// </summary>
    /// <param name="latLon">The LatLon value.</param>
    /// <param name="row">Grid row.</param>
    /// <param name="col">Grid col.</param>
    /// <returns>True if lat lon are within the tile's bounds and can be turned into rows and columns.</returns>
    public bool TryGetRowCol(LatLon latLon, out int row, out int col)
    {
        MercatorCoordinate mercatorCoordinate = latLon.ToMercatorCoordinate();
        // Converts to Mercator first, so the result follows Mercator spacing rather than even
        // steps of latitude.
        return this.TryGetRowCol(in mercatorCoordinate, out row, out col);
    }

    /// <summary>
    /// The MercatorCoordinate to Grid conversion.
    /// </summary>
    /// <param name="mercatorCoordinate">The Mercator coordinate.</param>
    /// <param name="row">Grid row.</param>
    /// <param name="col">Grid col.</param>
    /// <returns>True if mercator coordinates are within the tile's bounds and can be turned into rows and columns.</returns>
    public bool TryGetRowCol(in MercatorCoordinate mercatorCoordinate, out int row, out int col)
    {
        // Linear mapping to mercator
        col = (int)Math.Round((
            mercatorCoordinate.X - this.BoundingBox().BottomLeft.X) * (this.Width() - 1) / this.BoundingBox().Width);
        // Rows are measured down from the top edge, so Y is subtracted from TopRight.Y. Both
        // indices are rounded to the nearest sample.
        row = (int)Math.Round((
            this.BoundingBox().TopRight.Y - mercatorCoordinate.Y) * (this.Height() - 1) / this.BoundingBox().Height);

        // Because of rounding, points up to half a sample outside the box still succeed.
        // Math.Round sends exact halves to even, so -0.5 becomes 0 and is accepted.
        return (col >= 0 && col < this.Width() && row >= 0 && row < this.Height());
    }
}
