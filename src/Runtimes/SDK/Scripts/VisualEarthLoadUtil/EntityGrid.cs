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
		_sortedIds = new Lazy<long[]>(BuildSortedIds);
		Trailer = trailer;
		Blobs = blobs;
		Size = 20L + FeatureRecord.CountOf(entities) + EntityRecord.CountOf(components);
	}

	private long[] BuildSortedIds()
	{
		long[] array = new long[Entities.Count];
		_sortedIndices = new int[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = Entities[i].Id();
			_sortedIndices[i] = i;
		}

		Array.Sort(array, _sortedIndices);
		return array;
	}

	public FeatureRecord FindEntity(long entityId)
	{
		int num = Array.BinarySearch(_sortedIds.Value, entityId);
		if (num >= 0)
		{
			return EntityAt(_sortedIndices[num]);
		}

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
