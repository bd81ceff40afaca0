/*
 * Composite key made of a tile, a generation and an options value. Two keys are equal only when
 * all three match, and the hash XORs the tile hash, the options hash rotated 16 bits, and the
 * generation.
 */
using System;

internal class GridKey<TOptions> : IEquatable<GridKey<TOptions>> where TOptions : IEquatable<TOptions>
{
	public TileKey Grid { get; private set; }

	public int Generation { get; private set; }

	public TOptions Options { get; private set; }

	public GridKey(TileKey grid, int generation, TOptions options)
	{
		Grid = grid;
		Generation = generation;
		Options = options;
	}

	public bool Equals(GridKey<TOptions> other)
	{
		if (other == null || other.Grid != Grid || other.Generation != Generation)
		{
			return false;
		}

		return other.Options.Equals(Options);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as GridKey<TOptions>);
	}

	public override int GetHashCode()
	{
		int gridHash = Grid.GetHashCode();
		int optionsHash = Options.GetHashCode();
		int generation = Generation;
		// Rotating the options hash stops it from cancelling out the tile hash when the two hashes
		// happen to be equal.
		return gridHash ^ RotateLeft(optionsHash, 16) ^ generation;
	}

	private static int RotateLeft(int value, int shift)
	{
		return value << shift | value >> 32 - shift;
	}

	public override string ToString()
	{
		// The placeholders are out of argument order: {2} is Generation and {1} is Options inside
		// literal braces, giving for example "Grid: t, Gen 3, Options: {True}".
		return string.Format("Grid: {0}, Gen {2}, Options: {{{1}}}", new object[]
		{
			Grid,
			Options,
			Generation
		});
	}
}
