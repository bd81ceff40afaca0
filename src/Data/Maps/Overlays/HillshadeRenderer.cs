/*
 * Shades a square elevation grid into a translucent overlay. RenderHillshade checks sizes and
 * derives a vertical scale for the tile's level of detail. It optionally turns an occlusion grid
 * into per-cell shadow amounts, then hands each output row to UpdateTargetBitmap, either in
 * parallel or in order. Each row builds a surface normal from the four corner elevations of every
 * cell and lights it against the configured direction. It then writes the shadow or highlight
 * color with an alpha proportional to the result. Only the target bitmap is written; the static
 * level table and all other inputs are only read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// Every member is static and reads only its arguments and the level table that the static
/// constructor fills once.
/// </summary>
internal sealed class HillshadeRenderer
{
    /// <summary>
    /// Per-level scale indexed by level of detail 1..21. Entry 0 is never filled and stays 0, and a
    /// level above 21 falls outside the array.
    /// </summary>
    private static readonly double[] MaxLatitudes;
    private const float TerrainAlpha = 0.5f;
    private const double UnityTerrainNormalizationC = 0.118824705192313;
    private const double UnityTerrainNormalizationM = 0.892970267421213;
    private const double UnityTerrainLowZoomLogisticA = 5.6698950601446;
    private const double UnityTerrainLowZoomLogisticK = 1.307584336927;

    static HillshadeRenderer()
    {
        MaxLatitudes = new double[22];
        for (int i = 1; i <= 21; i++)
        {
            // A squared logistic curve in the level: about 0.0196 at level 1, rising toward about
            // 0.797 (the square of the M constant) at level 21.
            MaxLatitudes[i] = Math.Pow((UnityTerrainNormalizationC - UnityTerrainNormalizationM) / (1.0 + Math.Exp((i - UnityTerrainLowZoomLogisticA) / UnityTerrainLowZoomLogisticK)) + UnityTerrainNormalizationM, 2.0);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double GetTileWidthInMeters(TileLevelOfDetail lod, int tileSize)
    {
        int tileCount = 1 << lod.Value;
        // Divides the constant by the sample count across the whole level, so the result is the
        // span of one sample rather than of a tile. Level 0 with 256 samples gives about 156543,
        // and level 1 gives about 78272.
        return 40075016.68557849 / (tileSize * tileCount);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float GetColorMagnitude(Vector3F normal, Vector3F lightDirection, float minimum)
    {
        // Maps the dot product from -1..1 onto -3..1. A normal facing the light gives 1, one at
        // dot 0.5 gives 0, and a perpendicular one gives -1; anything below minimum is raised to
        // it.
        return Math.Max(2f * (float)Vector3F.Dot(lightDirection, normal) - 1f, minimum);
    }

    /// <summary>
    /// Checks everything before reading data. renderParameters, elevationTile and targetBitmap must
    /// be non-null, and the elevation grid must be square. The target and any occlusion grid must
    /// be exactly one sample smaller per side; only occlusion may be null.
    /// </summary>
    public static void RenderHillshade(HillshadeSettings renderParameters, TileGrid elevationTile, Grid<byte> occlusion, Grid<Rgba32Color> targetBitmap)
    {
        if (renderParameters == null)
        {
            throw new ArgumentNullException(nameof(renderParameters));
        }

        if (elevationTile == null)
        {
            throw new ArgumentNullException(nameof(elevationTile));
        }
        
        if (targetBitmap == null)
        {
            throw new ArgumentNullException(nameof(targetBitmap));
        }

        if (elevationTile.Height() != elevationTile.Width())
        {
            throw new ArgumentException("Only square ElevationTile dimensions are supported.", nameof(elevationTile));
        }

        // The elevation grid holds cell corners, so n + 1 samples per side describe n cells; a
        // 257-wide grid shades a 256x256 target.
        int tileUsableSize = elevationTile.Width() - 1;

        if (targetBitmap.GetWidth() != tileUsableSize || targetBitmap.GetHeight() != tileUsableSize)
        {
            throw new ArgumentException($"Target bitmap must be {tileUsableSize}x{tileUsableSize}", nameof(targetBitmap));
        }

        if (occlusion != null)
        {
            if (occlusion.GetWidth() != tileUsableSize || occlusion.GetHeight() != tileUsableSize)
            {
                throw new ArgumentException($"Occlusion bitmap must be {tileUsableSize}x{tileUsableSize}", nameof(occlusion));
            }
        }

        TileLevelOfDetail lod = elevationTile.LevelOfDetail();

        double widthOfTileInMeters = GetTileWidthInMeters(lod, tileUsableSize);

        // elevationDelta becomes the z part of every unnormalized normal, so larger values flatten
        // the shading. Level 0 reads the unfilled entry and gives 0.
        double unityTerrainNormalizationScale = MaxLatitudes[(int)lod.Value];
        float elevationDelta = (float)(widthOfTileInMeters * unityTerrainNormalizationScale);
        float[] elevationData = elevationTile.GetSamples();
        float[] unpackedOcclusion = UnpackOcclusionData(renderParameters, occlusion);

        // Both branches do the same per-row work. Row y writes only cells y * n through y * n + n
        // - 1, so concurrent rows never touch the same cell.
        if (renderParameters.IsEnabled())
        {
            Parallel.For(0, tileUsableSize, y => UpdateTargetBitmap(renderParameters, tileUsableSize, elevationData, unpackedOcclusion, targetBitmap, elevationDelta, y));
            return;
        }

        for (int y = 0; y < tileUsableSize; y++)
        {
            UpdateTargetBitmap(renderParameters, tileUsableSize, elevationData, unpackedOcclusion, targetBitmap, elevationDelta, y);
        }
    }

    /// <summary>
    /// Converts the packed occlusion data to float values.
    /// </summary>
    private static float[] UnpackOcclusionData(HillshadeSettings renderParameters, Grid<byte> occlusionData)
    {
        // Stays null when there is no occlusion grid or the ambient intensity is exactly 0;
        // UpdateTargetBitmap then subtracts nothing.
        float[] unpackedOcclusion = null;

        if (occlusionData != null && renderParameters.GetAmbientIntensity() != 0f)
        {
            unpackedOcclusion = new float[occlusionData.GetWidth() * occlusionData.GetHeight()];
            byte[] packedOcclusionData = occlusionData.GetData();

            for (int i = 0; i < occlusionData.GetWidth() * occlusionData.GetHeight(); i++)
            {
                unpackedOcclusion[i] = (float)packedOcclusionData[i] / (float)255;
            }

            if (renderParameters.GetDiffuseIntensity() != 1f)
            {
                // The exponent is floored at 0.1 and skipped when it is exactly 1.
                float power = Math.Max(0.1f, renderParameters.GetDiffuseIntensity());

                for (int i = 0; i < occlusionData.GetWidth() * occlusionData.GetHeight(); i++)
                {
                    unpackedOcclusion[i] = (float)Math.Pow(unpackedOcclusion[i], power);
                }
            }

            float unpackShadow = renderParameters.GetAmbientIntensity();

            for (int i = 0; i < occlusionData.GetWidth() * occlusionData.GetHeight(); ++i)
            {
                // Turns coverage into an amount to subtract. Byte 51 is 0.2; with diffuse 2 that
                // becomes 0.04, and with ambient 0.5 the result is 0.5 * 0.96 = 0.48. Byte 255
                // subtracts nothing.
                unpackedOcclusion[i] = unpackShadow * (1.0f - unpackedOcclusion[i]);
            }
        }

        return unpackedOcclusion;
    }

    private static void UpdateTargetBitmap(HillshadeSettings renderParameters, int columns, float[] elevationData, float[] unpackedOcclusion, Grid<Rgba32Color> target, float elevationDelta, int y)
    {
        // minSlope takes the z-factor value and is the floor inside GetColorMagnitude, applied
        // before occlusion. slopeMin is the floor applied after occlusion, so occlusion can go
        // below the first floor but never below the second.
        float minSlope = renderParameters.GetZFactor();
        float slopeMin = renderParameters.GetMinimumValue();
        Vector3F lightDirection = renderParameters.GetLightDirection();

        Rgba32Color[] targetData = target.GetData();

        int vertexCount = columns + 1;
        int rOffset = y * vertexCount;
        int bottomOffset = rOffset + vertexCount;

        // left and right are the top and bottom elevations of the current cell's left edge, and
        // centerDown is their sum. Each pass shifts them one column right, so every right-hand
        // sample is read once per row.
        float left = elevationData[rOffset];
        float right = elevationData[bottomOffset];
        float centerDown = left + right;

        int mOffset = y * columns;

        int tRight = rOffset + 1;
        int bRight = bottomOffset + 1;

        for (int x = 0; x < columns; x++)
        {
            float currentRight = elevationData[tRight + x];
            float bottomRight = elevationData[bRight + x];
            float currentDown = currentRight + bottomRight;

            float currentUp = left + currentRight;
            float bottomUp = right + bottomRight;

            // Triangle normal

            float deltaDownX = (centerDown - currentDown) * 0.5f;
            // x is the left-edge sum minus the right-edge sum, and y is the bottom-edge sum minus
            // the top-edge sum, each halved. Left corners at 10 and right corners at 20 give x =
            // (20 - 40) / 2 = -10. Flat ground gives (0, 0, elevationDelta), which normalizes to
            // straight up.
            float deltaDownY = (bottomUp - currentUp) * 0.5f;

            Vector3F currentNormal = new Vector3F(deltaDownX, deltaDownY, elevationDelta);
            currentNormal.NormalizeInPlace();

            float globalMinSlope = GetColorMagnitude(currentNormal, lightDirection, minSlope);

            // Occlusion and target share the same row-major index, y * n + x.
            int tileIndex = mOffset + x;
            float occlusion = unpackedOcclusion == null ? 0f : unpackedOcclusion[tileIndex];
            globalMinSlope -= occlusion;

            globalMinSlope = Math.Max(globalMinSlope, slopeMin);

            // Results strictly between -0.003921569 and 0.003921569 (about 1/255) write nothing,
            // so the pixel keeps what the target already held.
            if (globalMinSlope <= -0.003921569f)
            {
                // Shadow alpha is the shadow color's own alpha times the magnitude, capped at 255:
                // alpha 200 at -0.5 gives 100.
                byte alpha = (byte)Math.Round(Math.Min(renderParameters.GetShadowColor().GetAlpha() * -globalMinSlope, 255f));
                targetData[tileIndex] = new Rgba32Color(renderParameters.GetShadowColor(), alpha);
            }
            else if (globalMinSlope >= 0.003921569f)
            {
                // Highlight alpha scales the same way: alpha 200 at 0.25 gives 50.
                byte alpha = (byte)Math.Round(renderParameters.GetHighlightColor().GetAlpha() * globalMinSlope);
                targetData[tileIndex] = new Rgba32Color(renderParameters.GetHighlightColor(), alpha);
            }

            // The right edge of this cell becomes the left edge of the next.
            left = currentRight;
            right = bottomRight;
            centerDown = currentDown;
        }
    }
}
