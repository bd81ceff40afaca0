// The example's own tile layers: tiles it computes, as a Unity user would write them.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

namespace Example
{
    /// <summary> A checkerboard overlay: each tile is an 8x8 RGBA texture, light or dark by tile position. </summary>
    public class CheckerTextureTileLayer : TextureTileLayer
    {
        public override Task<TextureTile?> GetTexture(TileId tileId, CancellationToken cancellationToken = default)
        {
            TilePosition position = tileId.ToTilePosition();
            byte shade = (position.X + position.Y) % 2 == 0 ? (byte)220 : (byte)40;
            var pixels = new byte[8 * 8 * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = pixels[i + 1] = pixels[i + 2] = shade;
                pixels[i + 3] = 128;
            }

            return Task.FromResult<TextureTile?>(TextureTile.FromRawData(TextureFormat.RGBA32, 8, 8, pixels, false));
        }
    }

    /// <summary>
    /// A ramp: heights rise from west to east, 0 m at longitude -180 to 4000 m at +180, on 17x17 samples; only tiles of level
    /// 11 and finer have it (the layers below fill the rest).
    /// </summary>
    public class RampElevationTileLayer : ElevationTileLayer
    {
        public const int Size = 17;

        public override Task<bool> HasElevationTile(TileId tileId, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(tileId.CalculateLevelOfDetail().Value >= 11);
        }

        public override Task<ElevationTile> GetElevationTileData(TileId tileId, CancellationToken cancellationToken = default)
        {
            GeoBoundingBox box = tileId.CalculateGeoBoundingBox();
            var heights = new float[Size * Size];
            for (int row = 0; row < Size; row++)
            {
                for (int col = 0; col < Size; col++)
                {
                    double longitude = box.BottomLeft.LongitudeInDegrees + (box.TopRight.LongitudeInDegrees - box.BottomLeft.LongitudeInDegrees) * col / (Size - 1);
                    heights[row * Size + col] = (float)((longitude + 180.0) / 360.0 * 4000.0);
                }
            }

            return Task.FromResult(ElevationTile.FromDataInMeters(tileId, Size, Size, heights));
        }
    }
}
