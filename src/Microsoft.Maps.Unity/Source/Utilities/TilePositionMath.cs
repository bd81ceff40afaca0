/*
 * Computes where a descendant tile sits inside the unit square of an ancestor tile.
 * TryGetRelativeTransform gives the exact position; TryGetTexelTransform gives one inset by half a
 * texel of a padded texture.
 */
using Microsoft.Geospatial;

internal static class TilePositionMath
{
    /// <summary>
    /// Example: a parent at (2,5) on level 3 and a tile at (9,22) on level 5 are 2 levels apart, so
    /// scale is 1/4. Then dx=9-8=1 and dy=22-20=2 give an origin of (0.25,0.5). Returns false, with
    /// scale 1, when parent is not an ancestor.
    /// </summary>
    internal static bool TryGetRelativeTransform(this TilePosition a, TilePosition parent, out double scale, out Vector2D clipOrigin)
    {
        scale = 1;
        clipOrigin = default;

        if (parent == a)
        {
            return true;
        }

        if (!TileOperations.IsParentOf(parent, a))
        {
            return false;
        }

        int levelDifference = a.LevelOfDetail.Value - parent.LevelOfDetail.Value;
        int inverseScale = 1 << levelDifference;
        scale = 1.0 / inverseScale;

        int dx = a.X - (parent.X << levelDifference);
        int dy = a.Y - (parent.Y << levelDifference);

        clipOrigin.X = dx * scale;
        clipOrigin.Y = dy * scale;

        return true;
    }

    internal static bool TryGetTexelTransform(this TilePosition a, TilePosition parent, int padding, out double scale, out Vector2D clipOrigin)
    {
        // These defaults cover the same-tile case: padding 4 gives scale 0.75 and origin
        // (0.125,0.125). They stay in the outputs when the tile is not a descendant.
        double oldScale = padding - 1.0;
        scale = oldScale / padding;
        clipOrigin = new Vector2D(0.5 / padding, 0.5 / padding);
        if (parent == a)
        {
            return true;
        }

        if (!TileOperations.IsParentOf(parent, a))
        {
            return false;
        }

        int levelDifference = a.LevelOfDetail.Value - parent.LevelOfDetail.Value;
        double inverseScale = 1 << levelDifference;
        scale = oldScale / (padding * inverseScale);

        int dx = a.X - (parent.X << levelDifference);
        int dy = a.Y - (parent.Y << levelDifference);

        // With padding 4 and the earlier example, X = (3*1/4+0.5)/4 = 0.3125.
        clipOrigin.X = (oldScale * dx / inverseScale + 0.5) / padding;
        clipOrigin.Y = (oldScale * dy / inverseScale + 0.5) / padding;

        return true;
    }
}
