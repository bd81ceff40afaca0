/*
 * Maps latitude and longitude to cells of a geographic grid with levels 0 to 14, packs each cell
 * into an int grid id, and converts ids to and from digit-string keys. At level L of 1 or more
 * there are 2^L columns and 2^(L-1) rows of cells that span equal degrees, with row 0 at the
 * north; level 0 is a single cell. GetGridId runs GetGridCoordinates and then ToGridId, and the
 * other methods read the level, cell, parent or key back out of an id. An id interleaves the row
 * and column bits, coarsest level first, under a marker bit at position 2L-1 whose place gives the
 * level, so a parent id is the child id shifted right by two.
 */
using System;
using System.Linq;
using System.Text;

internal static class GridIds
{
    /// <summary>
    /// Largest valid id, 2^28 - 1: a level-14 id uses 28 bits, with the marker at bit 27.
    /// </summary>
    internal const int MaxGridIdValue = 268435455;

    /// <summary>
    /// Holds one entry for each level from 0 to 14, taken from TileLevelGrid.GetGridSize for that
    /// level, and is stored in LevelInfos.
    /// </summary>
    internal static IntPoint[] BuildLevels()
    {
        IntPoint[] levels = new IntPoint[15];
        for (short levelOfDetail = 0; levelOfDetail <= 14; levelOfDetail++)
        {
            levels[levelOfDetail] = new TileLevelGrid(levelOfDetail).GetGridSize();
        }

        return levels;
    }

    /// <summary>
    /// Degrees of longitude per level: 360 divided by the X() value in LevelInfos for that level,
    /// so LevelInfos must already be initialized.
    /// </summary>
    internal static decimal[] LongitudeSpans()
    {
        decimal[] spans = new decimal[15];
        for (short levelOfDetail = 0; levelOfDetail <= 14; levelOfDetail++)
        {
            spans[levelOfDetail] = 3600m / 10m / LevelInfos[levelOfDetail].X();
        }

        return spans;
    }

    /// <summary>
    /// Degrees of latitude per level: 180 divided by the Y() value in LevelInfos, which must
    /// already be initialized.
    /// </summary>
    internal static decimal[] LatitudeSpans()
    {
        decimal[] spans = new decimal[15];
        for (short levelOfDetail = 0; levelOfDetail <= 14; levelOfDetail++)
        {
            spans[levelOfDetail] = 1800m / 10m / LevelInfos[levelOfDetail].Y();
        }

        return spans;
    }

    /// <summary>
    /// Column counts east from -180 and row counts south from +90. Out-of-range coordinates throw,
    /// but level -1 is the only level rejected here; GetGridId relies on ToGridId to range-check
    /// the level afterwards.
    /// </summary>
    internal static void GetGridCoordinates(double latitudeInDegrees, double longitudeInDegrees, short levelOfDetail, out int row, out int column)
    {
        if (longitudeInDegrees < -180.0 || longitudeInDegrees > 180.0)
        {
            throw new ArgumentOutOfRangeException("longitudeInDegrees");
        }

        if (latitudeInDegrees < -90.0 || latitudeInDegrees > 90.0)
        {
            throw new ArgumentOutOfRangeException("latitudeInDegrees");
        }

        if (levelOfDetail == -1)
        {
            throw new ArgumentOutOfRangeException("levelOfDetailValue");
        }

        if (levelOfDetail == 0)
        {
            column = 0;
            row = 0;
            return;
        }

        // Level 1 has one row and two columns split at the prime meridian; longitude 0 falls in
        // the eastern column.
        if (levelOfDetail == 1)
        {
            int firstColumn = ((!(longitudeInDegrees >= 0.0)) ? 0 : 1);
            column = firstColumn;
            row = 0;
            return;
        }

        // The row count is 2^(L-1) and the column count twice that, so each cell spans 180/2^(L-1)
        // degrees on both axes. Example, level 3: rowCount 4, cellSize 45; longitude 100 gives
        // 280/45 = 6.22, column 6, and latitude 30 gives 60/45 = 1.33, row 1.
        int rowCount = 2 << levelOfDetail - 2;
        double cellSize = 360.0 / 2.0 / (double)rowCount;
        double columnPosition = (longitudeInDegrees + 180.0) / cellSize;
        double rowPosition = (90.0 - latitudeInDegrees) / cellSize;
        column = (int)Math.Floor(columnPosition);
        row = (int)Math.Floor(rowPosition);
        // Distance of each position from its nearest whole number; within 0.02 of a cell edge, a
        // double rounding error could put the point in the neighbouring cell.
        double columnFraction = Math.Abs(columnPosition - Math.Round(columnPosition, 0));
        double rowFraction = Math.Abs(rowPosition - Math.Round(rowPosition, 0));
        // The decimal column is (lon + 180) * 2 * rowCount / 360, which is the same as dividing by
        // cellSize; the int casts truncate, and this equals Math.Floor because both numerators are
        // non-negative after the range checks.
        if (columnFraction <= 0.02 || rowFraction <= 0.02)
        {
            // Close to a cell edge, recompute with decimal precision.
            column = (int)(((decimal)longitudeInDegrees + 1800m / 10m) * (20m / 10m) * (decimal)rowCount / (3600m / 10m));
            row = (int)((900m / 10m - (decimal)latitudeInDegrees) * (decimal)rowCount / (1800m / 10m));
        }

        // Points on longitude 180 or latitude -90 land one past the last column or row, so they
        // are clamped into the last cell.
        column = Math.Min(column, rowCount * 2 - 1);
        row = Math.Min(row, rowCount - 1);
    }

