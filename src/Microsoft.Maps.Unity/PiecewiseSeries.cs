/*
 * Parses, prints and compares a series written as '|'-separated fields that alternate breakpoint
 * and segment kind, starting and ending with a breakpoint. For example, "0|1|10|2|20" gives
 * breakpoints [0, 10, 20] and kinds [1, 2]. ToString writes the same form with round-trip "R"
 * formatting, so parsing its output restores the same doubles. Equality and hashing are by value
 * over both arrays.
 */
using System;
using System.Globalization;
using System.Text;

internal class PiecewiseSeries : IEquatable<PiecewiseSeries>
{
    private readonly double[] breakpoints;

    private readonly byte[] segmentKinds;

    public PiecewiseSeries(string requestString)
    {
        if (string.IsNullOrWhiteSpace(requestString))
        {
            throw new ArgumentException("String is not usable.");
        }
        string[] parameterSplit = requestString.Split(new char[]
        {
            '|'
        });
        // The field count must be odd and at least 3, and "0|1|10" is the smallest valid input; an
        // even count would end on a kind with no closing breakpoint.
        if (parameterSplit.Length < 3 || (parameterSplit.Length & 1) != 1)
        {
            throw new ArgumentException("String is not usable.");
        }
        // n fields give n / 2 kinds and n / 2 + 1 breakpoints; 5 fields give 2 kinds and 3
        // breakpoints.
        int doubleLength = parameterSplit.Length >> 1;
        this.breakpoints = new double[doubleLength + 1];
        this.segmentKinds = new byte[doubleLength];
        int d = 0;
        for (int i = 0; i < parameterSplit.Length; i += 2)
        {
            // Throws FormatException on non-numeric text; the kind parse below also throws
            // OverflowException above 255.
            double parsedInt = double.Parse(parameterSplit[i], CultureInfo.InvariantCulture);
            this.breakpoints[d] = parsedInt;
            // The final breakpoint has no kind after it, so d stops advancing there.
            if (d < this.segmentKinds.Length)
            {
                this.segmentKinds[d++] = byte.Parse(parameterSplit[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
        }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        int i = 0;
        for (; i < this.segmentKinds.Length; i++)
        {
            builder.Append(this.breakpoints[i].ToString("R", CultureInfo.InvariantCulture));
            builder.Append('|');
            builder.Append(this.segmentKinds[i]);
            builder.Append('|');
        }
        builder.Append(this.breakpoints[i].ToString("R", CultureInfo.InvariantCulture));
        return builder.ToString();
    }

    public bool Equals(PiecewiseSeries other)
    {
        if (other == null)
        {
            return false;
        }

        int lendthern = this.breakpoints.Length;
        if (other.breakpoints.Length != lendthern)
        {
            return false;
        }
        for (int i = 0; i < lendthern; i++)
        {
            if (this.breakpoints[i] != other.breakpoints[i])
            {
                return false;
            }
        }

        // The breakpoints already matched, so their lengths are equal and the kind lengths follow
        // from them.
        int length = this.segmentKinds.Length;
        if (other.segmentKinds.Length != length)
        {
            return false;
        }
        for (int j = 0; j < length; j++)
        {
            if (this.segmentKinds[j] != other.segmentKinds[j])
            {
                return false;
            }
        }
        return true;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        foreach (double b in this.breakpoints)
        {
            // Zero is mapped to 0 so that 0.0 and -0.0, which compare equal, add the same value to
            // the hash.
            hash = unchecked(hash * 31 + (b == 0.0 ? 0 : b.GetHashCode()));
        }
        foreach (byte k in this.segmentKinds)
        {
            hash = unchecked(hash * 31 + k);
        }
        return hash;
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as PiecewiseSeries);
    }
}
