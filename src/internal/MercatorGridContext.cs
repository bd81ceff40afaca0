using Microsoft.Geospatial;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Maps a Mercator rectangle onto a GridSize by GridSize integer grid and back.
/// </summary>
internal class MercatorGridContext
{
    /// <summary>
    /// number of tiling iterations used to subdivide the grid.
    /// </summary>
    private const int MAX_TILING_ITERATION = 14;
    /// <summary>
    /// equals 2^14. This corresponds to the length of the square in integer space. 
    /// </summary>
    public const int GridSize = 1 << MAX_TILING_ITERATION;
    /// <summary>
    /// west longitude limit of Mercator map.
    /// </summary>
    private const double MERCATOR_WEST_LIMIT = -180;
    /// <summary>
    /// east longitude limit of Mercator map.
    /// </summary>
    private const double MERCATOR_EAST_LIMIT = 180;

    /// <summary>
    /// Gets west limit of the grid in Mercator space.
    /// </summary>
    public double MinX { get; private set; }
    /// <summary>
    /// Gets south limit of the grid in Mercator space.
    /// </summary>
    public double MinY { get; private set; }
    /// <summary>
    /// Gets east limit of the grid in Mercator space.
    /// </summary>
    public double MaxX { get; private set; }
    /// <summary>
    /// Gets north limit of the grid in Mercator space.
    /// </summary>
    public double MaxY { get; private set; }
    /// <summary>
    /// Gets scale factor across X-axis (from MercatorSpace to IntegerSpace).
    /// </summary>
    public double ScaleX { get; private set; }
    /// <summary>
    /// Gets scale factor across Y-axis (from MercatorSpace to IntegerSpace).
    /// </summary>
    public double ScaleY { get; private set; }
    /// <summary>
    /// Gets scale factor across X-axis (from IntegerSpace to MercatorSpace).
    /// </summary>
    public double CellWidth { get; private set; }
    /// <summary>
    /// Gets scale factor across Y-axis (from IntegerSpace to MercatorSpace).
    /// </summary>
    public double CellHeight { get; private set; }

    // Sets values of limits that would help us calculate coordinates in IntegerSpace or in Mercator Space.
    public MercatorGridContext(in MercatorCoordinate southWest, in MercatorCoordinate northEast)
    {
        // Equal bounds pass these checks, and ScaleX or ScaleY then becomes infinite.
        if (southWest.X > northEast.X)
        {
            throw new ArgumentException("Western longitude is greater than eastern longitude.");
        }

        if (southWest.Y > northEast.Y)
        {
            throw new ArgumentException("southern latitude is greater than northern latitude.");
        }

        MinX = southWest.X;
        MinY = southWest.Y;
        MaxX = northEast.X;
        MaxY = northEast.Y;
        // saves the scale to convert from whole Mercator space into integer grid space.
        ScaleX = GridSize / (MaxX - MinX);
        ScaleY = GridSize / (MaxY - MinY);
        // CellWidth and CellHeight are the reciprocals of ScaleX and ScaleY. For example, a span
        // of 0.5 gives a ScaleX of 32768 and a CellWidth of 1/32768.
        CellWidth = (MaxX - MinX) / GridSize;
        CellHeight = (MaxY - MinY) / GridSize;
    }

    public Vector2D ToGridPoint(LatLon latLon)
    {
        // Out-of-range values are clamped, not wrapped, so longitude 190 becomes 180. The latitude
        // limit keeps the projection finite, because Mercator y diverges at the poles.
        double LatitudeInDegrees = WrapClampLatitude(latLon.LatitudeInDegrees);
        double LongitudeInDegrees = WrapClampLongitude(latLon.LongitudeInDegrees);
        var mercatorCoordinate = new LatLon(LatitudeInDegrees, LongitudeInDegrees).ToMercatorCoordinate();
        // Unlike GridCell's constructor, this result stays fractional and unrounded. Points
        // outside the context's bounds give values below 0 or above GridSize.
        double x = (mercatorCoordinate.X - MinX) * ScaleX;
        double y = (mercatorCoordinate.Y - MinY) * ScaleY;
        return new Vector2D(x, y);
    }

    public IEnumerable<LatLon> ToLatLons(IEnumerable<GridCell> items)
    {
        // A null input returns null, and otherwise conversion is lazy and runs on each
        // enumeration.
        if (items == null) 
        {
            return null;
        }
        return items.Select(ToLatLon);
    }

    static double WrapClampLatitude(double latitude)
    {
        return Clamp(latitude, -85.0511287798, 85.0511287798);
    }

    static double WrapClampLongitude(double longitude)
    {
        return Clamp(longitude, MERCATOR_WEST_LIMIT, MERCATOR_EAST_LIMIT);
    }

    static double Clamp(double position, double min, double max)
    {
        if (position < min)
        {
            return min;
        }
        else if (position > max)
        {
            return max;
        }
        else
        {
            return position;
        }
    }

    /// <summary>
    /// Converts a grid cell into a LatLon.
    /// </summary>
    /// <param name="tileSpaceItem"></param>
    /// <returns></returns>
    LatLon ToLatLon(GridCell tileSpaceItem)
    {
        GridCell regularTileSpaceItem = tileSpaceItem;
        // This returns the grid point the cell was rounded to, namely MinX + X * CellWidth and
        // MinY + Y * CellHeight.
        return regularTileSpaceItem.ToMercatorCoordinate(this).ToLatLon();
    }
}
