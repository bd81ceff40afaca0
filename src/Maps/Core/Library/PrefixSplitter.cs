/*
 * Packs a list of strings into one char array by letting strings share overlapping text, and
 * returns, for each input index, a Segment giving that string's start and length in the array.
 * SplitSharedPrefixes first groups strings that extend one another in sorted order. It then joins
 * groups where the tail of one, from an uppercase letter on, begins another, and finally lays the
 * groups out end to end. The other two methods compute consecutive ranges from lengths and
 * per-type ordinals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class PrefixSplitter
{
    public void SplitSharedPrefixes(IList<string> list, out IList<Segment> aliases, out char[] chars)
    {
        if (list == null)
        {
            throw new ArgumentNullException("list");
        }

        if (list.Count == 0)
        {
            aliases = new Segment[0];
            chars = new char[0];
            return;
        }

        // Sorting the keys together with a parallel array of their positions keeps each sorted
        // string tied to its original index.
        string[] sortedKeys = list.ToArray();
        int[] sortedValues = Enumerable.Range(0, sortedKeys.Length).ToArray();
        Array.Sort(sortedKeys, sortedValues);

        List<PrefixGroup> sequenceList = new List<PrefixGroup>();
        PrefixGroup sequenceCurrent = null;
        for (int i = 0; i < sortedKeys.Length; ++i)
        {
            if (sortedKeys[i] == null)
            {
                continue;
            }

            // A string that extends the current group's prefix replaces it, so "Road" then
            // "RoadSign" form one group "RoadSign" holding both indices; a duplicate leaves the
            // prefix unchanged.
            if (sequenceCurrent != null && sortedKeys[i].StartsWith(sequenceCurrent.GetPrefix(), StringComparison.Ordinal))
            {
                sequenceCurrent.SetPrefix(sortedKeys[i]);
                sequenceCurrent.GetIndices().Add(sortedValues[i]);
            }
            else
            {
                if (sequenceCurrent != null)
                {
                    sequenceList.Add(sequenceCurrent);
                }

                sequenceCurrent = new PrefixGroup();
                sequenceCurrent.SetPrefix(sortedKeys[i]);
                sequenceCurrent.SetIndices(new List<int> { sortedValues[i] });
            }
        }

        if (sequenceCurrent != null)
        {
            sequenceList.Add(sequenceCurrent);
        }

        int iter = 0;
        while (iter < sequenceList.Count - 1)
        {
            string first = sequenceList[iter].GetPrefix();
            bool found = false;
            // Tries each uppercase position after the first character as the start of a shared
            // tail; for example, "StreetName" offers "Name".
            for (int i = 1; i < first.Length; ++i)
            {
                if (char.IsUpper(first[i]))
                {
                    string shared = first.Substring(i);

                    PrefixGroup probe = new PrefixGroup();
                    probe.SetPrefix(shared);
                    int match = sequenceList.BinarySearch(probe);
                    if (match < 0)
                    {
                        // On a miss, BinarySearch returns the complement of the insertion point,
                        // which is the first prefix sorting after the tail and so the first group
                        // that could start with it.
                        match = ~match;
                    }

                    if (match != sequenceList.Count)
                    {
                        PrefixGroup sharing = sequenceList[match];
                        string value = sharing.GetPrefix();
                        int index = first.Length - i;
                        if (iter != match && value.Length >= index && value.StartsWith(shared, StringComparison.Ordinal))
                        {
                            sequenceList.RemoveAt(match);
                            if (match < iter)
                            {
                                iter--;
                            }

                            // Appends the part of the other prefix past the tail, so "StreetName"
                            // and "NameTag" merge into "StreetNameTag", and the removed group's
                            // indices join this one.
                            sequenceList[iter].SetPrefix(sequenceList[iter].GetPrefix() + value.Substring(index));
                            sequenceList[iter].GetIndices().AddRange(sharing.GetIndices());
                            match = iter;
                            // Appending text can only move the group later in ordinal order, so
                            // swapping it forward restores the sorted order that BinarySearch
                            // relies on.
                            while (match < sequenceList.Count - 1 &&
                                   string.Compare(sequenceList[match].GetPrefix(), sequenceList[match + 1].GetPrefix(), StringComparison.Ordinal) > 0)
                            {
                                PrefixGroup swap = sequenceList[match];
                                sequenceList[match] = sequenceList[match + 1];
                                sequenceList[match + 1] = swap;
                                ++match;
                            }

                            found = true;
                            break;
                        }
                    }
                }
            }

            // After a merge, iter is not advanced, so the group now at that position is scanned
            // again for further merges.
            if (!found)
            {
                ++iter;
            }
        }

        aliases = new Segment[sortedKeys.Length];
        int last = 0;
        foreach (PrefixGroup sequence in sequenceList)
        {
            foreach (int key in sequence.GetIndices())
            {
                // Each string is located inside its group's prefix, and its start is offset by the
                // total length of earlier groups. With groups "RoadSign" then "StreetNameTag",
                // "Tag" gets start 8 + 10 = 18 and length 3.
                int start = sequence.GetPrefix().IndexOf(list[key], StringComparison.Ordinal);
                aliases[key] = new Segment(last + start, list[key].Length);
            }

            last += sequence.GetPrefix().Length;
        }

        chars = new char[last];
        last = 0;

        foreach (PrefixGroup sequence in sequenceList)
        {
            int length = sequence.GetPrefix().Length;
            Array.Copy(sequence.GetPrefix().ToCharArray(), 0, chars, last, length);
            last += length;
        }
    }

    /// <summary>
    /// Lays ranges end to end, so lengths 3, 0, 2 give (0,3), (3,0), (3,2).
    /// </summary>
    public void ComputeRangesFromLengths(IList<int> lengths, out IList<Segment> prefixedList)
    {
        if (lengths == null)
        {
            throw new ArgumentNullException("lengths");
        }

        int numTypes = lengths.Count;

        prefixedList = new Segment[numTypes];
        int index = 0;

        for (int i = 0; i < numTypes; ++i)
        {
            int length = lengths[i];
            prefixedList[i] = new Segment(index, length);
            index += length;
        }
    }

    public void ComputeTypeOrdinals(IList<byte> types, out IList<int> aliases)
    {
        if (types == null)
        {
            throw new ArgumentNullException("types");
        }

        // One counter per byte value numbers each item within its type, so types 5, 2, 5 give
        // ordinals 0, 0, 1.
        aliases = new int[types.Count];
        int[] counter = new int[256];
        for (int type = 0; type < types.Count; ++type)
        {
            aliases[type] = counter[types[type]]++;
        }
    }

    private class PrefixGroup : IComparable<PrefixGroup>
    {
        private string lcsValue;
        private List<int> keys;

        public string GetPrefix()
        {
            return lcsValue;
        }

        public void SetPrefix(string lcsValue)
        {
            this.lcsValue = lcsValue;
        }

        public List<int> GetIndices()
        {
            return keys;
        }

        public void SetIndices(List<int> keys)
        {
            this.keys = keys;
        }

        public int CompareTo(PrefixGroup other)
        {
            return string.Compare(GetPrefix(), other.GetPrefix(), StringComparison.Ordinal);
        }
    }
}
