/*
 * Pairs a stream position with a byte payload. Equality, hashing, == and != look only at Position,
 * so entries at the same position count as equal even when their payloads differ, and a HashSet
 * keeps only the first of them.
 */
using System;

internal struct BlobEntry : IEquatable<BlobEntry>
{
	public long Position { get; }

	public byte[] Payload { get; }

	public BlobEntry(long position, byte[] payload)
	{
		Position = position;
		Payload = payload;
	}

	public bool Equals(BlobEntry other)
	{
		return Position == other.Position;
	}

	public override bool Equals(object obj)
	{
		if (obj is BlobEntry)
		{
			BlobEntry other = (BlobEntry)obj;
			return Equals(other);
		}

		return false;
	}

	public override int GetHashCode()
	{
		return Position.GetHashCode();
	}

	public static bool operator ==(BlobEntry left, BlobEntry right)
	{
		return left.Position == right.Position;
	}

	public static bool operator !=(BlobEntry left, BlobEntry right)
	{
		return left.Position != right.Position;
	}
}
