/*
 * Maps points to tiles of a square quadtree with levels 0 to 23 and packs each tile into a long
 * id. Level L splits mercator space, [-0.5, 0.5] on both axes, into 2^L by 2^L tiles, with row 0
 * at the top (largest Y). An id is a leading 1 followed by one two-bit digit per level, row bit
 * then column bit, coarsest first; its top bit sits at 2L, so a level-23 id fits in 47 bits. Keys
 * write the digits as the characters '0' to '3', a parent drops the last digit, and the level is
 * read back from the count of leading zeros.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Geospatial;

internal static class TileIds
{
    internal static void GetTileCoordinates(double latitudeInDegrees, double longitudeInDegrees, short levelOfDetail, out int row, out int column)
    {
        // Longitude is divided by 360 so that ±180 maps to ±0.5; latitude is passed in radians to
        // LatLon's mercator conversion, and the range checks that follow apply to both axes.
        double mercatorY = LatLon.Wgs84LatitudeToMercator(latitudeInDegrees * LatLon.DegreesToRadians);
        MercatorCoordinate mercatorCoordinate = new MercatorCoordinate(longitudeInDegrees / 360.0, mercatorY);
        GetTileCoordinatesFromMercator(mercatorCoordinate, levelOfDetail, out row, out column);
    }

    internal static void GetTileCoordinatesFromMercator(in MercatorCoordinate mercatorCoordinate, short levelOfDetail, out int row, out int column)
    {
        // Level -1 is the only level rejected here; ToTileId range-checks the level later.
        if (levelOfDetail == -1)
        {
            throw new ArgumentOutOfRangeException("levelOfDetailValue");
        }

        if (mercatorCoordinate.X < -0.5 || mercatorCoordinate.X > 0.5)
        {
            throw new ArgumentOutOfRangeException("mercatorCoordinate");
        }

        if (mercatorCoordinate.Y < -0.5 || mercatorCoordinate.Y > 0.5)
        {
            throw new ArgumentOutOfRangeException("mercatorCoordinate");
        }

        if (levelOfDetail == 0)
        {
            row = 0;
            column = 0;
            return;
        }

        // Example, level 2: four tiles per axis; X 0.1 gives 0.6 * 4 = 2.4, column 2, and Y 0.3
        // gives 0.2 * 4 = 0.8, row 0.
        int tileCount = 1 << (int)levelOfDetail;
        double tileSize = 1.0 / (double)tileCount;
        double columnPosition = (mercatorCoordinate.X + 0.5) / tileSize;
        double rowPosition = (0.5 - mercatorCoordinate.Y) / tileSize;
        column = (int)Math.Floor(columnPosition);
        row = (int)Math.Floor(rowPosition);
        // X = 0.5 and Y = -0.5 land one past the last tile and are clamped into it.
        column = Math.Min(column, (int)(tileCount - 1));
        row = Math.Min(row, (int)(tileCount - 1));
    }

    internal static long GetTileId(double latitudeInDegrees, double longitudeInDegrees, short levelOfDetail)
    {
        int row;
        int column;
        GetTileCoordinates(latitudeInDegrees, longitudeInDegrees, levelOfDetail, out row, out column);
        return ToTileId(levelOfDetail, column, row);
    }

    internal static long GetTileIdFromMercator(in MercatorCoordinate mercatorCoordinate, short levelOfDetail)
    {
        GetTileCoordinatesFromMercator(mercatorCoordinate, levelOfDetail, out var row, out var column);
        return ToTileId(levelOfDetail, column, row);
    }

    internal static long ToTileId(short levelOfDetail, int tileColumn, int tileRow)
    {
        if (levelOfDetail < 0 || levelOfDetail > 23)
        {
            throw new ArgumentOutOfRangeException("levelOfDetailValue");
        }

        int tileCount = 1 << levelOfDetail;
        if (tileColumn < 0 || tileColumn >= tileCount)
        {
            throw new ArgumentOutOfRangeException("tileColumn");
        }

        if (tileRow < 0 || tileRow >= tileCount)
        {
            throw new ArgumentOutOfRangeException("tileRow");
        }

        // Instead of doing the quadkey bits. Just add each digit to an number
        // This will technically have a leading 1 which is the reason why the LOD range is only to 23
        long tileId = 1L;
        // Appends a row bit and then a column bit per level, most significant first. Example,
        // level 2, column 2, row 0: 1, 10, 101, 1010, 10100 = 20.
        for (int i = 0; i < levelOfDetail; i++)
        {
            tileId <<= 1;
            tileId |= (tileRow >> levelOfDetail - i - 1) & 1;
            tileId <<= 1;
            tileId |= (tileColumn >> levelOfDetail - i - 1) & 1;
        }

        return tileId;
    }

    public static bool IsValidTileId(long tileId)
    {
        // Non-positive ids and ids above 2^47 - 1 (level 23) are invalid; a valid id's top bit at
        // 2L gives an odd leading-zero count, 63 - 2L.
        if (tileId <= 0 || tileId > 140737488355327L)
        {
            return false;
        }

        return GetMostSignificantDigitIndex(tileId) % 2 == 1;
    }

    private static int GetMostSignificantDigitIndex(long value)
    {
        // Counts the leading zero bits of the 64-bit value, skipping the first 17, which must be
        // clear. Example: 20 has its top bit at 4 and returns 59; 0 returns 64.
        int index = 17;
        for (long shifted = value << index; index < 64 && (shifted & long.MinValue) == 0L; index++, shifted <<= 1)
        {
        }

        return index;
    }

    public static void DecodeTileIdParts(long tileId, short levelOfDetail, out int column, out int row)
    {
        ValidateTileId(tileId);
        column = 0;
        row = 0;
        // Reads column bits at even positions and row bits one above, within the low 2L bits only;
        // the level is not checked against the id. Id 20 at level 2 gives column 2, row 0.
        for (int i = 0; i < levelOfDetail; i++)
        {
            column = column << 1;
            column |= (int)((tileId >> (levelOfDetail - i - 1) * 2) & 1);
            row = row << 1;
            row |= (int)((tileId >> ((levelOfDetail - i - 1) * 2) + 1) & 1);
        }
    }

    public static short GetTileLevelOfDetail(long tileId)
    {
        ValidateTileId(tileId);
        // The level is (64 - leading zeros) / 2 with integer division, so 20 with 59 leading zeros
        // is level 2; even counts throw, including 64 for id 0.
        int position = GetMostSignificantDigitIndex(tileId);
        if (position == 63)
        {
            return 0;
        }

        if (position % 2 != 1)
        {
            throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid tileId because it has the most significant digit at an even position {1}", tileId, position));
        }

        return (short)((64 - position) / 2);
    }

    public static bool TryGetParentTileId(long tileId, out long parentTileId)
    {
        ValidateTileId(tileId);
        if (tileId == 1)
        {
            parentTileId = 0L;
            return false;
        }

        if (tileId <= 3)
        {
            parentTileId = 1L;
            return true;
        }

        // Dropping the last digit moves up one level: 20 gives 5, key '1'.
        parentTileId = tileId >> 2;
        return true;
    }

    public static bool IsParentTileId(long parentTileId, long childTileId)
    {
        // Reading both levels throws for invalid ids. The child must be a larger id, and equal ids
        // are not parents. The root is the parent of every larger id; otherwise the child shifted
        // right by two bits per level of difference must equal the parent, so 5 is the parent of
        // 20.
        int parentLevel = GetTileLevelOfDetail(parentTileId);
        int childLevel = GetTileLevelOfDetail(childTileId);
        if (childTileId <= parentTileId)
        {
            return false;
        }

        if (parentTileId == 1)
        {
            return true;
        }

        return (childTileId >> (childLevel - parentLevel) * 2) == parentTileId;
    }

    internal static void ThrowIfEmptyTile(long tileId)
    {
        if (tileId == 0)
        {
            throw new InvalidOperationException();
        }
    }

    internal static void ValidateTileId(long tileId)
    {
        // Positive ids with any bit at 47 or above set throw, while zero passes.
        if ((tileId & -140737488355328L) > 0)
        {
            throw new ArgumentOutOfRangeException(string.Format("Invalid tileIdValue {0}. tileId has to be > 0 and <= {1} (lod {2})", tileId, 140737488355327L, (short)23));
        }
    }

    internal static long ParseTileKey(string tileKey)
    {
        if (tileKey == null)
        {
            throw new ArgumentNullException("tileKey");
        }

        if (!TryParseTileKey(tileKey, out var tileId))
        {
            throw new ArgumentOutOfRangeException("tileKey");
        }

        return tileId;
    }

    internal static bool TryParseTileKey(string tileKey, out long tileId)
    {
        // A key has one digit per level, so at most 23 characters. Starting from the leading 1
        // makes the empty key the root; '10' gives 1, then 5, then 20.
        if (tileKey == null || tileKey.Length > 23)
        {
            tileId = 0L;
            return false;
        }

        tileId = 1L;
        string text = tileKey;
        foreach (char character in text)
        {
            long digit = character - 48;
            if (digit < 0 || digit > 3)
            {
                return false;
            }

            tileId <<= 2;
            tileId |= digit;
        }

        return true;
    }

    private static string[] BuildZeroPads()
    {
        // Holds zero strings of length 0 to 23, indexed by level, which are used as key buffers.
        return (from count in Enumerable.Range(0, 24)
            select new string('0', count)).ToArray();
    }

    internal static readonly string[] TileKeys = BuildZeroPads();

    internal static string ToTileKey(long tileIdValue)
    {
        if (tileIdValue < 1 || tileIdValue > 140737488355327L)
        {
            throw new ArgumentOutOfRangeException("tileIdValue");
        }

        if (tileIdValue == 1)
        {
            return "";
        }

        int levelOfDetail = GetTileLevelOfDetail(tileIdValue);
        StringBuilder key = new StringBuilder(TileKeys[levelOfDetail]);
        // Keeps the low 2L+1 bits; the loop reads only the lowest 2L, so the leading 1 is never
        // written.
        tileIdValue &= 140737488355327L >> 2 * (23 - levelOfDetail);
        // Writes digits from the last level backwards: 20 puts '0' at index 1, then 5 puts '1' at
        // index 0, key '10'.
        while (levelOfDetail > 0)
        {
            char digit = "0123"[(int)(tileIdValue & 3)];
            if (digit > '\0')
            {
                key[levelOfDetail - 1] = digit;
            }

            tileIdValue >>= 2;
            levelOfDetail--;
        }

        return key.ToString();
    }
}