    internal static int GetGridId(double latitudeInDegrees, double longitudeInDegrees, short levelOfDetail)
    {
        int row;
        int column;
        GetGridCoordinates(latitudeInDegrees, longitudeInDegrees, levelOfDetail, out row, out column);
        return ToGridId(levelOfDetail, column, row);
    }

    /// <summary>
    /// Columns must lie in 0..2^L-1 and rows in 0..2^(L-1)-1; level 0 accepts only cell (0, 0) and
    /// returns 1.
    /// </summary>
    internal static int ToGridId(short levelOfDetail, int gridColumn, int gridRow)
    {
        if (levelOfDetail < 0 || levelOfDetail > 14)
        {
            throw new ArgumentOutOfRangeException("levelOfDetail");
        }

        if (gridColumn < 0 || gridColumn > (1 << levelOfDetail) - 1)
        {
            throw new ArgumentOutOfRangeException("gridColumn");
        }

        if (levelOfDetail == 0)
        {
            if (gridRow != 0)
            {
                throw new ArgumentOutOfRangeException("gridRow");
            }

            return 1;
        }

        if (gridRow < 0 || gridRow > (1 << levelOfDetail - 1) - 1)
        {
            throw new ArgumentOutOfRangeException("gridRow");
        }

        // Appends one row bit and then one column bit per level, most significant first; the row's
        // top bit is always 0 because rows have one bit fewer than columns, and that slot takes
        // the marker.
        int gridId = 0;
        for (int i = 0; i < levelOfDetail; i++)
        {
            gridId <<= 1;
            gridId |= (gridRow >> levelOfDetail - i - 1) & 1;
            gridId <<= 1;
            gridId |= (gridColumn >> levelOfDetail - i - 1) & 1;
        }

        // Example, level 2, column 3, row 1: the loop gives binary 0111, and the marker at bit 3
        // makes 1111, id 15; level 1 gives ids 2 and 3.
        gridId |= 1 << levelOfDetail * 2 - 1;
        return gridId;
    }

    // Validates that the given value is a valid gridId value.
    public static bool IsValidGridId(int gridId)
    {
        // Non-positive ids and ids past 2^28 - 1 fail before the bit scan, which needs the top
        // four bits clear.
        if (gridId <= 0 || gridId > 268435455)
        {
            return false;
        }

        // A valid id has its top bit at 2L-1, so its leading-zero count, 32 - 2L, is even; id 1
        // has 31.
        int position = GetMostSignificantDigitIndex(gridId);
        if (position == 31 || position % 2 == 0)
        {
            return true;
        }

        return false;
    }

    // Gets the index of the most significant digit
    private static int GetMostSignificantDigitIndex(int value)
    {
        // Counts the leading zero bits of the 32-bit value, starting at 4 with the value already
        // shifted by 4, so bits 28 to 31 must be zero. Example: 15 has its top bit at 3 and
        // returns 28; 0 returns 32.
        int index = 4;
        for (int shifted = value << index; index < 32 && (shifted & 2147483648L) == 0L; index++, shifted <<= 1)
        {
        }

        return index;
    }

    // Gets a column and row for a given gridId based on the gridId's level of detail
    public static void DecodeGridIdParts(int gridId, short levelOfDetail, out int column, out int row)
    {
        // Column bits sit at even positions 2(L-i-1), with row bits one above; the row bit for i =
        // 0 is the marker and is skipped. The level comes from the caller and is not checked
        // against the id. Example: id 15 at level 2 gives column 3, row 1.
        ValidateGridId(gridId);
        column = 0;
        row = 0;
        for (int i = 0; i < levelOfDetail; i++)
        {
            column = column << 1;
            column |= (gridId >> (levelOfDetail - i - 1) * 2) & 1;
            if (i > 0)
            {
                row = row << 1;
                row |= (gridId >> ((levelOfDetail - i - 1) * 2) + 1) & 1;
            }
        }
    }

    public static short GetLevelOfDetail(int gridId)
    {
        // The level is (32 - leading zeros) / 2, so id 15 with 28 leading zeros is level 2; odd
        // counts throw.
        ValidateGridId(gridId);
        int position = GetMostSignificantDigitIndex(gridId);
        if (position == 31)
        {
            return 0;
        }

        if (position % 2 != 0)
        {
            throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid gridId because it has the most significant digit at an even position {1}", gridId, position));
        }

        return (short)((32 - position) / 2);
    }

