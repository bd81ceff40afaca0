using Microsoft.Geospatial;

using System;
using System.Collections.Generic;

/// <summary>
/// Mesh data of a tile.
/// </summary>
internal struct TileMesh : IEquatable<TileMesh>
{
    private readonly TileId id;

    /// <summary>
    /// Only the array and list references are immutable. Their contents can change, but that does
    /// not affect equality or hashing, which depend only on the references.
    /// </summary>
    private readonly Vector3F[] vertices;

    private readonly Vector2F[] triangles;

    private readonly List<int> indices;

    /// <summary>
    /// Gets the tile ID.
    /// </summary>
    public readonly TileId Id { get => id; }

    /// <summary>
    /// Gets the vertices.
    /// </summary>
    public readonly Vector3F[] Vertices { get => vertices; }

    /// <summary>
    /// Gets the triangles.
    /// </summary>
    public readonly Vector2F[] Triangles { get => triangles; }

    /// <summary>
    /// Gets the indices.
    /// </summary>
    public readonly List<int> Indices { get => indices; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TileMesh"/> struct.
    /// </summary>
    /// <param name="id">The tile ID.</param>
    /// <param name="vertices">The vertices.</param>
    /// <param name="triangles">The triangles.</param>
    /// <param name="meshIndices">The indices.</param>
    public TileMesh(TileId id, Vector3F[] vertices, Vector2F[] triangles, List<int> meshIndices)
    {
        // Only the index list is required. Vertices and triangles may be null.
        if (meshIndices == null)
        {
            throw new ArgumentNullException(nameof(meshIndices));
        }

        this.id = id;
        this.vertices = vertices;
        this.triangles = triangles;
        this.indices = meshIndices;
    }

    /// <inheritdoc/>
    public bool Equals(TileMesh other)
    {
        // Array == compares references, not elements. Meshes built from separately allocated but
        // identical arrays are unequal.
        return Id == other.Id
            && Vertices == other.Vertices
            && Triangles == other.Triangles
            && object.ReferenceEquals(Indices, other.Indices);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Arrays and List<int> use reference-based hash codes here, matching the reference
        // comparison in Equals.
        return (((unchecked(-128864852 * -1521134295) + Id.GetHashCode()) * -1521134295 + EqualityComparer<Vector3F[]>.Default.GetHashCode(Vertices)) * -1521134295 + EqualityComparer<Vector2F[]>.Default.GetHashCode(Triangles)) * -1521134295 + EqualityComparer<List<int>>.Default.GetHashCode(Indices);
    }

    /// <summary>
    /// Determines whether specified <see cref="TileMesh"/> are equal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are equal; false otherwise.</returns>
    public static bool operator ==(TileMesh a, TileMesh b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Determines whether specified <see cref="TileMesh"/> are unequal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are unequal; false otherwise.</returns>
    public static bool operator !=(TileMesh a, TileMesh b)
    {
        return !(a == b);
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        if (obj is TileMesh other)
        {
            return Equals(other);
        }

        return false;
    }
}
