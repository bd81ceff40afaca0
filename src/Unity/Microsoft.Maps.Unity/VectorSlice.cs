/*
 * Presents a run of doubles inside a possibly shared array, starting at start and spanning
 * dimension entries, so several vectors can live in one buffer and be edited in place. The
 * indexer, CopyTo, ClearValues and the in-place methods write through to that array. Clone, the
 * operators and the dimension and float constructors allocate fresh storage, while the double[]
 * constructors and SetSlice wrap the given array without copying. Orthogonalize applies
 * Gram-Schmidt to groups of such vectors.
 */
using System;
using System.Collections.Generic;

internal class VectorSlice
{
    /// <summary>
    /// Offset of element 0 within data.
    /// </summary>
    private int start;

    private double[] data;

    /// <summary>
    /// Number of elements in the view; start + dimension must fit in data, which ClearValues checks
    /// explicitly and the other members leave to the array's own bounds check.
    /// </summary>
    private int dimension;
    public VectorSlice(int dimension)
    {
        SetDimension(dimension);
        start = 0;
        SetData(new double[dimension]);
    }

    /// <summary>
    /// Wraps the caller's array without copying, so writes through either side are seen by both.
    /// </summary>
    public VectorSlice(params double[] data)
    {
        SetDimension(data.Length);
        start = 0;
        SetData(data);
    }

    /// <summary>
    /// Widens each float into a freshly allocated double array.
    /// </summary>
    public VectorSlice(params float[] data)
    {
        SetDimension(data.Length);
        start = 0;
        SetData(new double[Dimension()]);
        for (int i = 0; i < Dimension(); i++)
        {
            Data()[i] = data[i];
        }
    }

    /// <summary>
    /// The range is not validated here; indexing past the array's end later throws
    /// IndexOutOfRangeException.
    /// </summary>
    public VectorSlice(double[] data, int index, int count)
    {
        SetData(data);
        start = index;
        SetDimension(count);
    }

    /// <summary>
    /// Re-points this instance at another region, so one object can walk across a buffer without
    /// allocating.
    /// </summary>
    public void SetSlice(double[] data, int index, int count)
    {
        SetData(data);
        start = index;
        SetDimension(count);
    }

    private VectorSlice()
    {
    }

    /// <summary>
    /// Copies only the viewed elements into a compact array, so the clone starts at 0 and shares no
    /// storage.
    /// </summary>
    public VectorSlice Clone()
    {
        double[] array = new double[Dimension()];
        Array.Copy(Data(), start, array, 0, Dimension());
        VectorSlice copy = new VectorSlice();
        copy.SetData(array);
        copy.start = 0;
        copy.SetDimension(Dimension());
        return copy;
    }

    public void CopyTo(VectorSlice destination)
    {
        if (destination == null)
        {
            throw new ArgumentNullException("destination");
        }

        if (Dimension() != destination.Dimension())
        {
            throw new ArgumentException("different dimensions.");
        }

        // Writes only the destination's own region of its array; Array.Copy also handles
        // overlapping regions of the same array.
        Array.Copy(Data(), start, destination.Data(), destination.start, Dimension());
    }

    public void ClearValues()
    {
        if (start + Dimension() > Data().Length)
        {
            throw new IndexOutOfRangeException("Vector's _start + _dim exceeds _data.Length");
        }

        for (int i = start; i < start + Dimension(); i++)
        {
            Data()[i] = 0.0;
        }
    }

    /// <summary>
    /// The index is relative to start: with start 3, this[0] reads data[3].
    /// </summary>
    public double this[int index]
    {
        get
        {
            return Data()[start + index];
        }
        set
        {
            Data()[start + index] = value;
        }
    }

    public double[] Data()
    {
        return data;
    }

    private void SetData(double[] value)
    {
        data = value;
    }

    public int Dimension()
    {
        return dimension;
    }

    private void SetDimension(int value)
    {
        dimension = value;
    }

    public double Length()
    {
        return Math.Sqrt(LengthSquared());
    }

    public double LengthSquared()
    {
        double sum = 0.0;
        int end = Dimension() + start;
        for (int i = start; i < end; i++)
        {
            double value = Data()[i];
            sum += value * value;
        }

        return sum;
    }

    public double Dot(VectorSlice other)
    {
        if (other == null)
        {
            throw new ArgumentNullException("other");
        }

        if (other.Dimension() != Dimension())
        {
            throw new ArgumentException($"Invalid dimensions {Dimension()} vs. {other.Dimension()}", "other");
        }

        double sum = 0.0;
        int end = Dimension() + start;
        for (int i = start; i < end; i++)
        {
            // other is read through its indexer at i - start, so the two slices may sit at
            // different offsets.
            sum += Data()[i] * other[i - start];
        }

        return sum;
    }

