using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Dense system independent matrix.
/// </summary>
[DefaultMember("Item")]
internal class Matrix
{
    /// <summary>
    /// Gets the number of rows in the matrix.
    /// </summary>
    public int RowCount { get; private set; }

    /// <summary>
    /// Gets the number of columns in the matrix.
    /// </summary>
    public int ColumnCount { get; private set; }

    /// <summary>
    /// Gets the internal data representation.
    /// </summary>
    public double[] Data { get; private set; }

    /// <summary>
    /// Gets the transpose of the <see cref="Matrix"></see> as a new matrix.
    /// </summary>
    public Matrix Clone
    {
        get
        {
            var toReturn = new Matrix(ColumnCount, RowCount);
            this.CopyTo(toReturn);

            return toReturn;
        }
    }

    /// <summary>
    /// Copies the transpose of the current matrix to a second <see cref="Matrix" />.
    /// </summary>
    /// <param name="target"></param>
    public void CopyTo(Matrix target)
    {
        if (target == null)
        {
            throw new ArgumentNullException("target");
        }

        if (target.RowCount != this.ColumnCount
            || target.ColumnCount != this.RowCount)
        {
            throw new ArgumentException("Incompatible dimensions.");
        }

        int k = 0;
        for (int row = 0; row < this.RowCount; row++)
        {
            for (int col = 0; col < this.ColumnCount; col++)
            {
                target.SetValue(col, row, this.Data[k]);
                k++;
            }
        }
    }

    /// <summary>
    /// Initialize an empty matrix.
    /// </summary>
    /// <param name="rows"></param>
    /// <param name="columns"></param>
    public Matrix(int rows, int columns)
    {
        this.RowCount = rows;
        this.ColumnCount = columns;

        this.Data = new double[rows * columns];
    }

    /// <summary>
    /// Initialize a new matrix.
    /// </summary>
    /// <param name="rows"></param>
    /// <param name="columns"></param>
    /// <param name="data"></param>
    public Matrix(int rows, int columns, params double[] data)
    {
        this.RowCount = rows;
        this.ColumnCount = columns;

        this.Data = (double[])data.Clone();
    }

    /// <summary>
    /// Returns a deep copy of the <see cref="Matrix"></see>
    /// </summary>
    /// <returns></returns>
    public object CloneAsObject()
    {
        return new Matrix(this.RowCount, this.ColumnCount, this.Data);
    }

    /// <summary>
    /// Gets a single column from the matrix.
    /// </summary>
    /// <param name="column"></param>
    /// <returns></returns>
    public VectorSlice GetColumn(int column)
    {
        var result = new VectorSlice(this.RowCount);
        for (int row = 0; row < this.RowCount; row++)
        {
            result[row] = this.GetValue(row, column);
        }

        return result;
    }

    /// <summary>
    /// Gets a single row from the matrix.
    /// </summary>
    /// <param name="row"></param>
    /// <returns></returns>
    public VectorSlice GetRow(int row)
    {
        var result = new VectorSlice(this.ColumnCount);
        for (int column = 0; column < this.ColumnCount; column++)
        {
            result[column] = this.GetValue(row, column);
        }

        return result;
    }

    /// <summary>
    /// Create an identity matrix.
    /// </summary>
    /// <param name="dimension"></param>
    /// <returns></returns>
    public static Matrix Identity(int dimension)
    {
        var result = new Matrix(dimension, dimension);
        for (int i = 0; i < dimension; i++)
        {
            result.Data[i * dimension + i] = 1;
        }

        return result;
    }

    /// <summary>
    /// Gets an element of the matrix. You must specify the row, then the
    /// column, i.e. (2, 5) means third row, sixth column.
    /// </summary>
    /// <param name="row">Zero-based row.</param>
    /// <param name="column">Zero-based column.</param>
    /// <returns>Element from the matrix.</returns>
    public double GetValue(int row, int column)
    {
        return this.Data[row * this.ColumnCount + column];
    }

    /// <summary>
    /// Sets an element of the matrix. You must specify the row, then the
    /// column, i.e. (2, 5) means third row, sixth column.
    /// </summary>
    /// <param name="row">Zero-based row.</param>
    /// <param name="column">Zero-based column.</param>
    /// <param name="value">The new element.</param>
    public void SetValue(int row, int column, double value)
    {
        this.Data[row * this.ColumnCount + column] = value;
    }

