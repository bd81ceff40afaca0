using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Finds a large rectangle of one of the given sizes that fits inside a polygon,
/// testing the polygon's main edge orientations on a raster grid.
/// </summary>
internal static class LabelLayout
{
  private const float areaBonus = 0.1f;
  private const float preferSquare = 0.25f;
  private const float lineBonus = 5;
  private const float lineMax = 0.8f;
  private const int gridMinIndex = 1;
  private const int gridMaxIndex = 60;

  public static OrientedRectangle? FindPlacement(IList<Vector2D> polygon, float[] widths, float[] heights, out int bestIndex)
  {
    return FindOrientedBoundingRectInternal(polygon, widths, heights, PossibleAngles(polygon), squareness: true, out bestIndex);
  }

  public static BoundingBox2D? FindFixedRect(IList<Vector2D> polygon, float[] widths, float[] heights, out int bestIndex)
  {
    var rect = FindOrientedBoundingRectInternal(polygon, widths, heights, new[] { new AngleMagnitude(0, 1) }, squareness: false, bestIndex: out bestIndex);

    if(!rect.HasValue)
    {
      // No rectangle is found.
      return null;
    }
    else
    {
      // The only angle tried is 0
      if (rect.Value.GetAngle() != 0)
      {
        throw new InvalidOperationException();
      }

      Vector2D c = rect.Value.GetCenter();
      Vector2D s = rect.Value.GetSize();

      double xMin = c.X - s.X / 2.0;
      double yMin = c.Y - s.Y / 2.0;
      double xMax = c.X + s.X / 2.0;
      double yMax = c.Y + s.Y / 2.0;

      return new BoundingBox2D(xMin, yMin, xMax, yMax);
    }
  }

  private static OrientedRectangle? FindOrientedBoundingRectInternal(IList<Vector2D> polygon, float[] widths, float[] heights, IEnumerable<AngleMagnitude> angleCollection, bool squareness, out int bestIndex)
  {
    float bestScore = float.MinValue;
    OrientedRectangle? result = null;
    bestIndex = -1;

    // Used to rasterize the polygon, reused for every angle.
    RasterGrid grid = new RasterGrid(62, 62);
    bool first = true;
    double lastAngle = double.NaN;

    foreach (AngleMagnitude cachedAngle in angleCollection)
    {
      bool isGridRenderRequried;
      if (first)
      {
        isGridRenderRequried = false;
        first = false;
      }
      else if (Double.IsNaN(lastAngle))
      {
        isGridRenderRequried = true;
        lastAngle = cachedAngle.Angle;
      }
      else
      {
        isGridRenderRequried = cachedAngle.Angle == lastAngle;
      }

      Render(cachedAngle, isGridRenderRequried, squareness, ref bestScore, ref result, ref bestIndex, polygon, widths, heights, grid);
    }

    return result;
  }

  /// <summary>
  /// Find all angles to render the polygon
  /// </summary>
  private static List<AngleMagnitude> PossibleAngles(IList<Vector2D> polygon)
  {
    List<AngleMagnitude> angles = new List<AngleMagnitude>(polygon.Count);
    angles.Add(new AngleMagnitude(0, double.MaxValue / 2)); // 0 rotation initial condition

    for (int i = 0; i < polygon.Count; i++)
    {
      Vector2D p1 = polygon[i];
      Vector2D p2 = polygon[(i + 1) % polygon.Count];

      // This value will be between -Pi and Pi radians
      double angle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);

      // Our angle ranges between -Pi/4 and Pi/4
      if (angle > Math.PI / 2)
      {
        angle -= Math.PI;
      }
      else if (angle < -Math.PI / 2)
      {
        angle += Math.PI;
      }

      if (angle > Math.PI / 4)
      {
        angle -= Math.PI / 2;
      }
      else if (angle < -Math.PI / 4)
      {
        angle += Math.PI / 2;
      }

      // Reverse the angle for rotation
      angle = -angle;

      // Round to the nearest 1/1000th because floating point precision can mess up Distinct()
      angle = Math.Round(angle, 3);

      AngleMagnitude curr = new AngleMagnitude(angle, (p2 - p1).Length());
      angles.Add(curr);
    }

