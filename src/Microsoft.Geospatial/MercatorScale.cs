using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Functions for converting between mercator scale and normalized coordinates.
    /// </summary>
    public static class MercatorScale
    {
        /// <summary>
        /// The mercator scale at a given latitude.
        /// </summary>
        /// <param name="y">The mercator coordinate's y coordinate. Should be between -0.5 and 0.5 if
        /// it is in mercator space.</param>
        /// <returns>The scale at a given mercator latitude.</returns>
        public static double AtMercatorLatitude(double y)
        {
            // cosh(2πy) equals 1/cos of the latitude that y maps to, so this agrees with
            // AtLatitudeInRadians without converting. Y 0 gives 1.
            return Math.Cosh(LatLon.TwoPi * y);
        }

        /// <summary>
        /// The mercator scale at a given latitude.
        /// </summary>
        /// <param name="latitudeInRadians">The latitude in radians.</param>
        /// <returns>The scale at a given latitude in radians.</returns>
        public static double AtLatitudeInRadians(double latitudeInRadians)
        {
            // Secant of the latitude: π/3 gives 2, and the value grows without bound toward the
            // poles.
            return 1.0 / Math.Cos(latitudeInRadians);
        }

        /// <summary>
        /// The mercator scale at a given latitude.
        /// </summary>
        /// <param name="latitudeInDegrees">The latitude in degrees.</param>
        /// <returns>The scale at a given latitude.</returns>
        public static double AtLatitudeInDegrees(double latitudeInDegrees)
        {
            // Degrees are converted to radians first, so 60 gives 2.
            return 1.0 / Math.Cos(latitudeInDegrees * LatLon.DegreesToRadians);
        }

        /// <summary>
        /// The mercator scale at of a mercator coordinate.
        /// </summary>
        /// <param name="mercatorCoordinate">The mercator coordinate we want to scale.</param>
        /// <returns>The mercator scale at that latitude.</returns>
        public static double AtMercatorCoordinate(in MercatorCoordinate mercatorCoordinate)
        {
            return AtMercatorLatitude(mercatorCoordinate.Y);
        }

        /// <summary>
        /// Uses only the latitude in degrees; longitude does not affect the scale.
        /// </summary>
        public static double AtLatLon(LatLon latLon)
        {
            return AtLatitudeInDegrees(latLon.LatitudeInDegrees);
        }
    }
}
