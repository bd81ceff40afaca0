using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;

using System;
using System.Collections.Generic;

/// <summary>
/// Identifies a renderable tile by its tile ID, location, mesh, layer and labels.
/// </summary>
internal struct TileRenderKey : IEquatable<TileRenderKey>
{
    private readonly TileId id;

    private readonly LatLon location;

    private readonly Vector3D center;

    private readonly TileMesh mesh;

    private readonly TileLayerKey layer;

    private readonly IReadOnlyList<string> labels;

    /// <summary>
    /// Gets the tile ID.
    /// </summary>
    public readonly TileId Id { get => id; }

    /// <summary>
    /// Gets the location.
    /// </summary>
    public readonly LatLon Location { get => location; }

    /// <summary>
    /// Gets the center.
    /// </summary>
    public readonly Vector3D Center { get => center; }

    /// <summary>
    /// Gets the <see cref="TileMesh"/>.
    /// </summary>
    public readonly TileMesh Mesh { get => mesh; }

    /// <summary>
    /// Gets the <see cref="TileLayerKey"/>.
    /// </summary>
    public readonly TileLayerKey Layer { get => layer; }

    /// <summary>
    /// Gets the labels.
    /// </summary>
    public readonly IReadOnlyList<string> Labels { get => labels; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TileRenderKey"/> struct.
    /// </summary>
    /// <param name="id">The tile ID.</param>
    /// <param name="location">The location.</param>
    /// <param name="center">The center.</param>
    /// <param name="mesh">The mesh.</param>
    /// <param name="layer">The layer.</param>
    /// <param name="labels">The labels.</param>
    public TileRenderKey(
        TileId id,
        LatLon location,
        Vector3D center,
        TileMesh mesh,
        TileLayerKey layer,
        IReadOnlyList<string> labels)
    {
        this.id = id;
        this.location = location;
        this.center = center;
        this.mesh = mesh;
        this.layer = layer;
        this.labels = labels;
    }

    /// <inheritdoc/>
    public bool Equals(TileRenderKey other)
    {
        // Labels are compared by content, while Mesh and Layer follow their own mostly
        // reference-based equality.
        return Id == other.Id
            && Location == other.Location
            && Center == other.Center
            && Mesh == other.Mesh
            && Layer == other.Layer
            && SequenceEqual(Labels, other.Labels);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Labels are left out of the hash. This stays consistent, since equal keys still hash
        // alike, but keys that differ only in labels land in the same bucket.
        return (((((((unchecked(787163522 * -1521134295) + Id.GetHashCode()) * -1521134295) + Location.GetHashCode()) * -1521134295) + Center.GetHashCode()) * -1521134295) + Mesh.GetHashCode()) * -1521134295 + Layer.GetHashCode();
    }

    /// <summary>
    /// Determines whether specified <see cref="TileRenderKey"/> are equal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are equal; false otherwise.</returns>
    public static bool operator ==(TileRenderKey a, TileRenderKey b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Determines whether specified <see cref="TileRenderKey"/> are unequal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are unequal; false otherwise.</returns>
    public static bool operator !=(TileRenderKey a, TileRenderKey b)
    {
        return !(a == b);
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        if (obj is TileRenderKey other)
        {
            return Equals(other);
        }

        return false;
    }

    /// <summary>
    /// The comparison is ordinal, case-sensitive and order-sensitive. Two nulls, or two empty
    /// lists, are equal. A null list is never equal to a non-null one.
    /// </summary>
    private static bool SequenceEqual(IReadOnlyList<string> a, IReadOnlyList<string> b)
    {
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }

        if (a == null || b == null)
        {
            return false;
        }

        if (a.Count != b.Count)
        {
            return false;
        }

        for (int i = 0; i < a.Count; i++)
        {
            if (!a[i].Equals(b[i], StringComparison.Ordinal))
            {
                return false;
            }
        }

        return true;
    }
}