    /// <summary>
    /// Multiply a matrix times a vector.
    /// </summary>
    /// <param name="m"></param>
    /// <param name="v"></param>
    /// <returns><b>m</b> x <b>v</b>.</returns>
    /// <exception cref="ArgumentNullException">
    /// One of the operands is a null reference.
    /// </exception>
    /// <exception cref="ArgumentException">The arguments have incompatible dimensions.</exception>
    public static VectorSlice operator *(Matrix m, VectorSlice v)
    {
        if (m == null)
        {
            throw new ArgumentNullException("m");
        }

        if (v == null)
        {
            throw new ArgumentNullException("v");
        }

        if (m.ColumnCount != v.Dimension())
        {
            throw new ArgumentException(
                $"Invalid dimensions ({m.RowCount}x{m.ColumnCount}) * {v.Dimension()}");
        }

        var result = new VectorSlice(m.RowCount);
        int i = 0;
        for (int row = 0; row < m.RowCount; row++)
        {
            double sum = 0;
            for (int col = 0; col < m.ColumnCount; col++)
            {
                sum += m.Data[i] * v[col];
                i++;
            }

            result[row] = sum;
        }

        return result;
    }

    /// <summary>
    /// Linear combination of two rows. This is useful for inverting
    /// matrices.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="destinationRow">Row that should have the other row added.</param>
    /// <param name="sourceRow">Row to be added.</param>
    /// <param name="factor">Factor to multiply <b>sourceRow</b> by.</param>
    public static void AddScaledRow(
        Matrix destination,
        int destinationRow,
        int sourceRow,
        double factor)
    {
        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        int destinationIndex = destination.ColumnCount * destinationRow;
        int sourceIndex = destination.ColumnCount * sourceRow;

        double[] elements = destination.Data;
        int count = destination.ColumnCount;
        while (count-- > 0)
        {
            elements[destinationIndex] =
                elements[destinationIndex]
                + (elements[sourceIndex] * factor);
            destinationIndex++;
            sourceIndex++;
        }
    }

    /// <summary>
    /// Linear multiplication of a row.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <param name="destinationRow">Row that should be multiplied.</param>
    /// <param name="factor">Factor to multiply <b>destinationRow</b> by.</param>
    public static void ScaleRow(
        Matrix destination,
        int destinationRow,
        double factor)
    {
        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        int destinationIndex = destination.ColumnCount * destinationRow;
        double[] elements = destination.Data;
        int count = destination.ColumnCount;
        while (count-- > 0)
        {
            elements[destinationIndex] *= factor;
            destinationIndex++;
        }
    }

    /// <summary>
    /// Swaps rows to reorder matrix.
    /// </summary>
    /// <param name="matrix"></param>
    /// <param name="inverse"></param>
    /// <param name="permutations"></param>
    /// <param name="destinationRow"></param>
    /// <param name="sourceRow"></param>
    private static void SwapRows(
        Matrix matrix,
        Matrix inverse,
        int[] permutations,
        int destinationRow,
        int sourceRow)
    {
        int destinationIndex = matrix.ColumnCount * destinationRow;
        int sourceIndex = matrix.ColumnCount * sourceRow;

        double[] elements = matrix.Data;
        double[] elements2 = inverse.Data;
        int count = matrix.ColumnCount;
        while (count-- > 0)
        {
            double temp = elements[destinationIndex];
            elements[destinationIndex] = elements[sourceIndex];
            elements[sourceIndex] = temp;

            temp = elements2[destinationIndex];
            elements2[destinationIndex] = elements2[sourceIndex];
            elements2[sourceIndex] = temp;

            destinationIndex++;
            sourceIndex++;
        }

        // Swap the permutations too
        int tempI = permutations[destinationRow];
        permutations[destinationRow] = permutations[sourceRow];
        permutations[sourceRow] = tempI;
    }

    /// <summary>
    /// Returns a copy of this matrix.
    /// </summary>
    /// <returns>A copy of this matrix.</returns>
    public Matrix Duplicate()
    {
        return new Matrix(this.RowCount, this.ColumnCount, this.Data);
    }

