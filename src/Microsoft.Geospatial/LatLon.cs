using System;
using System.Collections.Generic;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Represents a WGS84 latitude and longitude in degrees.
    /// </summary>
    public readonly struct LatLon : IEquatable<LatLon>
    {
        public const double DegreesToRadians = Math.PI / 180.0;

        public const double RadiansToDegrees = 180.0 / Math.PI;

        public const double TwoPi = 2 * Math.PI;

        public const double HalfPi = 0.5 * Math.PI;

        public LatLon(double latitudeInDegrees, double longitudeInDegrees)
        {
            this.LatitudeInDegrees = latitudeInDegrees;
            this.LongitudeInDegrees = longitudeInDegrees;
        }

        public double LatitudeInDegrees { get; }

        public double LongitudeInDegrees { get; }

        public double LatitudeInRadians => this.LatitudeInDegrees * DegreesToRadians;

        public double LongitudeInRadians => this.LongitudeInDegrees * DegreesToRadians;

        public static LatLon FromRadians(double latitudeInRadians, double longitudeInRadians)
        {
            return new LatLon(latitudeInRadians * RadiansToDegrees, longitudeInRadians * RadiansToDegrees);
        }

        /// <summary>
        /// Wraps longitude between -180 and 180.
        /// </summary>
        public static double WrapLongitude(double longitudeInDegrees)
        {
            if (longitudeInDegrees >= -180 && longitudeInDegrees <= 180)
            {
                return longitudeInDegrees;
            }

            return (longitudeInDegrees + 180) - (360 * Math.Floor((longitudeInDegrees + 180) / 360)) - 180;
        }

        /// <summary>
        /// Converts a WGS84 latitude to the Mercator Y coordinate (inverse of <see cref="MercatorCoordinate.MercatorToWgs84LatitudeInRadians"/>).
        /// </summary>
        public static double Wgs84LatitudeToMercator(double latitudeInRadians)
        {
            return Math.Log(Math.Tan((Math.PI / 4) + (latitudeInRadians / 2))) / TwoPi;
        }

        public MercatorCoordinate ToMercatorCoordinate()
        {
            return new MercatorCoordinate(this.LongitudeInDegrees / 360.0, Wgs84LatitudeToMercator(this.LatitudeInRadians));
        }

        /// <summary>
        /// Returns whether this location lies inside the polygon with vertices defined by <paramref name="ring"/>.
        /// </summary>
        public bool Overlaps(IList<LatLon> ring)
        {
            var inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                var a = ring[i];
                var b = ring[j];
                if ((a.LatitudeInDegrees > this.LatitudeInDegrees) != (b.LatitudeInDegrees > this.LatitudeInDegrees) &&
                    this.LongitudeInDegrees < (b.LongitudeInDegrees - a.LongitudeInDegrees) * (this.LatitudeInDegrees - a.LatitudeInDegrees) / (b.LatitudeInDegrees - a.LatitudeInDegrees) + a.LongitudeInDegrees)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        public bool Equals(LatLon other)
        {
            return other.LatitudeInDegrees == this.LatitudeInDegrees && other.LongitudeInDegrees == this.LongitudeInDegrees;
        }

        public override bool Equals(object obj)
        {
            return obj is LatLon && this.Equals((LatLon)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = -1416534245;
                hashCode = hashCode * -1521134295 + this.LatitudeInDegrees.GetHashCode();
                hashCode = hashCode * -1521134295 + this.LongitudeInDegrees.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(LatLon left, LatLon right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(LatLon left, LatLon right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"{{Lat={this.LatitudeInDegrees}, Lon={this.LongitudeInDegrees}}}";
        }
    }

    /// <summary>
    /// Represents a WGS84 latitude and longitude in degrees with an altitude in meters.
    /// </summary>
    public readonly struct LatLonAlt : IEquatable<LatLonAlt>
    {
        public LatLonAlt(double latitudeInDegrees, double longitudeInDegrees, double altitudeInMeters)
        {
            this.LatitudeInDegrees = latitudeInDegrees;
            this.LongitudeInDegrees = longitudeInDegrees;
            this.AltitudeInMeters = altitudeInMeters;
        }

        public LatLonAlt(LatLon latLon, double altitudeInMeters)
            : this(latLon.LatitudeInDegrees, latLon.LongitudeInDegrees, altitudeInMeters)
        {
        }

        public double LatitudeInDegrees { get; }

        public double LongitudeInDegrees { get; }

        public double AltitudeInMeters { get; }

        public bool Equals(LatLonAlt other)
        {
            return other.LatitudeInDegrees == this.LatitudeInDegrees && other.LongitudeInDegrees == this.LongitudeInDegrees && other.AltitudeInMeters == this.AltitudeInMeters;
        }

        public override bool Equals(object obj)
        {
            return obj is LatLonAlt && this.Equals((LatLonAlt)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1861411795;
                hashCode = hashCode * -1521134295 + this.LatitudeInDegrees.GetHashCode();
                hashCode = hashCode * -1521134295 + this.LongitudeInDegrees.GetHashCode();
                hashCode = hashCode * -1521134295 + this.AltitudeInMeters.GetHashCode();
                return hashCode;
            }
        }
    }
}