    public void AddInPlace(VectorSlice right)
    {
        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        if (Dimension() != right.Dimension())
        {
            throw new ArgumentException("Incompatible dimensions", "right");
        }

        int end = Dimension() + start;
        int j = 0;
        for (int i = start; i < end; i++)
        {
            Data()[i] += right[j];
            j++;
        }
    }

    public void SubtractInPlace(VectorSlice right)
    {
        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        if (Dimension() != right.Dimension())
        {
            throw new ArgumentException("Incompatible dimensions", "right");
        }

        int end = Dimension() + start;
        int j = 0;
        for (int i = start; i < end; i++)
        {
            Data()[i] -= right[j];
            j++;
        }
    }

    /// <summary>
    /// Splits the list into consecutive groups as large as the first vector's dimension, with a
    /// possibly shorter last group, and within each group subtracts from each vector its
    /// projections onto the earlier, already processed ones. Results are not normalized, and
    /// zero-length vectors are skipped as bases. With dimension 2, [(1,0),(1,1)] becomes
    /// [(1,0),(0,1)].
    /// </summary>
    public static void Orthogonalize(IList<VectorSlice> vectors)
    {
        if (vectors == null)
        {
            throw new ArgumentNullException("vectors");
        }

        if (vectors.Count < 2)
        {
            throw new ArgumentException("Expect at least two vectors", "vectors");
        }

        int groupSize = vectors[0].Dimension();
        for (int i = 0; i < vectors.Count; i += groupSize)
        {
            int groupEnd = Math.Min(i + groupSize, vectors.Count);
            int j = i + 1;
            while (j < groupEnd)
            {
                VectorSlice current = vectors[j];
                for (int k = i; k < j; k++)
                {
                    VectorSlice basis = vectors[k];
                    double basisLengthSq = basis.LengthSquared();
                    if (basisLengthSq != 0.0)
                    {
                        // The operators allocate a new vector, so the list entry is replaced and
                        // the original slices' arrays are never written.
                        current -= basis.Dot(current) / basisLengthSq * basis;
                    }
                }

                vectors[j] = current;
                j++;
            }
        }
    }

    /// <summary>
    /// The result is a new compact vector of the same dimension starting at 0.
    /// </summary>
    public static VectorSlice operator *(VectorSlice left, double right)
    {
        if (left == null)
        {
            throw new ArgumentNullException("left");
        }

        VectorSlice result = new VectorSlice(left.Dimension());
        int end = left.Dimension() + left.start;
        for (int i = left.start; i < end; i++)
        {
            result.Data()[i - left.start] = left.Data()[i] * right;
        }
        return result;
    }

    public static VectorSlice operator *(double left, VectorSlice right)
    {
        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        VectorSlice result = new VectorSlice(right.Dimension());
        int end = right.Dimension() + right.start;
        for (int i = right.start; i < end; i++)
        {
            result.Data()[i - right.start] = right.Data()[i] * left;
        }
        return result;
    }

    /// <summary>
    /// Reads both operands through their indexers, so differing offsets are fine; the result is
    /// compact.
    /// </summary>
    public static VectorSlice operator -(VectorSlice left, VectorSlice right)
    {
        if (left == null)
        {
            throw new ArgumentNullException("left");
        }

        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        if (left.Dimension() != right.Dimension())
        {
            throw new ArgumentException("Incompatible dimensions");
        }

        VectorSlice result = new VectorSlice(left.Dimension());
        for (int i = 0; i < left.Dimension(); i++)
        {
            result[i] = left[i] - right[i];
        }
        return result;
    }

    public static VectorSlice operator -(VectorSlice right)
    {
        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        VectorSlice result = new VectorSlice(right.Dimension());
        for (int i = 0; i < right.Dimension(); i++)
        {
            result[i] = -right[i];
        }
        return result;
    }

    public static VectorSlice operator +(VectorSlice left, VectorSlice right)
    {
        if (left == null)
        {
            throw new ArgumentNullException("left");
        }

        if (right == null)
        {
            throw new ArgumentNullException("right");
        }

        if (left.Dimension() != right.Dimension())
        {
            throw new ArgumentException("Incompatible dimensions");
        }

        VectorSlice result = new VectorSlice(left.Dimension());
        for (int i = 0; i < left.Dimension(); i++)
        {
            result[i] = left[i] + right[i];
        }
        return result;
    }
}
