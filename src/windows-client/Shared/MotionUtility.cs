/*
 * Handles axis-aligned 3D bounds. BoundingBox is an immutable min/max pair that answers
 * containment, overlap, center, distance and surface-area queries. BoundsBuilder collects points
 * and boxes into mutable min/max fields and turns them into a BoundingBox once something has been
 * added. The builder starts with inverted extremes, so the first point it receives sets both
 * corners. ToBox must only be called after at least one add, or it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Geospatial.VectorMath;


struct BoundingBox : IEquatable<BoundingBox>
{
  private readonly Vector3F min;
  private readonly Vector3F max;
  public Vector3F Min => this.min;
  public Vector3F Max => this.max;

  /// <summary>
  /// Ties go to the later axis: a size of (2,2,1) gives Y, because X must be strictly larger than
  /// both others, and a cube gives Z.
  /// </summary>
  public Axis LongestAxis
  {
    get
    {
      Vector3F size = this.Max - this.Min;
      if (size.X > size.Y && size.X > size.Z)
      {
        return Axis.X;
      }
      if (size.Y > size.Z)
      {
        return Axis.Y;
      }
      return Axis.Z;
    }
  }

  public BoundingBox(Vector3F a)
  {
    this.min = a;
    this.max = a;
  }

  /// <summary>
  /// Each axis is sorted on its own, so any two opposite corners work: (1,5,0) and (3,2,4) give Min
  /// (1,2,0) and Max (3,5,4).
  /// </summary>
  public BoundingBox(Vector3F a, Vector3F b)
  {
    this.min = new Vector3F(
      Math.Min(a.X, b.X),
      Math.Min(a.Y, b.Y),
      Math.Min(a.Z, b.Z));

    this.max = new Vector3F(
      Math.Max(a.X, b.X),
      Math.Max(a.Y, b.Y),
      Math.Max(a.Z, b.Z));
  }


  /// <summary>
  /// Arguments given in the wrong order are swapped per axis, so Min &lt;= Max holds on every axis.
  /// </summary>
  public BoundingBox(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
  {
    this.min = new Vector3F(
      Math.Min(minX, maxX),
      Math.Min(minY, maxY),
      Math.Min(minZ, maxZ));

    this.max = new Vector3F(
      Math.Max(minX, maxX),
      Math.Max(minY, maxY),
      Math.Max(minZ, maxZ));
  }

  public static bool operator ==(BoundingBox a, BoundingBox b)
  {
    return a.Min == b.Min && a.Max == b.Max;
  }

  public static bool operator !=(BoundingBox a, BoundingBox b)
  {
    return a.Min != b.Min || a.Max != b.Max;
  }

  // Check if the point is contained in the box
  public bool ContainsPoint(Vector3F a)
  {
    // The bounds are inclusive, so a point lying on a face counts as inside.
    return a.X >= this.Min.X && a.X <= this.Max.X
      && a.Y >= this.Min.Y && a.Y <= this.Max.Y
      && a.Z >= this.Min.Z && a.Z <= this.Max.Z;
  }
  
  // Check if box b is contained in the box
  public bool ContainsBox(BoundingBox b)
  {
    return this.Min.X <= b.Min.X && this.Max.X >= b.Max.X
      && this.Min.Y <= b.Min.Y && this.Max.Y >= b.Max.Y
      && this.Min.Z <= b.Min.Z && this.Max.Z >= b.Max.Z;
  }

  // Check if the boxes intersect
  public bool Intersects(BoundingBox b)
  {
    // The comparisons are strict, so boxes that only share a face or an edge do not intersect.
    return this.Min.X < b.Max.X && this.Max.X > b.Min.X
      && this.Min.Y < b.Max.Y && this.Max.Y > b.Min.Y
      && this.Min.Z < b.Max.Z && this.Max.Z > b.Min.Z;
  }

  public Vector3D Center()
  {
    return new Vector3D(
      (this.Min.X + this.Max.X) / 2.0,
      (this.Min.Y + this.Max.Y) / 2.0,
      (this.Min.Z + this.Max.Z) / 2.0);
  }

  public float DistanceSquaredTo(Vector3F p)
  {
    // The center is recomputed in float as Min plus half the extent, instead of calling Center,
    // which returns double.
    Vector3F center = new Vector3F(
      this.Min.X + (this.Max.X - this.Min.X) / 2f,
      this.Min.Y + (this.Max.Y - this.Min.Y) / 2f,
      this.Min.Z + (this.Max.Z - this.Min.Z) / 2f);
    return Vector3F.DistanceSquaredByRef(ref center, ref p);
  }

  public float DistanceTo(Vector3F p)
  {
    Vector3F center = new Vector3F(
      this.Min.X + (this.Max.X - this.Min.X) / 2f,
      this.Min.Y + (this.Max.Y - this.Min.Y) / 2f,
      this.Min.Z + (this.Max.Z - this.Min.Z) / 2f);
    return Vector3F.DistanceByRef(ref center, ref p);
  }

  public float SurfaceArea()
  {
    Vector3F size = this.Max - this.Min;
    // A size of (1,2,3) gives 2*(2+3+6) = 22.
    return (2.0f * ((size.X*size.Y) + (size.X*size.Z) + (size.Y*size.Z)));
  }

  [Obsolete("A box whose minimum and maximums are zero may be the extents of a 0,0,0 point and not actually empty.")]
  public bool IsAtOrigin()
  {
    return this.Max.Equals(Vector3F.Unset) && this.Min.Equals(Vector3F.Unset);
  } 

  public override int GetHashCode()
  {
    // Equal boxes get equal hashes, because the hash uses the same two fields that == compares.
    return this.Min.GetHashCode() ^ this.Max.GetHashCode();
  }

  public override bool Equals(object obj)
  {
    if (obj is BoundingBox)
    {
      BoundingBox other = (BoundingBox)obj;
      return this == other;
    }
    return false;
  }

  public bool Equals(BoundingBox other)
  {
    return this == other;
  }

  public override String ToString()
  {
    return String.Format("{{Min={0},Max={1}}}", this.Min, this.Max);
  }

}

class BoundsBuilder
{  
  /// <summary>
  /// Both corners start inverted, so IsEmpty stays true until the first point arrives and that
  /// point overwrites both corners.
  /// </summary>
  Vector3F min = Vector3F.MaxValue;
  Vector3F max = Vector3F.MinValue;


  public BoundsBuilder()
  {}

  public BoundsBuilder(IEnumerable<Vector3F> points)
  {
    AddPoints(points);
  }

  public BoundsBuilder(IEnumerable<BoundingBox> boxes)
  {
    AddBoxes(boxes);
  }

  public BoundsBuilder(BoundingBox box)
  {
    AddBox(box);
  }

  public Vector3F Min => this.min;

  public Vector3F Max => this.max;

  // Returns true if nothing has been added, e.g. min == Vector3F.MaxValue and max == Vector3F.MinValue.
  // An empty builder cannot be converted to a BoundingBox, see ToBox.
  public bool IsEmpty => min.X > max.X || min.Y > max.Y || min.Z > max.Z;

  // Expand this box to contain the given point
  public void AddPoint(Vector3F p)
  {
    // These are separate ifs, not else-if, because on the first point the max test and the min
    // test normally both succeed for each axis.
    if (p.X > max.X) { max.X = p.X; }
    if (p.X < min.X) { min.X = p.X; }
    if (p.Y > max.Y) { max.Y = p.Y; }
    if (p.Y < min.Y) { min.Y = p.Y; }
    if (p.Z > max.Z) { max.Z = p.Z; }
    if (p.Z < min.Z) { min.Z = p.Z; }
  }

  public void AddCoordinates(float x, float y, float z)
  {
    if (x > max.X) { max.X = x; }
    if (x < min.X) { min.X = x; }
    if (y > max.Y) { max.Y = y; }
    if (y < min.Y) { min.Y = y; }
    if (z > max.Z) { max.Z = z; }
    if (z < min.Z) { min.Z = z; }
  }

  // Expand this box to contain the given points
  public void AddPoints(IEnumerable<Vector3F> points)
  {
    if (points == null)
    {
      throw new ArgumentNullException("points");
    }

    foreach(Vector3F p in points)
    {
      AddPoint(p);
    }
  }

  // Expand this box to contain the given boxes
  public void AddBoxes(IEnumerable<BoundingBox> boxes)
  {
    if (boxes == null)
    {
      throw new ArgumentNullException("boxes");
    }

    foreach(BoundingBox b in boxes)
    {
      AddBox(b);
    }
  }

  // Expand this box to contain the given box
  public void AddBox(BoundingBox b)
  {
    // Adding the two corners is enough, because every other point of the box lies between them.
    AddPoint(b.Min);
    AddPoint(b.Max);
  }

  // Expand this box along 3D
  public void InflateUniform(float expansion)
  {
    // A negative expansion shrinks the box and can make IsEmpty true, after which ToBox throws.
    min -= expansion;
    max += expansion;
  }

  // Expand this box along 3D
  public void InflateBy(Vector3F expansion)
  {
    min -= expansion;
    max += expansion;
  }

  public BoundingBox ToBox()
  {
    // This check comes first because the BoundingBox constructor would silently swap an inverted
    // min/max into a box that looks valid.
    if (IsEmpty)
    {
      throw new InvalidOperationException("Cannot create an empty box");
    }
    return new BoundingBox(min, max);
  }

  public override String ToString()
  {
    return String.Format("{{Min={0},Max={1}}}", min, max);
  }

}