    /// <summary>
    /// Copies the current matrix to a second.
    /// </summary>
    /// <param name="destination"></param>
    public void CopyInto(Matrix destination)
    {
        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        if (this.RowCount != destination.RowCount
            || this.ColumnCount != destination.ColumnCount
            || this.Data.Length != destination.Data.Length)
        {
            throw new ArgumentException("Mismatched dimensions.");
        }

        Array.Copy(this.Data, destination.Data, this.Data.Length);
    }

    /// <summary>
    /// Inverts a matrix, or only reduces it to upper triangular form.
    /// </summary>
    /// <param name="fastOrAccurate">True to return the inverse; false to return the reduced matrix.</param>
    /// <returns></returns>
    private Matrix Inversion(bool fastOrAccurate)
    {
        if (this.RowCount != this.ColumnCount)
        {
            throw new NotImplementedException("Inversion is not implemented for rectangular matrices.");
        }

        // Gauss-Jordan algorithm.
        int n = this.RowCount;
        Matrix copy = this.Duplicate();
        Matrix result = Matrix.Identity(n);

        // Store permutations of the rows
        int[] permutations = new int[n];
        for (int row = 0; row < n; row++)
        {
            permutations[row] = row;
        }

        // Multiply the rows
        for (int row = 0; row < n; row++)
        {
            // Find a non-zero element in the column
            int i = row; double d = 0;
            while (i < n && (d = copy.Data[row + (i * n)]) == 0)
            {
                i++;
            }

            // (If there is no non-zero value, there is nothing to do.)
            if (d == 0)
            {
                return null;
            }

            if (row != i)
            {
                Matrix.SwapRows(copy, result, permutations, row, i);
                Matrix.ScaleRow(copy, i, -1);
                Matrix.ScaleRow(result, i, -1);
            }

            // Set the column values below d to 0 for all columns
            // We can skip the first i+1 rows
            for (int j = row + 1; j < n; j++)
            {
                double factor = -copy.GetValue(j, row) / d;
                Matrix.AddScaledRow(copy, j, row, factor);
                Matrix.AddScaledRow(result, j, row, factor);
            }
        }

        // Backwards-substitution
        if (fastOrAccurate)
        {
            for (int row = 1; row < n; row++)
            {
                // Find a non-zero element in the column
                int i = row; double d = 0;
                while (i >= 0 && (d = copy.Data[i + (i * n)]) == 0)
                {
                    i--;
                }

                // (If there is no non-zero value, there is nothing to do)
                if (d == 0)
                {
                    return null;
                }

                if (row != i)
                {
                    Matrix.SwapRows(copy, result, permutations, row, i);
                }

                // Scale rows above them
                for (int j = row - 1; j >= 0; j--)
                {
                    double factor = -copy.GetValue(j, row) / d;
                    Matrix.AddScaledRow(copy, j, row, factor);
                    Matrix.AddScaledRow(result, j, row, factor);
                }
            }

            // Multiply through by the factors of the diagonal.
            // No pivoting is necessary.
            for (int i = 0; i < n; i++)
            {
                double factor = 1d / copy.GetValue(i, i);
                Matrix.ScaleRow(copy, i, factor);
                Matrix.ScaleRow(result, i, factor);
            }
        }

        if (!fastOrAccurate)
        {
            return copy;
        }

        return result;
    }

    /// <summary>
    /// Inverts a matrix.
    /// </summary>
    /// <returns></returns>
    public Matrix Inverse()
    {
        return this.InverseChecked(true);
    }

    /// <summary>
    /// Inverts a matrix.
    /// </summary>
    /// <param name="throwIfDegenerate"></param>
    /// <returns></returns>
    public Matrix InverseChecked(bool throwIfDegenerate)
    {
        Matrix result = this.Inversion(true);
        if (result == null && throwIfDegenerate)
        {
            throw new ArgumentException("Degenerate matrix");
        }

        return result;
    }

    /// <summary>
    /// Compute the determinant of the matrix.
    /// </summary>
    public double Determinant
    {
        get
        {
            Matrix inverse = this.Inversion(false);
            if (inverse == null)
            {
                return 0;
            }

            double result = 1;
            for (int i = 0; i < inverse.RowCount; i++)
            {
                result *= inverse.GetValue(i, i);
            }

            return result;
        }
    }

