/*
 * Float wrappers over TilePositionMath for tile ids. Each converts both ids to tile positions,
 * treats the first as the descendant and the second as the ancestor, and narrows the double
 * results to float.
 */
using Microsoft.Geospatial;
using UnityEngine;

internal static class TileUvExtensions
{
    internal static bool TryGetUvTransform(this TileId c, TileId a, out float scale, out Vector2 clipOrigin)
    {
        TilePosition c_pos = TileOperations.ToTilePosition(c);
        TilePosition a_pos = TileOperations.ToTilePosition(a);

        if (c_pos.TryGetRelativeTransform(a_pos, out var dScale, out var dBounds))
        {
            scale = (float)dScale;
            clipOrigin = new Vector2((float)dBounds.X, (float)dBounds.Y);
            return true;
        }

        // Couldn't resolve a clipping.
        scale = 1;
        // On failure, the outputs are reset to scale 1 and a zero origin.
        clipOrigin = default;
        return false;
    }

    internal static bool TryGetUvTransformAtLod(this TileId c, TileId a, int padding, out float scale, out Vector2 clipOrigin)
    {
        TilePosition c_pos = TileOperations.ToTilePosition(c);
        TilePosition a_pos = TileOperations.ToTilePosition(a);

        if (c_pos.TryGetTexelTransform(a_pos, padding, out var dScale, out var dBounds))
        {
            scale = (float)dScale;
            clipOrigin = new Vector2((float)dBounds.X, (float)dBounds.Y);
            return true;
        }

        // Couldn't resolve a clipping.
        scale = 1;
        // This replaces the padded defaults that TryGetTexelTransform leaves on failure, so both
        // methods fail with the same outputs.
        clipOrigin = default;
        return false;
    }
}
