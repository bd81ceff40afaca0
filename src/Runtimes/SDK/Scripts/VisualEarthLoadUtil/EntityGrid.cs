/*
 * Holds one grid's entities and components under a GridKey, and takes equality, hash and text from
 * that key alone. Looking up an entity by id builds, on first use, a sorted id array and a
 * matching index array, then binary-searches it.
 */
using System;
using System.Collections.Generic;

internal class EntityGrid : IEquatable<EntityGrid>
{
	private static readonly IList<EntityRecord> EmptyComponents = new List<EntityRecord>(0);

	private static readonly IList<FeatureRecord> EmptyEntities = new List<FeatureRecord>(0);

	private Lazy<long[]> _sortedIds;

	private int[] _sortedIndices;

	public GridKey<Flag> GridKey { get; private set; }

	public IList<FeatureRecord> Entities { get; private set; }

	public IList<EntityRecord> Components { get; private set; }

	public PlaceDirectory Header { get; private set; }

	public byte[] Trailer { get; private set; }

	public IList<BlobEntry> Blobs { get; private set; }

	public long Size { get; private set; }

	public EntityGrid(GridKey<Flag> gridKey, PlaceDirectory header, IList<FeatureRecord> entities, IList<EntityRecord> components, byte[] trailer = null, IList<BlobEntry> blobs = null)
	{
		GridKey = gridKey ?? throw new ArgumentNullException("gridKey");
		Header = header;
		Entities = entities ?? EmptyEntities;
		Components = components ?? EmptyComponents;
		// Sorting is deferred until the first FindEntity. BuildSortedIds fills _sortedIndices as a
		// side effect, so _sortedIndices may only be read after _sortedIds.Value.
		_sortedIds = new Lazy<long[]>(BuildSortedIds);
		Trailer = trailer;
		Blobs = blobs;
		// Size is computed from the constructor arguments as given, not from the empty lists put
		// in place of null.
		Size = 20L + FeatureRecord.CountOf(entities) + EntityRecord.CountOf(components);
	}

	private long[] BuildSortedIds()
	{
		long[] ids = new long[Entities.Count];
		_sortedIndices = new int[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			ids[i] = Entities[i].Id();
			_sortedIndices[i] = i;
		}

		// Sorts the ids and moves the indices along with them: ids 30, 10, 20 become 10, 20, 30
		// with indices 1, 2, 0, so sorted position 0 maps back to Entities[1].
		Array.Sort(ids, _sortedIndices);
		return ids;
	}

	public FeatureRecord FindEntity(long entityId)
	{
		int position = Array.BinarySearch(_sortedIds.Value, entityId);
		if (position >= 0)
		{
			return EntityAt(_sortedIndices[position]);
		}

		// An unknown id throws instead of returning null; EntityAt returns null only for an index
		// outside the list.
		throw new ArgumentException(string.Format("Entity {0} not found. Entities array length: {1}", entityId, _sortedIds.Value.Length), "entityId");
	}

	public FeatureRecord EntityAt(int index)
	{
		if (index < 0 || index >= Entities.Count)
		{
			return null;
		}

		return Entities[index];
	}

	public override bool Equals(object obj)
	{
		EntityGrid other = obj as EntityGrid;
		return other != null && Equals(other);
	}

	public bool Equals(EntityGrid other)
	{
		return other != null && GridKey.Equals(other.GridKey);
	}

	public override int GetHashCode()
	{
		return GridKey.GetHashCode();
	}

	public override string ToString()
	{
		return string.Format("(GridKey={0})", GridKey);
	}
}
