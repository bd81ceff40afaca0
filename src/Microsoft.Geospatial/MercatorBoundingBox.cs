namespace Microsoft.Geospatial
{
    /// <summary>
    /// An axis-aligned box in the Mercator coordinate space.
    /// </summary>
    public readonly struct MercatorBoundingBox
    {
        public MercatorBoundingBox(in MercatorCoordinate bottomLeft, in MercatorCoordinate topRight)
        {
            this.BottomLeft = bottomLeft;
            this.TopRight = topRight;
        }

        public MercatorCoordinate BottomLeft { get; }

        public MercatorCoordinate TopRight { get; }

        public MercatorCoordinate Center => 0.5 * (this.BottomLeft + this.TopRight);

        public double Width => this.TopRight.X - this.BottomLeft.X;

        public double Height => this.TopRight.Y - this.BottomLeft.Y;

        public bool Intersects(in MercatorCoordinate mercatorCoordinate)
        {
            return mercatorCoordinate.X >= this.BottomLeft.X && mercatorCoordinate.X <= this.TopRight.X &&
                mercatorCoordinate.Y >= this.BottomLeft.Y && mercatorCoordinate.Y <= this.TopRight.Y;
        }

        public bool Intersects(in MercatorBoundingBox other)
        {
            return other.BottomLeft.X <= this.TopRight.X && other.TopRight.X >= this.BottomLeft.X &&
                other.BottomLeft.Y <= this.TopRight.Y && other.TopRight.Y >= this.BottomLeft.Y;
        }

        /// <summary>
        /// Converts to a <see cref="GeoBoundingBox"/>; X is wrapped into [-0.5, 0.5] (a box a full turn wide or more covers all longitudes).
        /// </summary>
        public GeoBoundingBox ToGeoBoundingBox()
        {
            var bottomLeft = this.BottomLeft.Wrap();
            var topRight = this.TopRight.Wrap();
            if (this.Width >= 1)
            {
                bottomLeft = new MercatorCoordinate(-0.5, bottomLeft.Y);
                topRight = new MercatorCoordinate(0.5, topRight.Y);
            }

            return new GeoBoundingBox(bottomLeft.ToLatLon(), topRight.ToLatLon());
        }

        public override string ToString()
        {
            return $"BottomLeft={this.BottomLeft}, TopRight={this.TopRight}";
        }
    }
}