    /// <summary>
    /// Multiply two matrices.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">
    /// One of the operands is a null reference.
    /// </exception>
    /// <exception cref="ArgumentException">The arguments have incompatible dimensions.</exception>
    public static Matrix operator *(Matrix a, Matrix b)
    {
        if (a == null)
        {
            throw new ArgumentNullException("a");
        }

        if (b == null)
        {
            throw new ArgumentNullException("b");
        }

        if (a.ColumnCount != b.RowCount)
        {
            throw new ArgumentException(
                string.Format(
                    "Invalid dimensions: {0}x{1} * {2}x{3}",
                    a.RowCount,
                    a.ColumnCount,
                    b.RowCount,
                    b.ColumnCount));
        }

        Matrix result = new Matrix(a.RowCount, b.ColumnCount);

        for (int row = 0; row < result.RowCount; row++)
        {
            for (int column = 0; column < result.ColumnCount; column++)
            {
                double sum = 0;
                for (int k = 0; k < a.ColumnCount; k++)
                {
                    sum += a.GetValue(row, k) * b.GetValue(k, column);
                }

                result.SetValue(row, column, sum);
            }
        }

        return result;
    }

    /// <summary>
    /// Frobenius norm.
    /// </summary>
    public double Norm
    {
        get { return Math.Sqrt(this.NormSquared); }
    }

    /// <summary>
    /// The square of the Frobenius norm.
    /// </summary>
    public double NormSquared
    {
        get
        {
            double sum = 0;
            foreach (double d in this.Data)
            {
                sum += d * d;
            }

            return sum;
        }
    }

