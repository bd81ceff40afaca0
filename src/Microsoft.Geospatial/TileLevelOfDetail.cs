using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// The level of detail (zoom level) of a tile, 0 to 23.
    /// </summary>
    public readonly struct TileLevelOfDetail : IEquatable<TileLevelOfDetail>, IComparable<TileLevelOfDetail>
    {
        /// <summary>
        /// No level of detail.
        /// </summary>
        public static readonly TileLevelOfDetail Null = new TileLevelOfDetail(-1);

        public TileLevelOfDetail(int value)
        {
            this.Value = (short)value;
        }

        public short Value { get; }

        public static explicit operator TileLevelOfDetail(short value)
        {
            return new TileLevelOfDetail(value);
        }

        public static bool operator ==(TileLevelOfDetail left, TileLevelOfDetail right)
        {
            return left.Value == right.Value;
        }

        public static bool operator !=(TileLevelOfDetail left, TileLevelOfDetail right)
        {
            return left.Value != right.Value;
        }

        public int CompareTo(TileLevelOfDetail other)
        {
            return this.Value.CompareTo(other.Value);
        }

        public bool Equals(TileLevelOfDetail other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is TileLevelOfDetail && this.Equals((TileLevelOfDetail)obj);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