    // Longest edges first
    angles.Sort();

    if (angles.Count > 2)
    {
      // Removes duplicate angles.
      angles = angles.Distinct().ToList();

      // Drops the angles whose edges are shorter than half of the second longest one
      double minAngle = angles[1].Magnitude / 2;
      angles.RemoveAll(a => a.Magnitude < minAngle);
    }

    return angles;
  }

  /// <summary>
  /// [Helper] Grows a rectangle from the given corner by height, derives its width from the ratio
  /// and keeps the best scoring one that fits into free grid cells.
  /// </summary>
  /// <param name="a">Center used to reward rectangles near the middle of the polygon</param>
  /// <param name="i">Index of the size being tested</param>
  /// <param name="blockCount">Ratio between height and width</param>
  /// <param name="start">Horizontal grid index of the corner</param>
  /// <param name="length">Free width to the right of the corner</param>
  /// <param name="end">Vertical grid index of the corner</param>
  /// <param name="depth">Free height below the corner</param>
  private static void BestBonusHorizontalTopLeft(
    float[] heights,
    RasterGrid grid,
    ref float bestScore,
    ref int bestStartIndex,
    ref int bestEndIndex,
    ref int bestLength,
    ref int bestHeight,
    ref int bestIndex,
    ref bool firstTopLeft,
    float a,
    int i,
    float blockCount,
    int start,
    int length,
    int end,
    int depth,
    ref int limitWidth,
    ref int limitHeight)
  {
    for (int j = 1; j <= depth; j++)
    {
      float pieces = j / blockCount;
      int width = (int)Math.Ceiling(pieces);
      if (width > length)
      {
        break;
      }

      float dist = a - (start + width / 2.0f);
      float rank = Math.Max(0, lineBonus - Math.Abs(dist));
      rank /= lineBonus;
      float bonus = 1 + (rank * preferSquare);
      bonus *= lineMax;
      float innerValue = (pieces * j * bonus) / heights[i];
      if (innerValue <= bestScore)
      {
        continue;
      }
      else
      {
        if (!RegisterNonBlockPixel(grid, start, end, width, j, ref limitWidth, ref limitHeight))
        {
          break;
        }
      }

      bestScore = innerValue;
      bestIndex = i;
      bestStartIndex = start;
      bestEndIndex = end;
      bestLength = width;
      bestHeight = j;
      firstTopLeft = true;
    }
  }


  /// <summary>
  /// [Helper] Grows a rectangle from the given corner by width, derives its height from the ratio
  /// and keeps the best scoring one that fits into free grid cells.
  /// </summary>
  /// <param name="a">Center used to reward rectangles near the middle of the polygon</param>
  /// <param name="i">Index of the size being tested</param>
  /// <param name="blockCount">Ratio between width and height</param>
  /// <param name="start">Horizontal grid index of the corner</param>
  /// <param name="length">Free width to the right of the corner</param>
  /// <param name="end">Vertical grid index of the corner</param>
  /// <param name="depth">Free height below the corner</param>
  private static void BestBonusVerticalTopLeft(
    float[] heights,
    RasterGrid grid,
    ref float bestScore,
    ref int bestStartIndex,
    ref int bestEndIndex,
    ref int bestLength,
    ref int bestHeight,
    ref int bestIndex,
    ref bool firstTopLeft,
    float a,
    int i,
    float blockCount,
    int start,
    int length,
    int end,
    int depth,
    ref int limitWidth,
    ref int limitHeight)
  {
    for (int j = 1; j <= length; j++)
    {
      float pieces = j / blockCount;
      int height = (int)Math.Ceiling(pieces);
      if (height > depth)
      {
        break;
      }

      float dist = a - (end + height / 2.0f);
      float rank = Math.Max(0, lineBonus - Math.Abs(dist));
      rank /= lineBonus;
      float bonus = 1 + (rank * preferSquare);
      float w = (j * pieces * bonus) / heights[i];
      if (w <= bestScore)
      {
        continue;
      }
      else
      {
        if (!RegisterNonBlockPixel(grid, start, end, j, height, ref limitWidth, ref limitHeight))
        {
          break;
        }
      }

      bestScore = w;
      bestIndex = i;
      bestStartIndex = start;
      bestEndIndex = end;
      bestLength = j;
      bestHeight = height;
      firstTopLeft = false;
    }
  }

  /// <summary>
  /// Checks if the part of the block that was not checked by a previous call is free
  /// and remembers the block size for the next call.
  /// </summary>
  /// <returns>False if the new part of the block is not free</returns>
  private static bool RegisterNonBlockPixel(RasterGrid grid, int x, int y, int width, int height, ref int limitWidth, ref int limitHeight)
  {
    if (limitWidth == width || limitWidth == 0)
    {
      // Same width as before: only the rows below the previous block need checking
      if (!grid.IsAreaEmpty(x, y + limitHeight, width, height - limitHeight))
      {
        return false;
      }
    }
    else if (limitHeight == height)
    {
      // Same height as before: only the columns right of the previous block need checking
      if (!grid.IsAreaEmpty(x + limitWidth, y, width - limitWidth, height))
      {
        return false;
      }
    }
    else
    {
      // The block grew in both directions
      if (!grid.IsAreaEmpty(x, y + limitHeight, limitWidth, height - limitHeight))
      {
        return false;
      }

      if (!grid.IsAreaEmpty(x + limitWidth, y, width - limitWidth, height))
      {
        return false;
      }
    }

    limitWidth = width;
    limitHeight = height;
    return true;
  }

  private static void Render(AngleMagnitude angle, bool regenGrid, bool squareness, ref float bestScore, ref OrientedRectangle? bestRect, ref int bestIndex, IList<Vector2D> points, float[] widths, float[] heights, RasterGrid grid)
  {
    Vector2D[] rotatedPoints = new Vector2D[points.Count];

    // Setup bounding box
    Vector2D min = new Vector2D(double.MaxValue, double.MaxValue);
    Vector2D max = new Vector2D(double.MinValue, double.MinValue);

    // Rotate all points
    var rotation = Matrix2D.Rotation(angle.Angle);
    for (int index = 0; index < rotatedPoints.Length; index++)
    {
      Vector2D point = points[index];

      if (angle.Angle != 0)
      {
        point = rotation * point;
      }

      if (point.X < min.X)
      {
        min.X = point.X;
      }

      if (point.X > max.X)
      {
        max.X = point.X;
      }

      if (point.Y < min.Y)
      {
        min.Y = point.Y;
      }

      if (point.Y > max.Y)
      {
        max.Y = point.Y;
      }

      rotatedPoints[index] = point;
    }

    double w = max.X - min.X;
    double h = max.Y - min.Y;
    double xScalar = (gridMaxIndex - gridMinIndex) / w;
    double yScalar = (gridMaxIndex - gridMinIndex) / h;

    // Ratio between the horizontal and vertical scale
    float ratioOriginal = (float)(xScalar / yScalar);

    for (int index = 0; index < rotatedPoints.Length; index++)
    {
      // Project the points onto the grid
      rotatedPoints[index].X = ((rotatedPoints[index].X - min.X) * xScalar) + gridMinIndex;
      rotatedPoints[index].Y = ((rotatedPoints[index].Y - min.Y) * yScalar) + gridMinIndex;
    }

    // Render lines between the projected points and mark the outside
    grid.Clear();
    for (int i = 0; i < rotatedPoints.Length; i++)
    {
      Vector2D p1 = rotatedPoints[i];
      Vector2D p2 = rotatedPoints[(i + 1) % rotatedPoints.Length];
      grid.DrawLine((int)Math.Round(p1.X), (int)Math.Round(p1.Y), (int)Math.Round(p2.X), (int)Math.Round(p2.Y), 128);
    }
    grid.FloodFill(0, 0, 250);

    float limitScoreOuter = 0;
    int bestStart = 0;
    int bestEnd = 0;
    int bestLength = 0;
    int bestHeight = 0;
    int candidateIndex = 0;
    bool isFirstTopLeft = false;

    int minX = 2;
    int maxX = 59;
    int minY = 2;
    int maxY = 59;

    // Find the median free column and row
    float medianX = 30.5f;
    float medianY = medianX;
    int blockCount = 0;
    for (int y = minY; y <= maxY; y++)
    {
      for (int x = minX; x <= maxX; x++)
      {
        if (grid.GetCell(x, y) == 0)
        {
          blockCount++;
        }
      }
    }

    int blockHalf = blockCount / 2;
    blockCount = 0;

    bool found = false;
    for (int y = minY; y <= maxY && !found; y++)
    {
      for (int x = minX; x <= maxX && !found; x++)
      {
        if (grid.GetCell(x, y) == 0)
        {
          blockCount++;
          if (blockCount >= blockHalf)
          {
            medianY = y;
            found = true;
          }
        }
      }
    }

    blockCount = 0;
    found = false;
    for (int x = minX; x <= maxX && !found; x++)
    {
      for (int y = minY; y <= maxY && !found; y++)
      {
        if (grid.GetCell(x, y) == 0)
        {
          blockCount++;
          if (blockCount >= blockHalf)
          {
            medianX = x;
            found = true;
          }
        }
      }
    }

    int step = 4;
    for (int k = 0; k < widths.Length; k++)
    {
      float blockOuter = widths[k];
      float blockMax = blockOuter * ratioOriginal;
      float blockRect = blockOuter / ratioOriginal;

      // Coarse search over the grid
      for (int startIndex = minX; startIndex <= maxX; startIndex += step)
      {
        int endIndex = maxX + 1 - startIndex;
        for (int blockStart = minY; blockStart <= maxY; blockStart += step)
        {
          if (grid.GetCell(startIndex, blockStart) <= 0)
          {
            int blockEnd = maxY + 1 - blockStart;
            int limitWidth = 0;
            int limitHeight = 0;
            BestBonusVerticalTopLeft(heights, grid, ref limitScoreOuter, ref bestStart, ref bestEnd, ref bestLength, ref bestHeight, ref candidateIndex, ref isFirstTopLeft, medianY, k, blockMax, startIndex, endIndex, blockStart, blockEnd, ref limitWidth, ref limitHeight);

            if (squareness)
            {
              limitWidth = 0;
              limitHeight = 0;
              BestBonusHorizontalTopLeft(heights, grid, ref limitScoreOuter, ref bestStart, ref bestEnd, ref bestLength, ref bestHeight, ref candidateIndex, ref isFirstTopLeft, medianX, k, blockRect, startIndex, endIndex, blockStart, blockEnd, ref limitWidth, ref limitHeight);
            }
          }
        }
      }

      // Fine search around the best corner found so far
      int initialWidthInner = Math.Min(maxX, bestStart + step);
      int initialHeightInner = Math.Min(maxY, bestEnd + step);
      for (int innerStart = Math.Max(minX, bestStart - step); innerStart <= initialWidthInner; innerStart++)
      {
        int innerEnd = maxX + 1 - innerStart;
        for (int innerBlockStart = Math.Max(minY, bestEnd - step); innerBlockStart <= initialHeightInner; innerBlockStart++)
        {
          if (grid.GetCell(innerStart, innerBlockStart) <= 0)
          {
            int blockEndInner = maxY + 1 - innerBlockStart;
            int limitWidth = 0;
            int limitHeight = 0;
            BestBonusVerticalTopLeft(heights, grid, ref limitScoreOuter, ref bestStart, ref bestEnd, ref bestLength, ref bestHeight, ref candidateIndex, ref isFirstTopLeft, medianY, k, blockMax, innerStart, innerEnd, innerBlockStart, blockEndInner, ref limitWidth, ref limitHeight);

            if (squareness)
            {
              limitWidth = 0;
              limitHeight = 0;
              BestBonusHorizontalTopLeft(heights, grid, ref limitScoreOuter, ref bestStart, ref bestEnd, ref bestLength, ref bestHeight, ref candidateIndex, ref isFirstTopLeft, medianX, k, blockRect, innerStart, innerEnd, innerBlockStart, blockEndInner, ref limitWidth, ref limitHeight);
            }
          }
        }
      }
    }

    // Center the rectangle in the free space around it
    int leftOffset = 0;
    int rightOffset = 0;
    for (int i = bestStart - 1; i >= minX; i--)
    {
      if (!grid.IsAreaEmpty(i, bestEnd, 1, bestHeight))
      {
        break;
      }

      leftOffset++;
    }

    for (int i = bestStart + bestLength; i <= maxX; i++)
    {
      if (!grid.IsAreaEmpty(i, bestEnd, 1, bestHeight))
      {
        break;
      }

      rightOffset++;
    }

    int dist = (leftOffset + rightOffset) / 2;

    // Found the best start
    bestStart += dist - leftOffset;

    int upOffset = 0;
    int downOffset = 0;
    for (int i = bestEnd - 1; i >= minY; i--)
    {
      if (!grid.IsAreaEmpty(bestStart, i, bestLength, 1))
      {
        break;
      }

      upOffset++;
    }

    for (int i = bestEnd + bestHeight; i <= maxY; i++)
    {
      if (!grid.IsAreaEmpty(bestStart, i, bestLength, 1))
      {
        break;
      }

      downOffset++;
    }

    dist = (upOffset + downOffset) / 2;

    // Found the best end
    bestEnd += dist - upOffset;

    if (angle.Angle == 0)
    {
      limitScoreOuter *= 1.1f;
    }

    if (regenGrid)
    {
      limitScoreOuter *= 1.5f;
    }

    if (limitScoreOuter > bestScore)
    {
      // Generate standing rectangle
      Vector2D topLeft = new Vector2D(bestStart, bestEnd);
      Vector2D topRight = new Vector2D(bestStart + bestLength - 1, bestEnd);
      Vector2D bottomRight = new Vector2D(bestStart + bestLength - 1, bestEnd + bestHeight - 1);
      Vector2D bottomLeft = new Vector2D(bestStart, bestEnd + bestHeight - 1);

      Vector2D[] rect;
      double rotationAmount;

      if (!isFirstTopLeft)
      {
        rect = new[] { topLeft, topRight, bottomRight, bottomLeft };
        rotationAmount = -angle.Angle;
      }
      else
      {
        if (angle.Angle < 0)
        {
          rect = new[] { bottomLeft, topLeft, topRight, bottomRight };
          rotationAmount = (-Math.PI / 2) - angle.Angle;
        }
        else
        {
          rect = new[] { topRight, bottomRight, bottomLeft, topLeft };
          rotationAmount = (Math.PI / 2) - angle.Angle;
        }
      }

      // Map the corners back from the grid
      for (int i = 0; i < rect.Length; i++)
      {
        rect[i].X = ((rect[i].X - gridMinIndex) / xScalar) + min.X;
        rect[i].Y = ((rect[i].Y - gridMinIndex) / yScalar) + min.Y;
      }

      // Average to find the actual center
      Vector2D center = new Vector2D((rect[0].X + rect[2].X) / 2.0, (rect[0].Y + rect[2].Y) / 2.0);
      if (angle.Angle != 0)
      {
        center = rotation.Inverse() * center;
      }

      // Construct the width + height value
      Vector2D size;
      if (!isFirstTopLeft)
      {
        size = new Vector2D(rect[2].X - rect[0].X, rect[2].Y - rect[0].Y);

        if (size.X <= 0.0 || size.Y <= 0.0)
        {
          return;
        }
      }
      else
      {
        size = new Vector2D(Math.Abs(rect[2].Y - rect[0].Y), Math.Abs(rect[2].X - rect[0].X));
      }

      bestScore = limitScoreOuter;
      bestIndex = candidateIndex;
      bestRect = new OrientedRectangle(center, size, rotationAmount);
    }
  }

  private struct AngleMagnitude : IComparable
  {
    public double Angle { get; }

    public double Magnitude { get; }

    public AngleMagnitude(double angle, double magnitude)
    {
      Angle = angle;
      Magnitude = magnitude;
    }

    public int CompareTo(object obj)
    {
      if (!(obj is AngleMagnitude other))
      {
        throw new ArgumentException("Argument is not the same type", nameof(obj));
      }
      return other.Magnitude.CompareTo(Magnitude);
    }

    public override string ToString()
    {
      return $"Angle={Angle},Magnitude={Magnitude}";
    }
  }
}
