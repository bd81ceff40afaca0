/*
 * Groups five stopwatches and seven counters for the read, decode, parse and write stages. Only
 * DecodeCount and ParseCount can be set from outside; within this class the other counters change
 * only in Reset2. Reset2 stops every watch and zeroes it along with all counters.
 */
using System.Diagnostics;

internal class PerfCounters
{
	public Stopwatch ReadWatch { get; } = new Stopwatch();

	public Stopwatch DecodeWatch { get; } = new Stopwatch();

	public Stopwatch ParseWatch { get; } = new Stopwatch();

	public Stopwatch WriteWatch { get; } = new Stopwatch();

	public Stopwatch TotalWatch { get; } = new Stopwatch();

	public int ReadCount { get; private set; }

	public int DecodeCount { get; set; }

	public int ParseCount { get; set; }

	public int WriteCount { get; private set; }

	public int ErrorCount { get; private set; }

	public int SkipCount { get; private set; }

	public int RetryCount { get; private set; }

	public void Reset2()
	{
		DecodeWatch.Reset();
		ReadWatch.Reset();
		ParseWatch.Reset();
		WriteWatch.Reset();
		TotalWatch.Reset();
		ReadCount = 0;
		DecodeCount = 0;
		ParseCount = 0;
		WriteCount = 0;
		ErrorCount = 0;
		SkipCount = 0;
		RetryCount = 0;
	}

}
