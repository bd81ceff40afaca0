using System.Collections.Generic;
using Microsoft.Geospatial;

/// <summary>
/// Orders tile ids by value: coarser levels first (<see cref="Instance"/>) or last (<see cref="Descending"/>).
/// </summary>
internal sealed class TileComparer : IComparer<TileId>
{
    public static readonly TileComparer Instance = new TileComparer(1);

    public static readonly TileComparer Descending = new TileComparer(-1);

    private readonly int sign;

    private TileComparer(int sign)
    {
        this.sign = sign;
    }

    public int Compare(TileId x, TileId y)
    {
        return sign * x.Value.CompareTo(y.Value);
    }
}
