using System;
using System.Collections.Generic;

/// <summary>
/// Geographic bounding box with altitude.
/// </summary>
internal struct LatLonAltBoundingBox : IEquatable<LatLonAltBoundingBox>
{
    /// <summary>
    /// Same crossing convention as GeoBoundingBox: a min longitude greater than the max longitude
    /// marks a box spanning ±180.
    /// </summary>
    private Microsoft.Geospatial.LatLonAlt minCorner;
    private Microsoft.Geospatial.LatLonAlt maxCorner;

    /// <summary>
    /// Initializes a new instance of the <see cref="LatLonAltBoundingBox"/> struct.
    /// </summary>
    /// <param name="bottomLeft">The bottom left corner.</param>
    /// <param name="topRight">The top right corner.</param>
    public LatLonAltBoundingBox(Microsoft.Geospatial.LatLonAlt bottomLeft, Microsoft.Geospatial.LatLonAlt topRight)
        : this()
    {
        // Latitude and altitude must be ordered min to max. Longitude order is free so a box can
        // cross ±180.
        if (bottomLeft.LatitudeInDegrees > topRight.LatitudeInDegrees)
        {
            throw new ArgumentException($"Latitude of min coordinates must be less than Latitude of max coordinate. minCoordinate Latitude={bottomLeft.LatitudeInDegrees}, maxCoordinate Latitude={topRight.LatitudeInDegrees}");
        }

        if (bottomLeft.LongitudeInDegrees > 180.0 || bottomLeft.LongitudeInDegrees < -180.0)
        {
            throw new ArgumentException($"minCoordinate Longitude is outside valid range of -180 to 180: {bottomLeft.LongitudeInDegrees}");
        }

        if (topRight.LongitudeInDegrees > 180.0 || topRight.LongitudeInDegrees < -180.0)
        {
            throw new ArgumentException($"maxCoordinate Longitude is outside valid range of -180 to 180: {topRight.LongitudeInDegrees}");
        }

        // Equal altitudes pass, so a flat box is allowed.
        if (topRight.AltitudeInMeters < bottomLeft.AltitudeInMeters)
        {
            throw new ArgumentException($"Altitude of min coordinates must be less than Altitude of max coordinate");
        }

        // The setters are private, so constructed corners are only ever the validated ones.
        this.SetMinCorner(bottomLeft);
        this.SetMaxCorner(topRight);
    }

    /// <summary>
    /// Gets the bottom left coordinate (min).
    /// </summary>
    public readonly Microsoft.Geospatial.LatLonAlt GetMinCorner()
    {
        return this.minCorner;
    }

    private void SetMinCorner(Microsoft.Geospatial.LatLonAlt value)
    {
        this.minCorner = value;
    }

    /// <summary>
    /// Gets the top right coordinate (max).
    /// </summary>
    public readonly Microsoft.Geospatial.LatLonAlt GetMaxCorner()
    {
        return this.maxCorner;
    }

    private void SetMaxCorner(Microsoft.Geospatial.LatLonAlt value)
    {
        this.maxCorner = value;
    }

    /// <summary>
    /// Gets the center of this bounding box.
    /// </summary>
    public Microsoft.Geospatial.LatLonAlt Center()
    {
        // Same +180 shift for boxes crossing ±180 as GeoBoundingBox.Center. Altitude is the plain
        // mean.
        return new Microsoft.Geospatial.LatLonAlt(
            0.5 * (this.GetMinCorner().LatitudeInDegrees + this.GetMaxCorner().LatitudeInDegrees),
            0.5 * (this.GetMinCorner().LongitudeInDegrees + this.GetMaxCorner().LongitudeInDegrees) + (this.GetMinCorner().LongitudeInDegrees <= this.GetMaxCorner().LongitudeInDegrees ? 0 : 180),
            0.5 * (this.GetMinCorner().AltitudeInMeters + this.GetMaxCorner().AltitudeInMeters));
    }

    /// <summary>
    /// Determines whether this bounding box intersects with the supplied <paramref name="location"/>.
    /// </summary>
    /// <param name="location">Location to check.</param>
    /// <returns>True if this bounding box intersects with the supplied <paramref name="location"/>.</returns>
    public bool Contains(Microsoft.Geospatial.LatLonAlt location)
    {
        // Latitude and altitude bounds are inclusive on both ends.
        if (location.LatitudeInDegrees < this.GetMinCorner().LatitudeInDegrees ||
            location.LatitudeInDegrees > this.GetMaxCorner().LatitudeInDegrees ||
            location.AltitudeInMeters < this.GetMinCorner().AltitudeInMeters ||
            location.AltitudeInMeters > this.GetMaxCorner().AltitudeInMeters)
        {
            return false;
        }

        var longitude = Microsoft.Geospatial.LatLon.WrapLongitude(location.LongitudeInDegrees);
        if (this.GetMinCorner().LongitudeInDegrees <= this.GetMaxCorner().LongitudeInDegrees)
        {
            return longitude <= this.GetMaxCorner().LongitudeInDegrees && longitude >= this.GetMinCorner().LongitudeInDegrees;
        }
        else
        {
            // For a crossing box, longitude can match either outer piece: with 170 to -170, 175 is
            // inside and 0 is not.
            return longitude <= this.GetMaxCorner().LongitudeInDegrees || longitude >= this.GetMinCorner().LongitudeInDegrees;
        }
    }

