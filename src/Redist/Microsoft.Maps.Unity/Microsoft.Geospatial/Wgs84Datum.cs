namespace Microsoft.Geospatial
{
    using System;
    using System.Linq;
    using Microsoft.Geospatial.VectorMath;

    /// <summary>
    /// Given a global Earth coordinate, calculate the smooth analytical WGS84 datum with minimal iterative algorithms.
    /// This should not be confused with calculating a spot elevation.
    /// Reference: https://en.wikipedia.org/wiki/World_Geodetic_System
    /// </summary>
    public static class Wgs84Datum
    {
        public const double MajorRadiusInMeters = 6378137.0;

        /// <summary>
        /// Equals the major radius times (1 - Flattening).
        /// </summary>
        public const double MinorRadiusInMeters = 6356752.3141403561;

        // WGS84 approximate surface circumference (meters) along the EQUATOR.
        public const double EquatorialCircumferenceInMeters = 2.0 * Math.PI * MajorRadiusInMeters;

        // WGS84 Earth reference ellipsoid flattening
        private const double Flattening = 0.003352810681182319;

        /// <summary>
        /// Equals Flattening * (2 - Flattening).
        /// </summary>
        public const double EccentricitySquared = 0.006694380022900787;

        /// <summary>
        /// Returns the earth-centered point on the ellipsoid surface at zero altitude. Z points
        /// toward the north pole and X toward longitude 0.
        /// </summary>
        public static Vector3D FromLatLon(LatLon latLon)
        {
            double sinLat = Math.Sin(latLon.LatitudeInRadians);
            double cosLat = Math.Cos(latLon.LatitudeInRadians);

            double sinLon = Math.Sin(latLon.LongitudeInRadians);
            double cosLon = Math.Cos(latLon.LongitudeInRadians);

            // radius of curvature in the prime vertical
            double N = Wgs84Datum.MajorRadiusInMeters / Math.Sqrt(1.0 - Wgs84Datum.EccentricitySquared * sinLat * sinLat);

            // The polar component uses N * (1 - EccentricitySquared) because the surface is
            // flattened toward the poles.
            return new Vector3D(
                N * cosLat * cosLon,
                N * cosLat * sinLon,
                N * (1.0 - Wgs84Datum.EccentricitySquared) * sinLat);
        }

        /// <summary>
        /// Altitude is added along the surface normal, which is why it is added to both N and N *
        /// (1 - EccentricitySquared).
        /// </summary>
        public static Vector3D FromLatLonAlt(LatLonAlt lla)
        {
            double lat = lla.LatitudeInDegrees * DxMath.DegreesToRadians; // phi
            double lon = lla.LongitudeInDegrees * DxMath.DegreesToRadians; // lambda

            double sinLat = Math.Sin(lat);
            double cosLat = Math.Cos(lat);

            double sinLon = Math.Sin(lon);
            double cosLon = Math.Cos(lon);

            // radius of curvature in the prime vertical
            double N = Wgs84Datum.MajorRadiusInMeters / Math.Sqrt(1.0 - Wgs84Datum.EccentricitySquared * sinLat * sinLat);

            return new Vector3D(
                ( N + lla.AltitudeInMeters ) * cosLat * cosLon,
                ( N + lla.AltitudeInMeters ) * cosLat * sinLon,
                ( N * ( 1.0 - Wgs84Datum.EccentricitySquared ) + lla.AltitudeInMeters ) * sinLat
                );
        }

        // assumes (0,0,0) is the 'center' of the earth
        public static LatLonAlt ToLatLonAlt(Vector3D coordinate)
        {
            // At the center there is no direction, so a fixed latitude and longitude are returned
            // with altitude minus the major radius.
            if ( coordinate.X == 0.0 && coordinate.Y == 0.0 && coordinate.Z == 0.0 )
            {
                return new LatLonAlt( latitudeInDegrees: 0.0, longitudeInDegrees: 0.0, altitudeInMeters: -Wgs84Datum.MajorRadiusInMeters );
            }

            // Distance from the polar axis.
            double hypotenuse = Math.Sqrt(coordinate.X * coordinate.X + coordinate.Y * coordinate.Y );
            double z = coordinate.Z;
            double projected, inverseLength, sin, cos, N;

            double h0 = 0;
            double longitude = Math.Atan2( coordinate.Y, coordinate.X );

            // initial estimate scales the equatorial distance by the ratio of the minor to the major radius
            projected = hypotenuse * 0.9966471893188177;
            inverseLength = 1.0 / Math.Sqrt( z * z + projected * projected );
            cos = projected * inverseLength;
            N = Wgs84Datum.MajorRadiusInMeters;

            // Within 1 m of the axis, cos is near zero and hypotenuse / cos is unstable, so the
            // height is taken from |Z| minus the polar radius instead.
            if ( hypotenuse > 1 )
            {
                h0 = hypotenuse / cos - N;
            }
            else if ( coordinate.Z > 0 )
            {
                h0 = coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }
            else
            {
                h0 = -coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }

            // three iteration assumption, precision is more than fine for GCS calculations
            projected = hypotenuse * ( 1 - Wgs84Datum.EccentricitySquared * N / ( N + h0 ) );
            inverseLength = 1.0 / Math.Sqrt( z * z + projected * projected );
            sin = z * inverseLength;
            cos = projected * inverseLength;
            N = Wgs84Datum.MajorRadiusInMeters / Math.Sqrt( 1.0 - Wgs84Datum.EccentricitySquared * sin * sin );

            if ( hypotenuse > 1 )
            {
                h0 = hypotenuse / cos - N;
            }
            else if ( coordinate.Z > 0 )
            {
                h0 = coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }
            else
            {
                h0 = -coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }

            // Each repeat refines the latitude using the previous height estimate. The count is
            // fixed rather than tested for convergence.
            projected = hypotenuse * ( 1 - Wgs84Datum.EccentricitySquared * N / ( N + h0 ) );
            inverseLength = 1.0 / Math.Sqrt( z * z + projected * projected );
            sin = z * inverseLength;
            cos = projected * inverseLength;
            N = Wgs84Datum.MajorRadiusInMeters / Math.Sqrt( 1.0 - Wgs84Datum.EccentricitySquared * sin * sin );

            if ( hypotenuse > 1 )
            {
                h0 = hypotenuse / cos - N;
            }
            else if ( coordinate.Z > 0 )
            {
                h0 = coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }
            else
            {
                h0 = -coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }

            projected = hypotenuse * ( 1 - Wgs84Datum.EccentricitySquared * N / ( N + h0 ) );
            inverseLength = 1.0 / Math.Sqrt( z * z + projected * projected );
            // Latitude comes from the last refined projection. The height is then recomputed once
            // more with that latitude's N.
            double latitude = Math.Atan2( z, projected );
            sin = z * inverseLength;
            cos = projected * inverseLength;
            N = Wgs84Datum.MajorRadiusInMeters / Math.Sqrt( 1.0 - Wgs84Datum.EccentricitySquared * sin * sin );

            if ( hypotenuse > 1 )
            {
                h0 = hypotenuse / cos - N;
            }
            else if ( coordinate.Z > 0 )
            {
                h0 = coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }
            else
            {
                h0 = -coordinate.Z - Wgs84Datum.MinorRadiusInMeters;
            }

            return new LatLonAlt(LatLon.FromRadians( latitude, longitude ), h0 );
        }

        /// <summary>
        /// Get the ellipsoid radius for a given Latitude.
        /// </summary>
        /// <param name="latitudeInDegrees">The latitude.</param>
        /// <returns>The radius for the latitude on the ellipse in meters.</returns>
        public static double GetRadiusForLatitude(double latitudeInDegrees)
        {
            // This is the distance from the center to the surface at this geodetic latitude. It
            // gives 6378137 at the equator and the minor radius at the poles.
            double sinLat = Math.Sin(latitudeInDegrees * DxMath.DegreesToRadians);
            double sindLatSquared = Wgs84Datum.EccentricitySquared * sinLat * sinLat;
            double numerator = 1.0 - 2.0 * sindLatSquared + (Wgs84Datum.EccentricitySquared * sindLatSquared);
            double denominator = 1.0 - sindLatSquared;
            return Wgs84Datum.MajorRadiusInMeters * Math.Sqrt(numerator / denominator);
        }

        public static Vector3D GetSurfaceNormal(LatLon latLon)
        {
            return GetSurfaceNormal(FromLatLon(latLon));
        }

        public static Vector3D GetSurfaceNormal(Vector3D coordinate)
        {
            // Scaling Z by a^2 / b^2 gives the gradient of the ellipsoid, which is perpendicular
            // to the surface for points on it.
            coordinate.Z *= 1.006739496775479; // 1 / (1 - EccentricitySquared)
            coordinate.Normalize();
            return coordinate;
        }

        internal static Matrix4x42 GetTangentFrame(Vector3D coordinate)
        {
            Vector3D surfaceNormal = GetSurfaceNormal(coordinate);
            // This points east. At the poles the normal is parallel to UnitZ and this cross
            // product has zero length.
            Vector3D inPlane = Vector3D.Normalize( Vector3D.Cross( Vector3D.UnitZ, surfaceNormal ) );
            // The normal crossed with east points north.
            Vector3D orthorgonal = Vector3D.Normalize( Vector3D.Cross( surfaceNormal, inPlane ) );
            // The rows are the normal, east and north axes, followed by the coordinate as the
            // origin.
            return new Matrix4x42( surfaceNormal.X, surfaceNormal.Y, surfaceNormal.Z, 0.0,
                                          inPlane.X, inPlane.Y, inPlane.Z, 0.0,
                                          orthorgonal.X, orthorgonal.Y, orthorgonal.Z, 0.0,
                                          coordinate.X, coordinate.Y, coordinate.Z, 1.0 );
        }

        /// <summary>
        /// Computes an approximation of the distance from <paramref name="lla"/> to the horizon.
        /// </summary>
        /// <param name="lla">Location from which to measure the distance.</param>
        /// <returns>The approximate distance in meters to the horizon.</returns>
        /// <remarks>
        /// This formula is not accurate near the poles, from low altitudes, or below sea level.
        /// </remarks>
        public static double GetApproximateDistanceToHorizon(LatLonAlt lla)
        {
            // https://mathworld.wolfram.com/EarthHorizon.html
            const double k = 5.0; // Minimum altitude at which we'll compute this.
            // Altitudes below 5 m, including below sea level, are treated as 5 m. At the equator
            // this gives about 7986 m.
            var altitudeInMeters = Math.Max(lla.AltitudeInMeters, k);
            var radiusInMeters = GetRadiusForLatitude(lla.LatitudeInDegrees); // These points will not necessarily lie on the ellipsoid.
            var rPr = altitudeInMeters + radiusInMeters;
            // Tangent length from a point at radius r + h to a sphere of radius r.
            return Math.Sqrt(rPr * rPr - radiusInMeters * radiusInMeters);
        }
    }
}
