/*
 * Represents one cell of the square integer grid defined by MercatorGridContext (2^14 cells per
 * side) and converts it between three forms: a Mercator coordinate, a pair of grid indices and a
 * 32-bit Morton code. The Mercator constructor scales a point into the grid using the context's
 * minimum corner and scale factors. ToMercatorCoordinate maps a cell back to Mercator space, so a
 * round trip snaps the point to the grid. Interleave and the uint constructor are inverses, with X
 * in the even bits and Y in the odd bits of the code.
 */
using System;
using Microsoft.Geospatial;

internal readonly struct GridCell : IEquatable<GridCell>
{
    public ushort Y { get; }
    public ushort X { get; }

    public GridCell(ushort y, ushort x)
    {
        this.Y = y;
        this.X = x;
    }

    /// <summary>
    /// Rounds to the nearest index; with MinX 0 and MaxX 1024, ScaleX is 16, so an X of 10.03
    /// becomes 160.48 and then cell 160. Math.Round's default rounds exact halves to the even
    /// neighbour.
    /// </summary>
    public GridCell(in MercatorCoordinate mercatorCoordinate, MercatorGridContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        this.X = (ushort)Math.Round((mercatorCoordinate.X - context.MinX) * context.ScaleX);
        this.Y = (ushort)Math.Round((mercatorCoordinate.Y - context.MinY) * context.ScaleY);
    }

    /// <summary>
    /// Splits a Morton code back into coordinates, taking the even bits as X and the odd bits as Y.
    /// Each mask step closes the gaps between the kept bits until 16 contiguous bits remain. For
    /// code 39 (binary 100111) this yields X 3 and Y 5.
    /// </summary>
    public GridCell(uint z) 
    {
        const uint B0 = 0x55555555;
        const uint B1 = 0x33333333;
        const uint B2 = 0x0F0F0F0F;
        const uint B3 = 0x00FF00FF;

        uint even = z & B0;
        uint odd = (z >> 1) & B0;

        even = (even | (even >> 1)) & B1;
        even = (even | (even >> 2)) & B2;
        even = (even | (even >> 4)) & B3;
        even = (even | (even >> 8)) & 0xFFFF;

        odd = (odd | (odd >> 1)) & B1;
        odd = (odd | (odd >> 2)) & B2;
        odd = (odd | (odd >> 4)) & B3;
        odd = (odd | (odd >> 8)) & 0xFFFF;

        this.X = (ushort)even;
        this.Y = (ushort)odd;
    }

    // Calculates the Morton code by interleaving the bits of both values.
    public static uint Interleave(uint low, uint hi)
    {
        const uint B0 = 0x00FF00FF;
        const uint B1 = 0x0F0F0F0F;
        const uint B2 = 0x33333333;
        const uint B3 = 0x55555555;

        // Each step spreads the bits further apart until they sit in alternate positions. The
        // steps assume each input fits in 16 bits, as X and Y do. The high input is then shifted
        // one place so that it fills the odd bits.
        low = (low | (low << 8)) & B0;
        low = (low | (low << 4)) & B1;
        low = (low | (low << 2)) & B2;
        low = (low | (low << 1)) & B3;

        hi = (hi | (hi << 8)) & B0;
        hi = (hi | (hi << 4)) & B1;
        hi = (hi | (hi << 2)) & B2;
        hi = (hi | (hi << 1)) & B3;

        return low | (hi << 1);
    }

    /// <summary>
    /// X goes to the even bits, so X 3 and Y 5 give 39, and the uint constructor turns 39 back into
    /// the same cell.
    /// </summary>
    public uint MortonCode => Interleave(X, Y);

    /// <summary>
    /// Converts current grid cell into Mercator space.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public MercatorCoordinate ToMercatorCoordinate(MercatorGridContext context)
    {
        if (context==null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        // Returns the cell's corner on the MinX and MinY side, not its centre; cell 160 with a
        // CellWidth of 1/16 maps back to X 10.0.
        return new MercatorCoordinate(context.MinX + X*context.CellWidth, context.MinY + Y*context.CellHeight);
    }

    public override string ToString()
    {
        return $"X: {X}, Y: {Y}";
    }

    public bool Equals(GridCell other)
    {
        return (other.Y == Y) && (other.X == X);
    }

    public override bool Equals(object obj)
    {
        if (obj is GridCell)
        {
            var tile = (GridCell)obj;
            return Equals(tile);
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Unchecked lets the multiply-add wrap on overflow instead of throwing when the project is
        // built with overflow checking.
        unchecked
        {
            var hash = -1416534245;
            hash = (hash * -1521134295) + Y.GetHashCode();
            hash = (hash * -1521134295) + X.GetHashCode(); 
            return hash;
        }
    }

    /// <summary>
    /// The ushort casts make sums and differences wrap modulo 65536, so cell 0 minus cell 1 gives
    /// 65535.
    /// </summary>
    public static GridCell operator +(GridCell a, GridCell b)
    {
        return new GridCell((ushort)(a.Y + b.Y), (ushort)(a.X + b.X));
    }

    public static GridCell operator -(GridCell a, GridCell b)
    {
        return new GridCell((ushort)(a.Y - b.Y), (ushort)(a.X - b.X));
    }

    public static bool operator ==(GridCell a, GridCell b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(GridCell a, GridCell b)
    {
        return !a.Equals(b);
    }
}