    /// <summary>
    /// Determines whether this bounding box intersects with the <paramref name="other"/> bounding box.
    /// </summary>
    /// <param name="other">The <paramref name="other"/> bounding box.</param>
    /// <returns>True if this bounding box intersects with the <paramref name="other"/> bounding box.</returns>
    public bool Intersects(LatLonAltBoundingBox other)
    {
        // Empty or disjoint Y values.
        if (other.GetMaxCorner().LatitudeInDegrees < this.GetMinCorner().LatitudeInDegrees ||
            other.GetMinCorner().LatitudeInDegrees > this.GetMaxCorner().LatitudeInDegrees ||
            other.GetMaxCorner().AltitudeInMeters < this.GetMinCorner().AltitudeInMeters ||
            other.GetMinCorner().AltitudeInMeters > this.GetMaxCorner().AltitudeInMeters)
        {
            // Disjoint in latitude or altitude means no intersection, so longitude is never
            // examined.
            return false;
        }

        // Convert both bounding boxes to unwrapped longitude space, regardless of left/right, with left longitude min value.
        var myIsCrossDateLine = this.GetMaxCorner().LongitudeInDegrees < this.GetMinCorner().LongitudeInDegrees;
        var myLeftLongitude = this.GetMinCorner().LongitudeInDegrees;
        // Unwraps a crossing box so right exceeds left, e.g. 170 to -170 becomes 170 to 190.
        var myRightLongitude = this.GetMaxCorner().LongitudeInDegrees + (myIsCrossDateLine ? 360 : 0);

        var otherIsCrossDateLine = other.GetMaxCorner().LongitudeInDegrees < other.GetMinCorner().LongitudeInDegrees;
        var otherLeftLongitude = other.GetMinCorner().LongitudeInDegrees;
        var otherRightLongitude = other.GetMaxCorner().LongitudeInDegrees + (otherIsCrossDateLine ? 360 : 0);

        // If the other center is "closer" to us on the other side, shift into that position.
        var turns = other.Center().LongitudeInDegrees - this.Center().LongitudeInDegrees;
        // Centers more than 180 apart move this box a full turn toward the other, so the final
        // test compares within one window.
        if (Math.Abs(turns) > 180)
        {
            myLeftLongitude += Math.Sign(turns) * 360;
            myRightLongitude += Math.Sign(turns) * 360;
        }

        // Return false if there's a gap in longitude space between the two boxes.
        return otherRightLongitude >= myLeftLongitude && myRightLongitude >= otherLeftLongitude;
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>A <see cref="string" /> that represents this instance.</returns>
    public override string ToString()
    {
        return $"BottomLeft={this.GetMinCorner()}, TopRight={this.GetMaxCorner()}";
    }

    /// <summary>
    /// Returns true if this <see cref="LatLonAltBoundingBox"/> is approximately equal to another.
    /// </summary>
    /// <param name="obj">Other object.</param>
    /// <returns>Is approximately equal to another.</returns>
    public override bool Equals(object obj)
    {
        if (obj is LatLonAltBoundingBox)
        {
            var other = (LatLonAltBoundingBox)obj;
            return this.Equals(other);
        }

        return false;
    }

    /// <summary>
    /// Returns true if this <see cref="LatLonAltBoundingBox"/> is approximately equal to another.
    /// </summary>
    /// <param name="other">Other <see cref="LatLonAltBoundingBox"/>.</param>
    /// <returns>Is approximately equal to another.</returns>
    public bool Equals(LatLonAltBoundingBox other)
    {
        // Exact per-corner comparison. GetHashCode uses the same corners, so they must stay in
        // step.
        return this.GetMinCorner().Equals(other.GetMinCorner()) && this.GetMaxCorner().Equals(other.GetMaxCorner());
    }

    /// <summary>
    /// Compares two <see cref="LatLonAltBoundingBox"/> values for equality.
    /// </summary>
    /// <param name="box1">First <see cref="LatLonAltBoundingBox"/> to compare.</param>
    /// <param name="box2">Second <see cref="LatLonAltBoundingBox"/> to compare.</param>
    /// <returns>Whether the two <see cref="LatLonAltBoundingBox"/> values are equal.</returns>
    public static bool operator ==(LatLonAltBoundingBox box1, LatLonAltBoundingBox box2)
    {
        return box1.Equals(box2);
    }

    /// <summary>
    /// Compares two <see cref="LatLonAltBoundingBox"/> values for inequality.
    /// </summary>
    /// <param name="box1">First <see cref="LatLonAltBoundingBox"/> to compare.</param>
    /// <param name="box2">Second <see cref="LatLonAltBoundingBox"/> to compare.</param>
    /// <returns>Whether the two <see cref="LatLonAltBoundingBox"/> values are not equal.</returns>
    public static bool operator !=(LatLonAltBoundingBox box1, LatLonAltBoundingBox box2)
    {
        return !(box1 == box2);
    }

    /// <summary>
    /// Indicates the hash code of this instance.
    /// </summary>
    /// <returns>Hash code.</returns>
    public override int GetHashCode()
    {
        var hashCode = -1102463388;
        hashCode = (hashCode * -1521134295) + EqualityComparer<Microsoft.Geospatial.LatLonAlt>.Default.GetHashCode(this.GetMinCorner());
        return (hashCode * -1521134295) + EqualityComparer<Microsoft.Geospatial.LatLonAlt>.Default.GetHashCode(this.GetMaxCorner());
    }
}