    /// <summary>
    /// Matrix scalar multiplication.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix operator *(Matrix a, double b)
    {
        if (a == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        Matrix result = a.Duplicate();
        for (int i = 0; i < a.Data.Length; i++)
        {
            result.Data[i] *= b;
        }

        return result;
    }

    /// <summary>
    /// Matrix scalar multiplication.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix operator *(double a, Matrix b)
    {
        if (b == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        Matrix result = b.Duplicate();
        for (int i = 0; i < b.Data.Length; i++)
        {
            result.Data[i] *= a;
        }

        return result;
    }

    /// <summary>
    /// Addition of two matrices.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix operator +(Matrix a, Matrix b)
    {
        if (a == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        if (b == null)
        {
            throw new ArgumentNullException(nameof(b));
        }

        if (a.ColumnCount != b.ColumnCount || a.RowCount != b.RowCount)
        {
            throw new ArgumentException(
                string.Format(
                    "Invalid dimensions: {0}x{1} * {2}x{3}",
                    a.RowCount,
                    a.ColumnCount,
                    b.RowCount,
                    b.ColumnCount));
        }

        Matrix result = a.Duplicate();
        for (int i = 0; i < a.Data.Length; i++)
        {
            result.Data[i] += b.Data[i];
        }

        return result;
    }

    /// <summary>
    /// Subtraction of two matrices.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix operator -(Matrix a, Matrix b)
    {
        if (a == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        if (b == null)
        {
            throw new ArgumentNullException(nameof(b));
        }

        if (a.ColumnCount != b.ColumnCount || a.RowCount != b.RowCount)
        {
            throw new ArgumentException(
                string.Format(
                    "Invalid dimensions: {0}x{1} * {2}x{3}",
                    a.RowCount,
                    a.ColumnCount,
                    b.RowCount,
                    b.ColumnCount));
        }

        Matrix result = a.Duplicate();
        for (int i = 0; i < a.Data.Length; i++)
        {
            result.Data[i] -= b.Data[i];
        }

        return result;
    }

    /// <summary>
    /// Sets all the entries in the matrix to 0.
    /// </summary>
    public void ClearValues()
    {
        Array.Clear(this.Data, 0, this.Data.Length);
    }

    /// <summary>
    /// For Jacobi algorithm.
    /// </summary>
    /// <param name="otherExponent"></param>
    /// <param name="exponent"></param>
    /// <returns></returns>
    private static bool CloseToOther(double otherExponent, double exponent)
    {
        const double ConvergenceRatio = 1e-12;
        return Math.Abs(otherExponent) <= ConvergenceRatio * Math.Abs(exponent);
    }

    /// <summary>
    /// Applies a Jacobi rotation to two entries of the matrix.
    /// </summary>
    /// <param name="m"></param>
    /// <param name="sine"></param>
    /// <param name="tau"></param>
    /// <param name="row1"></param>
    /// <param name="column1"></param>
    /// <param name="row2"></param>
    /// <param name="column2"></param>
    private static void ApplyGivensRotation(
        Matrix m,
        double sine,
        double tau,
        int row1,
        int column1,
        int row2,
        int column2)
    {
        int index1 = (row1 * m.ColumnCount) + column1;
        int index2 = (row2 * m.ColumnCount) + column2;
        double xm = m.Data[index1];
        double ym = m.Data[index2];
        m.Data[index1] = xm - (sine * (ym + (xm * tau)));
        m.Data[index2] = ym + (sine * (xm - (ym * tau)));
    }

    /// <summary>
    /// Jacobi eigenvalue decomposition.
    /// </summary>
    /// <param name="eigenvalues"></param>
    /// <param name="eigenvectors"></param>
    public void Eigen(out VectorSlice eigenvalues, out Matrix eigenvectors)
    {
        ((Matrix)this.CloneAsObject()).EigenDecomposition(
            out eigenvalues,
            out eigenvectors);
    }

    /// <summary>
    /// Jacobi eigenvalue decomposition. Overwrites this matrix.
    /// </summary>
    /// <param name="eigenvalues"></param>
    /// <param name="eigenvectors"></param>
    public void EigenDecomposition(out VectorSlice eigenvalues, out Matrix eigenvectors)
    {
        const double ConvergenceRatio = 1e-12;

        if (this.RowCount != this.ColumnCount)
        {
            throw new InvalidOperationException("Not a square matrix");
        }

        double[] vtV = new double[this.RowCount];
        double[] vtLambda = new double[this.RowCount];

        double[] eigenvalueData = new double[this.RowCount];
        eigenvectors = new Matrix(this.RowCount, this.RowCount);
        double maximumOffDiagonal = double.MinValue;
        for (int i = 0; i < this.RowCount; i++)
        {
            eigenvectors.SetValue(i, i, 1);
        }

        for (int row1 = 0; row1 < this.RowCount; row1++)
        {
            eigenvalueData[row1] = vtLambda[row1] = this.GetValue(row1, row1);
            vtV[row1] = 0;

            for (int row2 = row1; row2 < this.RowCount; row2++)
            {
                maximumOffDiagonal = Math.Max(
                    maximumOffDiagonal,
                    Math.Abs(this.GetValue(row2, row1)));
            }
        }

        if (maximumOffDiagonal == 0)
        {
            eigenvalues = new VectorSlice(vtLambda, 0, this.RowCount);
            return;
        }

        for (int iterationCount = 1; iterationCount <= 50; iterationCount++)
        {
            double offDiagonalSum = 0;

            // offDiagonalSum accumulates the sum of the off-diagonal terms.
            int index = 0;
            for (int i = 0; i < this.RowCount - 1; i++)
            {
                int index1 = index + i + 1;
                int rowIndex = i + 1;
                while (rowIndex < this.ColumnCount)
                {
                    offDiagonalSum += Math.Abs(this.Data[index1]);

                    rowIndex++;
                    index1++;
                }

                index += this.ColumnCount;
            }

            if (offDiagonalSum < maximumOffDiagonal * ConvergenceRatio)
            {
                break;
            }

            // threshold for regular rotations
            double other = iterationCount < 4
                ? 0.2 * offDiagonalSum / (this.RowCount * this.RowCount)
                : 0;

            index = 0;
            for (int row1 = 0; row1 < this.RowCount - 1; row1++)
            {
                int index1 = index + row1 + 1;
                int row2 = row1 + 1;
                while (row2 < this.ColumnCount)
                {
                    double offDiagonalElement = this.Data[index1];
                    double absoluteOffDiagonalElement = 100 * Math.Abs(offDiagonalElement);

                    // After four iterations, skip the rotation if the off-diagonal
                    // element is small
                    if (iterationCount > 4
                        && CloseToOther(absoluteOffDiagonalElement, vtLambda[row1])
                        && CloseToOther(absoluteOffDiagonalElement, vtLambda[row2]))
                    {
                        this.Data[index1] = 0;
                    }
                    else if (!(other > Math.Abs(offDiagonalElement)))
                    {
                        // determine rotation angle
                        double difference = vtLambda[row2] - vtLambda[row1];
                        double tangent;
                        if (CloseToOther(absoluteOffDiagonalElement, difference))
                        {
                            tangent = offDiagonalElement / difference;
                        }
                        else
                        {
                            double theta = 0.5 * difference / offDiagonalElement;
                            tangent = 1 / (Math.Abs(theta) + Math.Sqrt(1 + (theta * theta)));
                            if (theta < 0)
                            {
                                tangent = -tangent;
                            }
                        }

                        double cosTheta = 1 / Math.Sqrt(1 + (tangent * tangent));
                        double sinTheta = tangent * cosTheta;
                        double tan = sinTheta / (1 + cosTheta);
                        difference = tangent * offDiagonalElement;

                        vtV[row1] -= difference;
                        vtV[row2] += difference;
                        vtLambda[row1] -= difference;
                        vtLambda[row2] += difference;

                        this.Data[index1] = 0;

                        // Rows above row1: rotate the matrix and the eigenvectors
                        for (int row = 0; row < row1; row++)
                        {
                            ApplyGivensRotation(this, sinTheta, tan, row, row1, row, row2);
                            ApplyGivensRotation(eigenvectors, sinTheta, tan, row, row1, row, row2);
                        }

                        // Remaining rows of the eigenvectors
                        for (int row = row1; row < this.RowCount; row++)
                        {
                            ApplyGivensRotation(eigenvectors, sinTheta, tan, row, row1, row, row2);
                        }

                        // Columns between row1 and row2
                        for (int column = row1 + 1; column < row2; column++)
                        {
                            ApplyGivensRotation(this, sinTheta, tan, row1, column, column, row2);
                        }

                        // Columns after row2
                        for (int column = row2 + 1; column < this.RowCount; column++)
                        {
                            ApplyGivensRotation(this, sinTheta, tan, row1, column, row2, column);
                        }
                    }

                    row2++;
                    index1++;
                }

                index += this.ColumnCount;
            }

            for (int i = 0; i < this.RowCount; i++)
            {
                eigenvalueData[i] += vtV[i];
                vtLambda[i] = eigenvalueData[i];
                vtV[i] = 0;
            }
        }

        eigenvalues = new VectorSlice(vtLambda, 0, this.RowCount);
    }

    /// <summary>
    /// Fits a perspective transform to the given point correspondences.
    /// </summary>
    /// <param name="pointPairs">
    /// A list of point pairs. Only 4 pairs of 2D points are supported.
    /// </param>
    /// <returns></returns>
    public static Matrix FitPerspectiveTransform(IList<Tuple<VectorSlice, VectorSlice>> pointPairs)
    {
        if (pointPairs == null)
        {
            throw new ArgumentNullException("pointPairs");
        }

        // n is the dimension of the point vectors, and the size of the solution.
        // Each point pair gives us n equations.
        // We will already have an equation for the scale of the last coordinate.
        // Therefore, we need n+1 point pairs.
        int n = pointPairs[0].Item1.Dimension();
        if (n + 1 > pointPairs.Count)
        {
            throw new ArgumentException("Insufficient number of points.");
        }

        if (n != 2)
        {
            throw new NotImplementedException("FitPerspectiveTransform only implemented for 2D point correspondences");
        }

        if (pointPairs.Count != 4)
        {
            throw new NotImplementedException("FitPerspectiveTransform requires 4 point correspondences in current implementation");
        }

        // Least squares problem.
        // Each row is an equation, each column is a parameter.
        SparseSolver.SparseEntry[][] nlsProblem =
            new SparseSolver.SparseEntry[(n + 1) * 2 + n][];

        for (int i = 0; i < nlsProblem.Length; i++)
        {
            nlsProblem[i] = new SparseSolver.SparseEntry[(n + 1) * 2 + n];
            for (int j = 0; j < nlsProblem[i].Length; j++)
            {
                nlsProblem[i][j] = new SparseSolver.SparseEntry();
                nlsProblem[i][j].SetValue(0);
                nlsProblem[i][j].SetColumnIndex(j);
            }
        }

        double[] values = new double[(n + 1) * 2 + n];
        values.Initialize();

        double[] parameterValues = new double[(n + 1) * 2 + n + 1];
        parameterValues.Initialize();

        for (int i = 0; i < pointPairs.Count; i++)
        {
            nlsProblem[i + 4][3].SetValue(pointPairs[i].Item1.Data()[0]);
            nlsProblem[i][0].SetValue(pointPairs[i].Item1.Data()[0]);

            nlsProblem[i + 4][4].SetValue(pointPairs[i].Item1.Data()[1]);
            nlsProblem[i][1].SetValue(pointPairs[i].Item1.Data()[1]);

            nlsProblem[i + 4][5].SetValue(1);
            nlsProblem[i][2].SetValue(1);

            nlsProblem[i][6].SetValue(-pointPairs[i].Item1.Data()[0] * pointPairs[i].Item2.Data()[0]);
            nlsProblem[i][7].SetValue(-pointPairs[i].Item1.Data()[1] * pointPairs[i].Item2.Data()[0]);
            nlsProblem[i + 4][6].SetValue(-pointPairs[i].Item1.Data()[0] * pointPairs[i].Item2.Data()[1]);
            nlsProblem[i + 4][7].SetValue(-pointPairs[i].Item1.Data()[1] * pointPairs[i].Item2.Data()[1]);
            values[i] = pointPairs[i].Item2.Data()[0];
            values[i + 4] = pointPairs[i].Item2.Data()[1];
        }

        SparseSolver.SolveLeastSquares(nlsProblem, parameterValues, values, 200, 1e-10);
        parameterValues[8] = 1;

        return new Matrix(n + 1, n + 1, parameterValues);
    }

    /// <summary>
    /// Finds the best affine transform from a set of point correspondences.
    /// </summary>
    public static Matrix FitAffineTransform(IList<Tuple<VectorSlice, VectorSlice>> pointPairs)
    {
        if (pointPairs == null)
        {
            throw new ArgumentNullException("pointPairs");
        }

        // n is the dimension of the point vectors, and the size of the solution.
        // Each point pair gives us n equations.
        // We will already have an equation for the scale of the last coordinate.
        // Therefore, we need n+1 point pairs.
        int n = pointPairs[0].Item1.Dimension();
        if (n + 1 > pointPairs.Count)
        {
            throw new ArgumentException("Insufficient number of points.");
        }

        // We create a general system of equations that we will fit in the least
        // squares sense
        VectorSlice[] rowVectors = new VectorSlice[n];
        for (int i = 0; i < n; i++)
        {
            rowVectors[i] = new VectorSlice(n + 1);
        }

        Matrix cp = new Matrix(n + 1, n + 1);

        VectorSlice qp = new VectorSlice(n + 1);
        qp[n] = 1;

        // Add all the equations to the system
        foreach (Tuple<VectorSlice, VectorSlice> pair in pointPairs)
        {
            VectorSlice a = pair.Item1;
            VectorSlice b = pair.Item2;
            for (int i = 0; i < n; i++)
            {
                qp[i] = a[i];
            }

            for (int r = 0; r <= n; r++)
            {
                for (int c = r; c <= n; c++)
                {
                    cp.SetValue(r, c, cp.GetValue(r, c) + (qp[r] * qp[c]));
                }

                if (r < n)
                {
                    VectorSlice v = rowVectors[r];
                    double br = b[r];
                    for (int c = 0; c <= n; c++)
                    {
                        v[c] += qp[c] * br;
                    }
                }
            }
        }

        for (int c = 0; c <= n; c++)
        {
            for (int r = 0; r < c; r++)
            {
                cp.SetValue(c, r, cp.GetValue(r, c));
            }
        }

        if (cp.Determinant == 0)
        {
            return null;
        }

        Matrix inverse = cp.Inverse();
        Matrix result = new Matrix(n + 1, n + 1);
        result.SetValue(n, n, 1);
        for (int r = 0; r < n; r++)
        {
            VectorSlice v = inverse * rowVectors[r];
            for (int c = 0; c <= n; c++)
            {
                result.SetValue(r, c, v[c]);
            }
        }

        return result;
    }
}
