using Microsoft.Geospatial;

using System;
using System.Collections.Generic;

/// <summary>
/// Identifies a layer of a tile by its tile ID, style, source and position.
/// </summary>
internal struct TileLayerKey : IEquatable<TileLayerKey>
{
    /// <summary>
    /// The fields are readonly, so a key's hash cannot change while it is stored in a dictionary or
    /// set.
    /// </summary>
    private readonly TileId id;

    private readonly MeshEncoding style;

    private readonly NativeBuffer source;

    private readonly int column;

    private readonly int row;

    private readonly int level;

    /// <summary>
    /// Gets the tile ID.
    /// </summary>
    public readonly TileId Id { get => id; }

    /// <summary>
    /// Gets the style.
    /// </summary>
    public readonly MeshEncoding Style { get => style; }

    /// <summary>
    /// Gets the source.
    /// </summary>
    public readonly NativeBuffer Source { get => source; }

    /// <summary>
    /// Gets the column.
    /// </summary>
    public readonly int Column { get => column; }

    /// <summary>
    /// Gets the row.
    /// </summary>
    public readonly int Row { get => row; }

    /// <summary>
    /// Gets the level.
    /// </summary>
    public readonly int Level { get => level; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TileLayerKey"/> struct.
    /// </summary>
    /// <param name="id">The tile ID.</param>
    /// <param name="style">The style.</param>
    /// <param name="source">The source.</param>
    /// <param name="column">The column.</param>
    /// <param name="row">The row.</param>
    /// <param name="level">The level.</param>
    public TileLayerKey(TileId id, MeshEncoding style, NativeBuffer source, int column, int row, int level)
    {
        this.id = id;
        this.style = style;
        this.source = source;
        this.column = column;
        this.row = row;
        this.level = level;
    }

    /// <inheritdoc/>
    public bool Equals(TileLayerKey other)
    {
        // Source is compared by reference. Two keys over different buffers with identical contents
        // are unequal.
        return Id == other.Id
            && Style == other.Style
            && object.ReferenceEquals(Source, other.Source)
            && Column == other.Column
            && Row == other.Row
            && Level == other.Level;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // The hash folds the fields in the same order as Equals, each step computed as h = h *
        // -1521134295 + fieldHash. Every field hashed here is also compared in Equals, so equal
        // keys always hash alike. A default-constructed key has a null Source, which
        // EqualityComparer hashes without throwing.
        return (((((unchecked(-462082403 * -1521134295) + Id.GetHashCode()) * -1521134295 + Style.GetHashCode()) * -1521134295 + EqualityComparer<NativeBuffer>.Default.GetHashCode(Source)) * -1521134295 + Column.GetHashCode()) * -1521134295 + Row.GetHashCode()) * -1521134295 + Level.GetHashCode();
    }

    /// <summary>
    /// Determines whether specified <see cref="TileLayerKey"/> are equal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are equal; false otherwise.</returns>
    public static bool operator ==(TileLayerKey a, TileLayerKey b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Determines whether specified <see cref="TileLayerKey"/> are unequal.
    /// </summary>
    /// <param name="a">First instance.</param>
    /// <param name="b">Second instance.</param>
    /// <returns>true if the specified instances are unequal; false otherwise.</returns>
    public static bool operator !=(TileLayerKey a, TileLayerKey b)
    {
        return !(a == b);
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        if (obj is TileLayerKey other)
        {
            return Equals(other);
        }

        return false;
    }
}
