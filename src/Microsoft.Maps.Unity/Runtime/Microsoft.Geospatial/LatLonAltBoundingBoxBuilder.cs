using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Accumulates min and max of latitude, longitude and altitude. There is no longitude wrap, so a
/// built box never crosses ±180.
/// </summary>
internal class LatLonAltBoundingBoxBuilder
{
    /// <summary>
    /// Starts at the largest double and its negation, so the first Grow sets every bound.
    /// </summary>
    private double southLat = 1.7976931348623157E+308;
    private double westLon = 1.7976931348623157E+308;
    private double minAlt = 1.7976931348623157E+308;
    private double northLat = -1.7976931348623157E+308;
    private double eastLon = -1.7976931348623157E+308;
    private double maxAlt = -1.7976931348623157E+308;

    /// <summary>
    /// Initializes a new instance of the <see cref="LatLonAltBoundingBoxBuilder"/> class.
    /// </summary>
    public LatLonAltBoundingBoxBuilder()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LatLonAltBoundingBoxBuilder"/> class.
    /// </summary>
    /// <param name="points">initial points to include in box.</param>
    public LatLonAltBoundingBoxBuilder(IEnumerable<Microsoft.Geospatial.LatLonAlt> points)
    {
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        foreach (var point in points)
        {
            this.Grow(point);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LatLonAltBoundingBoxBuilder"/> class.
    /// </summary>
    /// <param name="box">initial box to include in box.</param>
    public LatLonAltBoundingBoxBuilder(LatLonAltBoundingBox box)
    {
        this.Grow(box);
    }

    /// <summary>
    /// Gets a value indicating whether bounding box is empty.
    /// </summary>
    public bool IsEmpty()
    {
        // Altitude is not tested, but every Grow updates all three axes together, so latitude and
        // longitude are enough.
        return (this.westLon > this.eastLon) || (this.southLat > this.northLat);
    }

    /// <summary>
    /// Grow bounding box to include location.
    /// </summary>
    /// <param name="point">location to include.</param>
    public void Grow(Microsoft.Geospatial.LatLonAlt point)
    {
        if (point.LongitudeInDegrees > this.eastLon)
        {
            this.eastLon = point.LongitudeInDegrees;
        }

        if (point.LongitudeInDegrees < this.westLon)
        {
            this.westLon = point.LongitudeInDegrees;
        }

        if (point.LatitudeInDegrees > this.northLat)
        {
            this.northLat = point.LatitudeInDegrees;
        }

        if (point.LatitudeInDegrees < this.southLat)
        {
            this.southLat = point.LatitudeInDegrees;
        }

        if (point.AltitudeInMeters > this.maxAlt)
        {
            this.maxAlt = point.AltitudeInMeters;
        }

        if (point.AltitudeInMeters < this.minAlt)
        {
            this.minAlt = point.AltitudeInMeters;
        }
    }

    /// <summary>
    /// Grow bounding box to include location.
    /// </summary>
    /// <param name="longitude">location to include.</param>
    /// <param name="latitude">location to include.</param>
    /// <param name="altitude">location to include.</param>
    public void Grow(double longitude, double latitude, double altitude)
    {
        if (longitude > this.eastLon)
        {
            this.eastLon = longitude;
        }

        if (longitude < this.westLon)
        {
            this.westLon = longitude;
        }

        if (latitude > this.northLat)
        {
            this.northLat = latitude;
        }

        if (latitude < this.southLat)
        {
            this.southLat = latitude;
        }

        if (altitude > this.maxAlt)
        {
            this.maxAlt = altitude;
        }

        if (altitude < this.minAlt)
        {
            this.minAlt = altitude;
        }
    }

    /// <summary>
    /// Grow bounding box to include location.
    /// </summary>
    /// <param name="points">locations to include.</param>
    public void Grow(IEnumerable<Microsoft.Geospatial.LatLonAlt> points)
    {
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        foreach (var point in points)
        {
            this.Grow(point);
        }
    }

    /// <summary>
    /// Grow bounding box to include location.
    /// </summary>
    /// <param name="box">box to include.</param>
    public void Grow(LatLonAltBoundingBox box)
    {
        // Adds only the two corners. A box crossing ±180 widens to the span between its
        // longitudes.
        this.Grow(box.GetMinCorner());
        this.Grow(box.GetMaxCorner());
    }

    /// <summary>
    /// Build the <see cref="LatLonAltBoundingBox"/> from the builder.
    /// </summary>
    /// <returns>the LatLonAltBoundingBox.</returns>
    public LatLonAltBoundingBox ToBoundingBox()
    {
        if (this.IsEmpty())
        {
            throw new InvalidOperationException("Cannot create an empty box");
        }

        // The box constructor still throws for longitudes outside [-180, 180].
        return new LatLonAltBoundingBox(new Microsoft.Geospatial.LatLonAlt(this.southLat, this.westLon, this.minAlt), new Microsoft.Geospatial.LatLonAlt(this.northLat, this.eastLon, this.maxAlt));
    }
}