    // Gets the parent of a gridId. That is, the values of given gridId's with two significant digits removed.
    // Returns false if the gridId passed in is the root of the tree
    public static bool TryGetParentGridId(int gridId, out int parentGridId)
    {
        ValidateGridId(gridId);
        if (gridId == 1)
        {
            parentGridId = 0;
            return false;
        }

        // Level-1 ids 2 and 3 would shift down to 0 and lose the marker, so their parent is set to
        // the root directly.
        if (gridId <= 3)
        {
            parentGridId = 1;
            return true;
        }

        // Dropping the lowest row and column bits moves up one level: 15 gives 3.
        parentGridId = gridId >> 2;
        return true;
    }

    public static bool IsParentGridId(int parentGridId, int childGridId)
    {
        // Reading both levels throws for invalid ids. A child must be a larger number, because it
        // has more bits, and an id is not its own parent. The root is the parent of every larger
        // id; otherwise the child shifted right by two bits per level of difference must equal the
        // parent, so 15 is a child of 3.
        int parentLevel = GetLevelOfDetail(parentGridId);
        int childLevel = GetLevelOfDetail(childGridId);
        if (childGridId <= parentGridId)
        {
            return false;
        }

        if (parentGridId == 1)
        {
            return true;
        }

        return (childGridId >> (childLevel - parentLevel) * 2) == parentGridId;
    }

    internal static void ThrowIfEmptyGrid(int gridId)
    {
        if (gridId == 0)
        {
            throw new InvalidOperationException();
        }
    }

    internal static void ValidateGridId(int gridId)
    {
        // The mask covers bits 28 to 31, so negative ids and ids above 2^28 - 1 throw, while zero
        // passes.
        if (((uint)gridId & 4026531840u) != 0)
        {
            throw new ArgumentOutOfRangeException(string.Format("Invalid gridIdValue {0}. gridId has to be > 0 and <= {1} (lod {2})", gridId, 268435455, (short)14));
        }
    }

    internal static int ParseGridKey(string gridKey)
    {
        if (gridKey == null)
        {
            throw new ArgumentNullException("gridKey");
        }

        if (!TryParseGridKey(gridKey, out var gridId))
        {
            throw new ArgumentOutOfRangeException("gridKey");
        }

        return gridId;
    }

    internal static bool TryParseGridKey(string gridKey, out int gridId)
    {
        // A key has one character per level, so at most 14; starting from the marker 1 makes the
        // empty key the root id 1.
        if (gridKey == null || gridKey.Length > 14)
        {
            gridId = 0;
            return false;
        }

        gridId = 1;
        for (int i = 0; i < gridKey.Length; i++)
        {
            int digit = gridKey[i] - 48;
            int bits = ((i == 0) ? 1 : 2);
            if (digit < 0 || digit > 1 << bits)
            {
                return false;
            }

            // The first level has no row bit, so its digit is a single column bit (0 or 1) placed
            // next to the marker; later digits add a row bit and a column bit. Example: '13' gives
            // 1, then 3, then 15.
            if (i == 0)
            {
                if (digit < 0 || digit > 1)
                {
                    return false;
                }

                gridId <<= 1;
                gridId |= digit;
            }
            else
            {
                if (digit < 0 || digit > 3)
                {
                    return false;
                }

                gridId <<= 2;
                gridId |= digit;
            }
        }

        return true;
    }

    private static string[] BuildZeroPads()
    {
        // Holds zero strings of length 0 to 14, indexed by level, which are used as the starting
        // buffer of a key.
        return (from count in Enumerable.Range(0, 15)
            select new string('0', count)).ToArray();
    }

    internal static readonly string[] ZeroPads = BuildZeroPads();

    /// <summary>
    /// Static fields initialize in textual order, and both span caches below read LevelInfos, so
    /// this field must stay above them.
    /// </summary>
    internal static readonly IntPoint[] LevelInfos = BuildLevels();

    internal static readonly decimal[] LatitudeSpansCache = LatitudeSpans();

    internal static readonly decimal[] LongitudeSpansCache = LongitudeSpans();

    internal static string ToGridKey(int gridId)
    {
        if (gridId == 1)
        {
            return "";
        }

        int levelOfDetail = GetLevelOfDetail(gridId);
        StringBuilder key = new StringBuilder(ZeroPads[levelOfDetail]);
        // Keeps only the low 2L-1 bits, which clears the marker, so the first digit holds just a
        // column bit, 0 or 1.
        gridId &= int.MaxValue >> 32 - 2 * levelOfDetail;
        // Writes digits from the last level back to the first. Example: id 15 at level 2 masks to
        // 7, so '3' goes at index 1; 1 then gives '1' at index 0, key '13'.
        while (levelOfDetail > 0)
        {
            char digit = "0123"[gridId & 3];
            if (digit > '\0')
            {
                key[levelOfDetail - 1] = digit;
            }

            gridId >>= 2;
            levelOfDetail--;
        }

        return key.ToString();
    }
}
