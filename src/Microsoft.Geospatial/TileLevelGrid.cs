/// <summary>
/// The equirectangular grid of one level of detail of <see cref="GridIds"/>: 2^L columns by 2^(L-1) rows (1 by 1 at level 0).
/// </summary>
internal readonly struct TileLevelGrid
{
    private readonly short levelOfDetail;

    public TileLevelGrid(short levelOfDetail)
    {
        this.levelOfDetail = levelOfDetail;
    }

    public short GetLevelOfDetail()
    {
        return levelOfDetail;
    }

    public IntPoint GetGridSize()
    {
        if (levelOfDetail == 0)
        {
            return new IntPoint(1, 1);
        }

        return new IntPoint(1 << levelOfDetail, 1 << (levelOfDetail - 1));
    }
}
