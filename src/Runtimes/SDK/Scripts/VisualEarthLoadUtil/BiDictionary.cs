/*
 * Two-way lookup between paired values, filled once from a sequence of tuples and read-only
 * afterwards: one dictionary maps first to second and the other maps second back to first.
 */
using System;
using System.Collections.Generic;

internal class BiDictionary<TFirst, TSecond>
{
	private readonly Dictionary<TFirst, TSecond> _forward;

	private readonly Dictionary<TSecond, TFirst> _reverse;

	public BiDictionary(IEnumerable<Tuple<TFirst, TSecond>> pairs)
	{
		if (pairs == null)
		{
			throw new ArgumentNullException("pairs");
		}

		_forward = new Dictionary<TFirst, TSecond>();
		_reverse = new Dictionary<TSecond, TFirst>();
		// Indexer assignment means a repeated key replaces the earlier value instead of throwing,
		// in each direction separately: pairs (1,a),(1,b) leave forward 1→b while reverse keeps
		// both a→1 and b→1.
		foreach (Tuple<TFirst, TSecond> tuple in pairs)
		{
			_forward[tuple.Item1] = tuple.Item2;
			_reverse[tuple.Item2] = tuple.Item1;
		}
	}

	public bool TryGetForward(TFirst key, out TSecond value)
	{
		return _forward.TryGetValue(key, out value);
	}

	public bool TryGetReverse(TSecond key, out TFirst value)
	{
		return _reverse.TryGetValue(key, out value);
	}
}
