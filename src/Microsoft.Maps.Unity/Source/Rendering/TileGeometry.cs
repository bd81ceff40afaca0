/*
 * Holds a tile's vertex array, its UV and triangle index lists, and its detail level. The
 * constructor stores the given references without copying them, so later edits to those lists show
 * through the getters.
 */
using System.Collections.Generic;
using UnityEngine;

internal struct TileGeometry : System.IEquatable<TileGeometry>
{
    private readonly Vector3[] vertices;
    private readonly List<Vector3> uvs;
    private readonly List<int> triangles;
    private readonly int detailLevel;

    public readonly Vector3[] Vertices => vertices;
    public readonly List<Vector3> Uvs => uvs;
    public readonly List<int> Triangles => triangles;
    public readonly int DetailLevel => detailLevel;

    public TileGeometry(Vector3[] vertices, List<Vector3> uvs, List<int> triangles, int detailLevel)
    {
        this.vertices = vertices;
        this.uvs = uvs;
        this.triangles = triangles;
        this.detailLevel = detailLevel;
    }

    public static bool operator==(TileGeometry a, TileGeometry b)
    {
        return a.Equals(b);
    }

    public static bool operator!=(TileGeometry a, TileGeometry b)
    {
        return !a.Equals(b);
    }

    public bool Equals(TileGeometry o)
    {
        // Equality compares each collection by reference, plus the detail level. Two geometries
        // with identical contents held in different lists compare unequal.
        return (o.vertices == vertices) && (o.uvs == uvs) && (o.triangles == triangles) && (o.detailLevel == detailLevel);
    }

    public override bool Equals(object obj)
    {
        if (obj is TileGeometry o)
        {
            return Equals(o);
        }
        return false;
    }

    public override int GetHashCode()
        => base.GetHashCode();

    public override string ToString()
        => base.ToString();
}
