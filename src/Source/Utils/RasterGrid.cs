/*
 * Stores one byte per cell in a grid indexed [x, y], with x below maxI and y below maxJ. Lines are
 * drawn in with integer Bresenham stepping, regions are recolored by a breadth-first flood fill,
 * and rectangles can be tested for being all zero. Zero is the empty value for both IsAreaEmpty
 * and RenderAscii, and Clear resets every cell to it.
 */
using System.Collections.Generic;
using System.Text;

internal class RasterGrid
{
    readonly int maxI;
    readonly int maxJ;
    readonly byte[,] valueGrid;
    public RasterGrid(int maximumI, int maximumJ)
    {
        this.maxI = maximumI;
        this.maxJ = maximumJ;
        this.valueGrid = new byte[maximumI, maximumJ];
    }

    public void Clear()
    {
        // A length of maxI * maxJ covers every element of the two-dimensional array.
        System.Array.Clear(valueGrid, 0, maxI * maxJ);
    }

    public void DrawLine(int originX, int originY, int endX, int endY, byte color)
    {
        int sx = endX > originX ? 1 : -1;
        // The deltas are doubled so the error term, which starts at half the major delta, stays an
        // integer.
        int dx = (endX > originX ? (endX - originX) : (originX - endX)) << 1;
        int sy = endY > originY ? 1 : -1;
        int dy = (endY > originY ? (endY - originY) : (originY - endY)) << 1;

        // Off-grid points are skipped rather than clipped, so a line may run outside the grid and
        // only its in-grid cells are set.
        if (originX >= 0 && originY >= 0 && originX < maxI && originY < maxJ)
            valueGrid[originX, originY] = color;

        // Example: (0,0) to (4,2) gives dx=8, dy=4, err=0, and sets (0,0), (1,1), (2,1), (3,2),
        // (4,2).
        if (dx >= dy)
        {
            var err = dy - (dx >> 1);
            while (originX != endX)
            {
                if (err >= 0)
                {
                    // On a tie (err == 0), the minor step is taken only when moving in the
                    // positive direction, so ties break by direction.
                    if (err != 0 || sx > 0)
                    {
                        originY += sy;
                        err -= dx;
                    }
                }

                originX += sx;
                err += dy;

                if (originX >= 0 && originY >= 0 && originX < maxI && originY < maxJ)
                    valueGrid[originX, originY] = color;
            }
        }
        else
        {
            var err = dx - (dy >> 1);
            while (originY != endY)
            {
                if (err >= 0)
                {
                    if (err != 0 || sy > 0)
                    {
                        originX += sx;
                        err -= dy;
                    }
                }

                originY += sy;
                err += dx;

                if (originX >= 0 && originY >= 0 && originX < maxI && originY < maxJ)
                    valueGrid[originX, originY] = color;
            }
        }
    }

    public byte GetCell(int x, int y)
    {
        return valueGrid[x, y];
    }

    public void FloodFill(int x, int y, byte newColor)
    {
        // These paired lists act as a queue: i walks forward while FillCell appends, and the fill
        // ends when no new cells are added.
        List<int> fillFromX = new List<int>();
        List<int> fillFromY = new List<int>();

        fillFromX.Add(x);
        fillFromY.Add(y);

        // x and y must lie inside the grid, or the indexer throws.
        byte baseColor = valueGrid[x, y];
        // Without this return, recolored cells would still match baseColor and be queued again
        // endlessly.
        if (baseColor == newColor)
            return;
        valueGrid[x, y] = newColor;

        for (var i = 0; i < fillFromX.Count; i++)
        {
            var targetX = fillFromX[i];
            var targetY = fillFromY[i];

            FillCell(targetX - 1, targetY, baseColor, newColor, fillFromX, fillFromY);
            FillCell(targetX + 1, targetY, baseColor, newColor, fillFromX, fillFromY);
            FillCell(targetX, targetY - 1, baseColor, newColor, fillFromX, fillFromY);
            FillCell(targetX, targetY + 1, baseColor, newColor, fillFromX, fillFromY);
        }
    }

    private void FillCell(int x, int y, byte baseColor, byte newColor, List<int> fillFromX, List<int> fillFromY)
    {
        // ignored if out of bounds, or not the base color, e.g. already filled a nearby
        if (x >= 0 && x < maxI &&
            y >= 0 && y < maxJ &&
            valueGrid[x, y] == baseColor)
        {
            // The cell is recolored before it is queued, so each cell enters the queue at most
            // once.
            valueGrid[x, y] = newColor;
            fillFromX.Add(x);
            fillFromY.Add(y);
        }
    }

    public bool IsAreaEmpty(int originX, int originY, int width, int height)
    {
        // The scan runs from the far corner back to the origin and has no bounds check, so the
        // rectangle must fit in the grid. A width or height of zero returns true.
        int sourceX = originX + width - 1;
        var targetY = originY + height - 1;
        var targetX = sourceX;
        var beginX = originX;
        var beginY = originY;
        while (targetY >= beginY)
        {
            while (targetX >= beginX)
            {
                if (valueGrid[targetX, targetY] != 0)
                    return false;
                targetX--;
            }
            targetY--;
            targetX = sourceX;
        }

        return true;
    }

    public void RenderAscii()
    {
        var consoleText = new StringBuilder(maxI);
        for (int y = 0; y < maxJ; y++)
        {
            consoleText.Clear();
            for (int x = 0; x < maxI; x++)
            {
                char symbol;
                var value = valueGrid[x, y];
                // Values 1 to 199 show as '*' and 200 to 255 as '@'.
                if (value == 0)
                    symbol = '.';
                else if (value < 200)
                    symbol = '*';
                else
                    symbol = '@';
                consoleText.Append(symbol);
            }
        }
    }
}
