namespace Microsoft.Geospatial
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// GeoBoundingBox Builder class.
    /// </summary>
    public class GeoBoundingBoxBuilder
    {
        /// <summary>
        /// Bounds start inverted, so the first Grow sets all four and IsEmpty holds until then.
        /// </summary>
        private double southLat = double.MaxValue;
        private double westLon = double.MaxValue;
        private double northLat = double.MinValue;
        private double eastLon = double.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBoundingBoxBuilder"/> class.
        /// </summary>
        public GeoBoundingBoxBuilder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBoundingBoxBuilder"/> class.
        /// </summary>
        /// <param name="points">initial points to include in box.</param>
        public GeoBoundingBoxBuilder(IEnumerable<LatLon> points)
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
        /// Initializes a new instance of the <see cref="GeoBoundingBoxBuilder"/> class.
        /// </summary>
        /// <param name="box">initial box to include in box.</param>
        public GeoBoundingBoxBuilder(GeoBoundingBox box)
        {
            this.Grow(box);
        }

        /// <summary>
        /// Gets a value indicating whether bounding box is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // True only before any Grow. A single point gives a zero-size box, which is not
                // empty.
                return (this.westLon > this.eastLon) || (this.southLat > this.northLat);
            }
        }

        /// <summary>
        /// Grow bounding box to include location.
        /// </summary>
        /// <param name="point">location to include.</param>
        public void Grow(LatLon point)
        {
            // These are separate ifs, not else-if, because the first point must set both east and
            // west.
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
        }

        /// <summary>
        /// Grow bounding box to include location.
        /// </summary>
        /// <param name="longitude">location to include.</param>
        /// <param name="latitude">location to include.</param>
        public void Grow(double longitude, double latitude)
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
        }

        /// <summary>
        /// Grow bounding box to include location.
        /// </summary>
        /// <param name="longitude">location to include.</param>
        /// <param name="latitude">location to include.</param>
        public void Grow(float longitude, float latitude)
        {
            // Float inputs widen to double for comparison and storage.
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
        }

        /// <summary>
        /// Grow bounding box to include location.
        /// </summary>
        /// <param name="points">locations to include.</param>
        public void Grow(IEnumerable<LatLon> points)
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
        public void Grow(GeoBoundingBox box)
        {
            // Only the two corners are added. A box crossing ±180 therefore widens to the span
            // between them, e.g. 170 to -170 becomes -170 to 170.
            this.Grow(box.BottomLeft);
            this.Grow(box.TopRight);
        }

        /// <summary>
        /// Build the <see cref="GeoBoundingBox"/> from the builder.
        /// </summary>
        /// <returns>the GeoBoundingBox.</returns>
        public GeoBoundingBox ToGeoBoundingBox()
        {
            if (this.IsEmpty)
            {
                throw new InvalidOperationException("Cannot create an empty box");
            }

            // Longitudes are plain min and max, so the built box never crosses ±180. The
            // constructor throws if any longitude is outside [-180, 180].
            return new GeoBoundingBox(new LatLon(this.southLat, this.westLon), new LatLon(this.northLat, this.eastLon));
        }
    }
}
