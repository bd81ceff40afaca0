/*
 * Solves sparse linear least-squares problems by conjugate gradients on the normal equations,
 * either for all unknowns or for a chosen subset while the rest stay fixed, and minimizes smooth
 * multivariate functions by nonlinear conjugate gradients that use a bracketing step and a
 * derivative-aided Brent search along each direction. Line3D stores a point and a unit direction,
 * measures projections and distances to points, turns a line into a squared-distance quadric, and
 * finds the least-squares meeting point of several lines. Its partitioning methods split a bundle
 * of lines into two groups, each around its own meeting point: an oriented-box fit of projected
 * points seeds the split, then lines are reassigned to the nearer point until the grouping stops
 * changing.
 */
using Microsoft.Geospatial.VectorMath;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A sparse matrix here is a jagged array of rows, each row an array of SparseEntry giving a column
/// index and coefficient; absent entries count as zero.
/// </summary>
internal static class SparseSolver
{
    /// <summary>
    /// Runs conjugate gradients on the normal equations AᵀA x = Aᵀb, starting from the incoming
    /// contents of solution and overwriting it with the result. Every column index in matrix must
    /// be below solution.Length. The loop ends after the iteration limit, when the squared norm of
    /// Aᵀ(b − Ax) falls below tolerance (the squared norm, not the norm), or when A times the
    /// search direction is zero.
    /// </summary>
    public static void SolveLeastSquares(SparseEntry[][] matrix, double[] solution, double[] rhs, int maxIterations, double tolerance)
    {
        if (matrix == null)
        {
            throw new System.ArgumentNullException("a");
        }

        if (solution == null)
        {
            throw new System.ArgumentNullException("x");
        }

        if (rhs == null)
        {
            throw new System.ArgumentNullException("b");
        }

        int columnCount = solution.Length;
        int rowCount = matrix.Length;
        if (rhs.Length != rowCount)
        {
            throw new System.ArgumentException(string
                .Format("Mismatched number of rows {0} in A vs. {1} in b", rowCount, rhs.Length));
        }

        // A non-positive iteration count is increased by the number of stored entries: 0 with rows
        // of 2 and 3 entries becomes 5, and −1 becomes 4.
        if (maxIterations <= 0)
        {
            foreach (SparseEntry[] row in matrix)
            {
                maxIterations += row.Length;
            }
        }

        // Accumulates Aᵀb row by row, so AᵀA is never formed; only products with A and Aᵀ are
        // used.
        double[] projectedRhs = new double[columnCount];
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            SparseEntry[] row = matrix[rowIndex];
            double rhsValue = rhs[rowIndex];
            for (int entryIndex = 0; entryIndex < row.Length; entryIndex++)
            {
                int column = row[entryIndex].GetColumnIndex();
                projectedRhs[column] += rhsValue * row[entryIndex].GetValue();
            }
        }

        double[] residual = new double[columnCount];
        double[] previousResidual = new double[columnCount];
        double[] searchDirection = new double[columnCount];
        double[] product = new double[rowCount];
        // Computes A x for the starting guess, so a nonzero solution passed in is reflected in the
        // initial residual.
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            SparseEntry[] row = matrix[rowIndex];
            double sum = 0d;
            foreach (SparseEntry entry in row)
            {
                sum += entry.GetValue() * solution[entry.GetColumnIndex()];
            }

            product[rowIndex] = sum;
        }

        // Subtracts Aᵀ(A x) column by column; once the next loop adds Aᵀb, residual holds Aᵀ(b − A
        // x) and also becomes the first search direction.
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            SparseEntry[] row = matrix[rowIndex];
            double rowProduct = product[rowIndex];
            for (int entryIndex = 0; entryIndex < row.Length; entryIndex++)
            {
                int column = row[entryIndex].GetColumnIndex();
                residual[column] -= row[entryIndex].GetValue() * rowProduct;
            }
        }

        for (int column = 0; column < columnCount; column++)
        {
            residual[column] += projectedRhs[column];
            searchDirection[column] = residual[column];
        }

        // Each pass stores A times searchDirection in product, reusing the buffer from the setup.
        while (maxIterations-- > 0)
        {
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                SparseEntry[] row = matrix[rowIndex];
                double sum = 0d;
                foreach (SparseEntry entry in row)
                {
                    sum += entry.GetValue() * searchDirection[entry.GetColumnIndex()];
                }

                product[rowIndex] = sum;
            }
            {
                double residualNorm = 0d;
                foreach (double value in residual)
                {
                    residualNorm += value * value;
                }
                {
                    double productNorm = 0d;
                    foreach (double value in product)
                    {
                        productNorm += value * value;
                    }

                    // A zero |A p|² leaves the step length undefined; this also covers an empty
                    // matrix or a zero starting residual, and the current solution is kept.
                    if (productNorm == 0d)
                    {
                        break;
                    }

                    // Step length |r|² / |A p|², where r is the normal-equation residual; |A p|²
                    // equals pᵀAᵀA p, so this is the conjugate-gradient step for AᵀA.
                    double alpha = residualNorm / productNorm;
                    for (int column = 0; column < columnCount; column++)
                    {
                        solution[column] += alpha * searchDirection[column];
                    }

                    // The old residual is saved before residual is zeroed and rebuilt as old r −
                    // alpha·Aᵀ(A p), avoiding a new full product with the solution.
                    for (int column = 0; column < columnCount; column++)
                    {
                        previousResidual[column] = residual[column];
                        residual[column] = 0d;
                    }

                    for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
                    {
                        SparseEntry[] row = matrix[rowIndex];
                        double scaled = alpha * product[rowIndex];
                        foreach (SparseEntry entry in row)
                        {
                            residual[entry.GetColumnIndex()] -= scaled * entry.GetValue();
                        }
                    }

                    // Both accumulators are reused: residualNorm becomes the new |r|² and
                    // productNorm the old |r|², and their ratio gives beta.
                    residualNorm = 0d;
                    productNorm = 0d;
                    for (int column = 0; column < columnCount; column++)
                    {
                        residual[column] += previousResidual[column];
                        residualNorm += residual[column] * residual[column];
                        productNorm += previousResidual[column] * previousResidual[column];
                    }

                    if (residualNorm < tolerance)
                    {
                        break;
                    }

                    // New direction is the new residual plus beta times the previous direction.
                    double beta = residualNorm / productNorm;
                    for (int column = 0; column < columnCount; column++)
                    {
                        searchDirection[column] = residual[column] + beta * searchDirection[column];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Solves only for the columns listed in freeColumns, while every other column keeps its
    /// current value in solution; a null freeColumns solves all columns. Listing a column twice
    /// makes Dictionary.Add throw, and each listed column must be a valid index into solution.
    /// </summary>
    public static void SolveLeastSquaresSubset(SparseEntry[][] matrix, double[] solution, double[] rhs, IEnumerable<int> freeColumns, int maxIterations, double tolerance)
    {
        if (matrix == null)
        {
            throw new System.ArgumentNullException("a");
        }

        if (solution == null)
        {
            throw new System.ArgumentNullException("x");
        }

        if (rhs == null)
        {
            throw new System.ArgumentNullException("b");
        }

        if (freeColumns == null)
        {
            SolveLeastSquares(matrix, solution, rhs, maxIterations, tolerance);
            return;
        }

        // Free columns get compact indices in enumeration order, and their current values seed the
        // reduced solve: listing 7 then 2 maps 7 to 0 and 2 to 1.
        var columnMap = new Dictionary<int, int>();
        var subsetSolution = new List<double>();
        foreach (int column in freeColumns)
        {
            columnMap.Add(column, columnMap.Count);
            subsetSolution.Add(solution[column]);
        }

        var subsetRows = new List<SparseEntry[]>();
        var subsetRhs = new List<double>();
        // A row with no free column cannot affect the free unknowns, so it is dropped and the
        // reduced system may have fewer rows.
        for (int rowIndex = 0; rowIndex < matrix.Length; rowIndex++)
        {
            SparseEntry[] row = matrix[rowIndex];
            bool usesFreeColumn = false;
            foreach (SparseEntry entry in row)
            {
                if (columnMap.ContainsKey(entry.GetColumnIndex()))
                {
                    usesFreeColumn = true;
                    break;
                }
            }

            // Fixed columns move to the right-hand side at their current values: entries (column
            // 0, 2) and (column 3, 1) with rhs 10, free set {3} and solution[0] = 4 become one
            // entry on mapped column 0 with rhs 10 − 4·2 = 2.
            if (usesFreeColumn)
            {
                double rowRhs;
                List<SparseEntry> entries;
                rowRhs = rhs[rowIndex];
                entries = new List<SparseEntry>();
                foreach (SparseEntry entry in row)
                {
                    if (columnMap.TryGetValue(entry.GetColumnIndex(), out int mappedColumn))
                    {
                        List<SparseEntry> target = entries;
                        SparseEntry mapped = new SparseEntry();
                        mapped.SetColumnIndex(mappedColumn);
                        mapped.SetValue(entry.GetValue());
                        target.Add(mapped);
                    }
                    else
                    {
                        rowRhs -= solution[entry.GetColumnIndex()] * entry.GetValue();
                    }
                }

                subsetRows.Add(entries.ToArray());
                subsetRhs.Add(rowRhs);
            }
        }

        // After the reduced solve, results are copied back through the column map, and fixed
        // columns are left untouched.
        double[] result = subsetSolution.ToArray();
        SolveLeastSquares(subsetRows.ToArray(), result, subsetRhs.ToArray(), maxIterations, tolerance);
        foreach (KeyValuePair<int, int> pair in columnMap)
        {
            solution[pair.Key] = result[pair.Value];
        }
    }

    /// <summary>
    /// Finds three abscissas pointA, pointB, pointC with the value at pointB no greater than at
    /// either outer point, so a minimum lies between pointA and pointC. It walks downhill using
    /// golden-ratio expansion steps and parabolic extrapolation, and returns the points and their
    /// values through the ref and out parameters.
    /// </summary>
    private static void BracketMinimum(ref double pointA, ref double pointB, out double pointC, out double valueA, out double valueB,
        out double valueC, Func<double, double> function)
    {
        valueA = function(pointA);
        valueB = function(pointB);
        // Orders the first two points so that moving from pointA to pointB is downhill; the values
        // are swapped along with the points.
        if (valueB > valueA)
        {
            double swap = pointA;
            pointA = pointB;
            pointB = swap;
            swap = valueB;
            valueB = valueA;
            valueA = swap;
        }

        // First guess for the third point goes past pointB by 1.618034 times the current gap: with
        // pointA 0 and pointB 1 it lands at 2.618034.
        pointC = pointB + 1.618034 * (pointB - pointA);
        valueC = function(pointC);
        // Loops while pointC is still lower than pointB, that is, until the three points enclose a
        // dip.
        while (valueB > valueC)
        {
            // termR and termQ give the vertex of the parabola through the three points; the
            // denominator keeps the sign of termQ − termR but is held at magnitude 1E-20 or more,
            // so a degenerate parabola does not divide by zero.
            double termR = (pointB - pointA) * (valueB - valueC);
            double termQ = (pointB - pointC) * (valueB - valueA);
            double candidate = pointB - ((pointB - pointC) * termQ - (pointB - pointA) * termR) /
                (2d * Sign(System.Math.Max(System.Math.Abs(termQ - termR), 1E-20), termQ - termR));
            // Parabolic jumps may go no further beyond pointB than 100 times the current
            // pointB-to-pointC gap.
            double limit = pointB + 100d * (pointC - pointB);
            double candidateValue;
            // Candidate strictly between pointB and pointC: below valueC gives the bracket
            // (pointB, candidate, pointC); above valueB gives (pointA, pointB, candidate);
            // otherwise a golden expansion step replaces it.
            if ((pointB - candidate) * (candidate - pointC) > 0d)
            {
                candidateValue = function(candidate);
                if (candidateValue < valueC)
                {
                    pointA = pointB;
                    pointB = candidate;
                    valueA = valueB;
                    valueB = candidateValue;
                    return;
                }

                if (candidateValue > valueB)
                {
                    pointC = candidate;
                    valueC = candidateValue;
                    return;
                }

                candidate = pointC + 1.618034 * (pointC - pointB);
                candidateValue = function(candidate);
            }
            else if ((pointC - candidate) * (candidate - limit) > 0d)
            {
                // Candidate between pointC and the limit; if it is still below pointC, the points
                // shift forward and a further golden step is taken from the new pointC.
                candidateValue = function(candidate);
                if (candidateValue < valueC)
                {
                    pointB = pointC;
                    pointC = candidate;
                    candidate = pointC + 1.618034 * (pointC - pointB);
                    valueB = valueC;
                    valueC = candidateValue;
                    candidateValue = function(candidate);
                }
            }
            else if ((candidate - limit) * (limit - pointC) >= 0d)
            {
                // A candidate at or beyond the limit is clamped to the limit.
                candidate = limit;
                candidateValue = function(candidate);
            }
            else
            {
                // Reached when the parabola points back past pointC or is otherwise unusable;
                // falls back to golden expansion.
                candidate = pointC + 1.618034 * (pointC - pointB);
                candidateValue = function(candidate);
            }

            // Drops the oldest point and shifts the triple forward before the loop retests whether
            // pointC has risen above pointB.
            pointA = pointB;
            pointB = pointC;
            pointC = candidate;
            valueA = valueB;
            valueB = valueC;
            valueC = candidateValue;
        }
    }

    /// <summary>
    /// Returns the absolute value of magnitude carrying the sign of sign: Sign(3, −0.5) is −3 and
    /// Sign(−3, 0) is 3; a NaN sign gives the negative result because the comparison fails.
    /// </summary>
    private static double Sign(double magnitude, double sign)
    {
        if (!(sign >= 0d))
        {
            return -System.Math.Abs(magnitude);
        }

        return System.Math.Abs(magnitude);
    }

    /// <summary>
    /// Refines a bracketed minimum using values and derivatives: lower and upper hold the shrinking
    /// interval, best is the lowest point found, second the previous best and third the one before.
    /// Secant steps on the derivative from second and third are tried first; when they leave the
    /// interval, go uphill or shrink too slowly, it bisects toward the side the slope at best
    /// points down to. Returns the value at the minimum and writes its abscissa to minimum.
    /// </summary>
    private static double BrentMinimize(double pointA, double pointB, double pointC, Func<double, double> function,
        Func<double, double> derivative, double tolerance, out double minimum)
    {
        int maxIterations = 100;
        double epsilon = 1E-10;
        double lower = pointA < pointC ? pointA : pointC;
        double upper = pointA > pointC ? pointA : pointC;
        double start = pointB;
        double third = start;
        double second = start;
        double best = start;
        double startValue = function(best);
        double bestValue = startValue;
        double thirdValue = startValue;
        double secondValue = startValue;
        double startSlope = derivative(best);
        double bestSlope = startSlope;
        double thirdSlope = startSlope;
        double secondSlope = startSlope;
        double previousStep = 0d;
        double step = 0d;
        for (int iteration = 0; iteration < maxIterations; iteration++)
        {
            double middle = 0.5 * (lower + upper);
            // Mixed relative and absolute tolerance: with tolerance 0.0002 and best 5, tolerance1
            // is 0.001 plus 1E-10, and steps shorter than that are not resolved.
            double tolerance1 = tolerance * System.Math.Abs(best) + epsilon;
            double tolerance2 = 2d * tolerance1;
            // Convergence test comparing best with the interval midpoint, made before any new
            // evaluation on each pass.
            if (System.Math.Abs(best - middle) <= tolerance2 - 0.5 * (upper - best))
            {
                minimum = best;
                return bestValue;
            }

            double candidate;
            double candidateValue;
            double candidateSlope;
            // Secant steps are tried only when the recorded earlier step exceeds tolerance1;
            // otherwise the method bisects.
            if (System.Math.Abs(previousStep) > tolerance1)
            {
                double step1 = 2d * (upper - lower);
                double step2 = step1;
                // Each secant step is where the line through two slope values crosses zero; equal
                // slopes leave the step at twice the interval width, which lands outside the
                // interval and is rejected.
                if (secondSlope != bestSlope)
                {
                    step1 = (second - best) * bestSlope / (bestSlope - secondSlope);
                }

                if (thirdSlope != bestSlope)
                {
                    step2 = (third - best) * bestSlope / (bestSlope - thirdSlope);
                }

                double candidate1 = best + step1;
                double candidate2 = best + step2;
                // A secant step is accepted only if it stays strictly inside the interval and
                // moves against the slope at best, that is, downhill.
                bool accept1 = (lower - candidate1) * (candidate1 - upper) > 0d && bestSlope * step1 <= 0d;
                bool accept2 = (lower - candidate2) * (candidate2 - upper) > 0d && bestSlope * step2 <= 0d;
                double olderStep = previousStep;
                previousStep = step;
                if (accept1 || accept2)
                {
                    if (accept1 && accept2)
                    {
                        // When both steps are acceptable, the shorter one is taken.
                        step = System.Math.Abs(step1) < System.Math.Abs(step2) ? step1 : step2;
                    }
                    else
                    {
                        step = accept1 ? step1 : step2;
                    }

                    // The chosen step must be at most half the step from two passes earlier, which
                    // forces progress; otherwise the method bisects.
                    if (System.Math.Abs(step) <= System.Math.Abs(0.5 * olderStep))
                    {
                        candidate = best + step;
                        // A step landing within tolerance2 of either end is replaced by a minimal
                        // step toward the midpoint.
                        if (candidate - lower < tolerance2 || upper - candidate < tolerance2)
                        {
                            step = Sign(tolerance2, middle - best);
                        }
                    }
                    else
                    {
                        // Bisection: a non-negative slope means the function falls to the left, so
                        // half the distance to lower is taken, otherwise half the distance to
                        // upper.
                        previousStep = bestSlope >= 0d ? lower - best : upper - best;
                        step = 0.5 * previousStep;
                    }
                }
                else
                {
                    previousStep = bestSlope >= 0d ? lower - best : upper - best;
                    step = 0.5 * previousStep;
                }
            }
            else
            {
                previousStep = bestSlope >= 0d ? lower - best : upper - best;
                step = 0.5 * previousStep;
            }

            // Steps shorter than tolerance1 are lengthened to tolerance1 in the same direction; if
            // even that point is worse than best, best is returned without another derivative
            // call.
            if (System.Math.Abs(step) >= tolerance1)
            {
                candidate = best + step;
                candidateValue = function(candidate);
            }
            else
            {
                candidate = best + Sign(tolerance1, step);
                candidateValue = function(candidate);
                if (candidateValue > bestValue)
                {
                    minimum = best;
                    return bestValue;
                }
            }

            candidateSlope = derivative(candidate);
            // An improvement moves the interval end on the far side of the old best up to it and
            // shifts best, second and third down by one.
            if (candidateValue <= bestValue)
            {
                if (candidate >= best)
                {
                    lower = best;
                }
                else
                {
                    upper = best;
                }

                third = second;
                thirdValue = secondValue;
                thirdSlope = secondSlope;
                second = best;
                secondValue = bestValue;
                secondSlope = bestSlope;
                best = candidate;
                bestValue = candidateValue;
                bestSlope = candidateSlope;
            }
            else
            {
                // A worse point still narrows the interval on its side and may replace second or
                // third, keeping the lowest non-best points for later secant steps.
                if (candidate < best)
                {
                    lower = candidate;
                }
                else
                {
                    upper = candidate;
                }

                if (candidateValue <= secondValue || second == best)
                {
                    third = second;
                    thirdValue = secondValue;
                    thirdSlope = secondSlope;
                    second = candidate;
                    secondValue = candidateValue;
                    secondSlope = candidateSlope;
                }
                else if (candidateValue < thirdValue || third == best || third == second)
                {
                    third = candidate;
                    thirdValue = candidateValue;
                    thirdSlope = candidateSlope;
                }
            }
        }

        minimum = 0d;
        return 0d;
    }

    /// <summary>
    /// Minimizes function along origin + t·direction from the starting pair t = 0 and t = 1, then
    /// writes the result into the vectors held by the context: direction is scaled by the best t
    /// and origin is advanced by it. minimumValue receives the function value there.
    /// </summary>
    private static void LineMinimize(VectorSlice origin, VectorSlice direction, out double minimumValue, Func<VectorSlice, double> function, Action<VectorSlice, VectorSlice> derivative,
        double tolerance = 0.0002)
    {
        // The context bundles origin, direction and callbacks so they can be bound as one-argument
        // delegates for the scalar routines.
        LineSearchContext context = new LineSearchContext();
        context.Function = function;
        context.Origin = origin;
        context.Direction = direction;
        context.Gradient = derivative;
        Func<double, double> evaluate = context.EvaluateAlong;
        Func<double, double> slope = context.GradientAlong;
        double pointA = 0d;
        double pointB = 1d;
        BracketMinimum(ref pointA, ref pointB, out double pointC, out double valueA, out double valueB, out double valueC, evaluate);
        double minimum;
        minimumValue = BrentMinimize(pointA, pointB, pointC, evaluate, slope, tolerance, out minimum);
        // Each component is scaled first, so the scaled value is what gets added to origin.
        for (int index = 0; index < context.Direction.Dimension(); index++)
        {
            context.Direction[index] = context.Direction[index] * minimum;
            context.Origin[index] = context.Origin[index] + context.Direction[index];
        }
    }

    /// <summary>
    /// Minimizes function over p in place by nonlinear conjugate gradients with a Polak–Ribière
    /// coefficient and a line search along each direction. derivative must write the gradient at
    /// its first argument into its second. Ends when the relative change in value between line
    /// searches is within tolerance, when the previous gradient is zero, after maxIterations
    /// passes, or when callback returns false.
    /// </summary>
    public static void MinimizeConjugateGradient(Func<VectorSlice, double> function, Action<VectorSlice, VectorSlice> derivative, VectorSlice p, double tolerance = 1E-05, int maxIterations = 200,
        double epsilon = 1E-10, Func<int, VectorSlice, bool> callback = null)
    {
        if (function == null)
        {
            throw new System.ArgumentNullException("function");
        }

        if (derivative == null)
        {
            throw new System.ArgumentNullException("derivative");
        }

        if (p == null)
        {
            throw new System.ArgumentNullException("p");
        }

        int dimension = p.Dimension();
        VectorSlice gradient = new VectorSlice(dimension);
        VectorSlice conjugate = new VectorSlice(dimension);
        VectorSlice direction = new VectorSlice(dimension);
        // direction first receives the gradient; gradient then stores its negation, and conjugate
        // and direction both start as steepest descent.
        double previousValue = function(p);
        derivative(p, direction);
        for (int index = 0; index < dimension; index++)
        {
            double value;
            gradient[index] = value = -direction[index];
            conjugate[index] = value;
            direction[index] = value;
        }

        for (int iteration = 0; iteration < maxIterations; iteration++)
        {
            LineMinimize(p, direction, out double currentValue, function, derivative, 0.0002);
            // Relative stopping test: with previous value 10, current 9.99995 and tolerance 1E-05,
            // the left side is 0.0001 and the right about 0.0002, so the search stops; epsilon
            // keeps the test usable when both values are near zero.
            if (2d * System.Math.Abs(currentValue - previousValue) <= tolerance * (System.Math.Abs(currentValue) + System.Math.Abs(previousValue) + epsilon))
            {
                return;
            }

            previousValue = currentValue;
            // direction serves as scratch: derivative overwrites its scaled contents with the
            // gradient at the new p.
            derivative(p, direction);
            double numerator = 0d;
            double denominator = 0d;
            // Because gradient still holds the negated previous gradient, the sums give (g_new −
            // g_old)·g_new over |g_old|², the Polak–Ribière ratio.
            for (int index = 0; index < dimension; index++)
            {
                denominator += gradient[index] * gradient[index];
                numerator += (direction[index] + gradient[index]) * direction[index];
            }

            // A zero previous gradient marks a stationary point and leaves the ratio undefined, so
            // the search stops.
            if (denominator == 0d)
            {
                return;
            }

            // New direction is the negated new gradient plus gamma times the previous conjugate
            // direction; a negative gamma is used as is.
            double gamma = numerator / denominator;
            for (int index = 0; index < dimension; index++)
            {
                gradient[index] = -direction[index];
                double value;
                conjugate[index] = value = gradient[index] + gamma * conjugate[index];
                direction[index] = value;
            }

            // The callback gets the zero-based pass index and the updated p after each line search
            // that did not meet the stopping test; returning false stops early.
            if (callback != null && !callback(iteration, p))
            {
                break;
            }
        }
    }

    /// <summary>
    /// One stored nonzero of a sparse row: its column and coefficient. The solvers use the column
    /// index directly as an array index.
    /// </summary>
    public class SparseEntry
    {
        private int columnIndex;

        private double value;

        public int GetColumnIndex()
        {
            return columnIndex;
        }

        public void SetColumnIndex(int index)
        {
            columnIndex = index;
        }

        public double GetValue()
        {
            return value;
        }

        public void SetValue(double newValue)
        {
            value = newValue;
        }
    }

    /// <summary>
    /// Binds one line search's origin, direction, objective and gradient so they can be exposed as
    /// functions of the scalar step.
    /// </summary>
    private sealed class LineSearchContext
    {
        public Func<VectorSlice, double> Function;

        public VectorSlice Origin;

        public VectorSlice Direction;

        public Action<VectorSlice, VectorSlice> Gradient;

        internal double EvaluateAlong(double step)
        {
            return Function(Origin + step * Direction);
        }

        /// <summary>
        /// Directional derivative at origin + step·direction: the full gradient goes into a fresh
        /// vector on each call and is dotted with direction.
        /// </summary>
        internal double GradientAlong(double step)
        {
            VectorSlice gradient = new VectorSlice(Origin.Dimension());
            Gradient(Origin + step * Direction, gradient);
            return gradient.Dot(Direction);
        }
    }
}

/// <summary>
/// An infinite line given by a point and a direction that the constructor normalizes; the
/// projection and distance formulas rely on that unit length. default(Line3D) skips the constructor
/// and so has a zero direction.
/// </summary>
internal struct Line3D : IEquatable<Line3D>
{
    private Vector3D point;

    private Vector3D direction;

    public Vector3D GetPoint()
    {
        return point;
    }

    public Vector3D GetDirection()
    {
        return direction;
    }

    public Line3D(Vector3D point, Vector3D direction)
    {
        this.point = point;
        this.direction = direction;
        this.direction.Normalize();
    }

    public static bool operator ==(Line3D a, Line3D b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(Line3D a, Line3D b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        if (obj is Line3D line)
        {
            return Equals(line);
        }

        return false;
    }

    /// <summary>
    /// Compares lines as point sets: directions must compare equal or opposite under Vector3D's ==,
    /// and the offset between the stored points must lie along the direction, tested as squared
    /// projection equal to squared length with no tolerance. Point (0,0,0) direction (1,0,0) and
    /// point (3,0,0) direction (−1,0,0) give offset (−3,0,0) and 9 = 9, so they are equal.
    /// </summary>
    public bool Equals(Line3D other)
    {
        if (direction == other.direction || direction == -other.direction)
        {
            Vector3D offset = point - other.point;
            double projection = Vector3D.Dot(offset, direction);
            return projection * projection == offset.LengthSq();
        }

        return false;
    }

    /// <summary>
    /// Foot of the perpendicular from target, found by projecting target − point onto the unit
    /// direction.
    /// </summary>
    public Vector3D ProjectPoint(Vector3D target)
    {
        Vector3D vector = target - GetPoint();
        return GetPoint() + Vector3D.Dot(vector, GetDirection()) * GetDirection();
    }

    /// <summary>
    /// Squared perpendicular distance, left after removing the along-line component: for a line
    /// through the origin along x and target (2,3,0), the remainder is (0,−3,0) and the result is
    /// 9.
    /// </summary>
    public double DistanceSquared(Vector3D target)
    {
        Vector3D vector = new Vector3D(target.X, target.Y, target.Z) - new Vector3D(GetPoint().X, GetPoint().Y, GetPoint().Z);
        return (Vector3D.Dot(vector, GetDirection()) * GetDirection() - vector).LengthSq();
    }

    public double Distance(Vector3D target)
    {
        return Math.Sqrt(DistanceSquared(target));
    }

    /// <summary>
    /// Builds a symmetric 4×4 matrix Q such that, for a homogeneous point (x, y, z, 1), the product
    /// [x y z 1]·Q·[x y z 1]ᵀ is the squared distance to the line, so quadrics of several lines can
    /// be summed. The cross product of point with point + direction equals point × direction and
    /// supplies the linear and constant terms.
    /// </summary>
    public Matrix4x42 ToQuadric()
    {
        Vector3D secondPoint = new Vector3D(point.X + direction.X, point.Y + direction.Y, point.Z + direction.Z);
        double a00 = direction.Y * direction.Y + direction.Z * direction.Z;
        double a11 = direction.X * direction.X + direction.Z * direction.Z;
        double a22 = direction.X * direction.X + direction.Y * direction.Y;
        double a01 = (0.0 - direction.X) * direction.Y;
        double a02 = (0.0 - direction.X) * direction.Z;
        double a12 = (0.0 - direction.Y) * direction.Z;
        double a03 = direction.Z * (point.Z * secondPoint.X - point.X * secondPoint.Z) - direction.Y * (point.X * secondPoint.Y - point.Y * secondPoint.X);
        double a13 = direction.Z * (point.Z * secondPoint.Y - point.Y * secondPoint.Z) - direction.X * (point.Y * secondPoint.X - point.X * secondPoint.Y);
        double a23 = direction.Y * (point.Y * secondPoint.Z - point.Z * secondPoint.Y) - direction.X * (point.Z * secondPoint.X - point.X * secondPoint.Z);
        double a33 = (point.Y * secondPoint.Z - point.Z * secondPoint.Y) * (point.Y * secondPoint.Z - point.Z * secondPoint.Y) + (point.Z * secondPoint.X - point.X * secondPoint.Z) * (point.Z * secondPoint.X - point.X * secondPoint.Z) + (point.X * secondPoint.Y - point.Y * secondPoint.X) * (point.X * secondPoint.Y - point.Y * secondPoint.X);

        return new Matrix4x42(a00, a01, a02, a03, a01, a11, a12, a13, a02, a12, a22, a23, a03, a13, a23, a33);
    }

    /// <summary>
    /// Finds the point minimizing the sum of squared distances to all lines. Throws on null or
    /// empty input; one line returns its stored point. Returns false only when the normal matrix
    /// has no inverse and the lines are not all equal, with intersection set to the first line's
    /// point. lines is enumerated several times, so it must yield the same items each time.
    /// </summary>
    public static bool TryIntersect(IEnumerable<Line3D> lines, out Vector3D intersection)
    {
        if (lines == null)
        {
            throw new System.ArgumentNullException("lines");
        }

        int count = lines.Count();
        if (count == 0)
        {
            throw new System.ArgumentException("Number of lines must be >= 1");
        }

        if (count == 1)
        {
            intersection = lines.Single().GetPoint();
        }
        else
        {
            // Each line adds three rows (d·dᵀ − I) with right-hand side (d·dᵀ − I)·point; for unit
            // d this block applied to x − point is minus the part of x − point perpendicular to
            // the line, so the least-squares solution minimizes the summed squared distances.
            var matrix = new Matrix(count * 3, 3);
            var vector = new VectorSlice(count * 3);
            int index = 0;
            foreach (Line3D line in lines)
            {
                Vector3D dir = line.GetDirection();
                Vector3D pt = line.GetPoint();
                matrix.SetValue(3 * index, 0, dir.X * dir.X - 1.0);
                matrix.SetValue(3 * index, 1, dir.Y * dir.X);
                matrix.SetValue(3 * index, 2, dir.Z * dir.X);
                matrix.SetValue(3 * index + 1, 0, dir.X * dir.Y);
                matrix.SetValue(3 * index + 1, 1, dir.Y * dir.Y - 1.0);
                matrix.SetValue(3 * index + 1, 2, dir.Z * dir.Y);
                matrix.SetValue(3 * index + 2, 0, dir.X * dir.Z);
                matrix.SetValue(3 * index + 2, 1, dir.Y * dir.Z);
                matrix.SetValue(3 * index + 2, 2, dir.Z * dir.Z - 1.0);
                vector[3 * index] = pt.X * (dir.X * dir.X - 1.0) + pt.Y * dir.Y * dir.X + pt.Z * dir.Z * dir.X;
                vector[3 * index + 1] = pt.X * dir.X * dir.Y + pt.Y * (dir.Y * dir.Y - 1.0) + pt.Z * dir.Z * dir.Y;
                vector[3 * index + 2] = pt.X * dir.X * dir.Z + pt.Y * dir.Y * dir.Z + pt.Z * (dir.Z * dir.Z - 1.0);
                index++;
            }

            var transposed = new Matrix(matrix.ColumnCount, matrix.RowCount);
            matrix.CopyTo(transposed);
            // Solves the normal equations through an explicit 3×3 inverse; a null result from
            // InverseChecked sends control to the fallback below.
            Matrix inverse = (transposed * matrix).InverseChecked(false);
            if (inverse != null)
            {
                VectorSlice solution = inverse * transposed * vector;
                intersection = new Vector3D(solution[0], solution[1], solution[2]);
            }
            else
            {
                intersection = lines.First().GetPoint();
                // Distinct uses Equals and GetHashCode; if every line reduces to one, the first
                // line's point counts as a valid intersection.
                if (lines.Distinct().Count() == 1)
                {
                    return true;
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Splits lines into two groups that each meet near their own point, seeded by TryPartition and
    /// then refined by reassigning every line to the nearer point and recomputing both points, for
    /// at most 100 passes. Four or fewer lines, a failed seed split, an emptied group or a failed
    /// intersection return false with null groups and default points.
    /// </summary>
    public static bool TryRefinePartition(IEnumerable<Line3D> lines, out List<Line3D> firstGroup, out List<Line3D> secondGroup, out Vector3D firstPoint, out Vector3D secondPoint)
    {
        if (lines == null)
        {
            throw new System.ArgumentNullException("lines");
        }

        if (lines.Count() <= 4)
        {
            var none = secondGroup = null;
            firstGroup = none;
            var origin = firstPoint = default(Vector3D);
            secondPoint = firstPoint = origin;
            firstPoint = origin;
            return false;
        }

        if (!TryPartition(lines, out firstGroup, out secondGroup, out firstPoint, out secondPoint))
        {
            var none = secondGroup = null;
            firstGroup = none;
            var origin = firstPoint = default(Vector3D);
            secondPoint = firstPoint = origin;
            firstPoint = origin;
            return false;
        }

        // Group hashes stand in for comparing memberships; the loop stops once a pass reproduces
        // both hashes.
        ulong firstHash = HashLines(firstGroup);
        ulong secondHash = HashLines(secondGroup);
        int iteration;
        for (iteration = 0; iteration < 100; iteration++)
        {
            firstGroup.Clear();
            secondGroup.Clear();
            foreach (Line3D line in lines)
            {
                double firstDistance = line.DistanceSquared(firstPoint);
                double secondDistance = line.DistanceSquared(secondPoint);
                // Ties go to the second group.
                if (firstDistance < secondDistance)
                {
                    firstGroup.Add(line);
                }
                else
                {
                    secondGroup.Add(line);
                }
            }

            if (firstGroup.Count == 0 || secondGroup.Count == 0 || !TryIntersect(firstGroup, out firstPoint) || !TryIntersect(secondGroup, out secondPoint))
            {
                var none = secondGroup = null;
                firstGroup = none;
                var origin = firstPoint = default(Vector3D);
                secondPoint = firstPoint = origin;
                firstPoint = origin;
                return false;
            }

            ulong newFirstHash = HashLines(firstGroup);
            ulong newSecondHash = HashLines(secondGroup);
            if (newFirstHash == firstHash && newSecondHash == secondHash)
            {
                break;
            }

            firstHash = newFirstHash;
            secondHash = newSecondHash;
        }

        if (firstGroup.Count == 0 || secondGroup.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Seeds a two-way split: the least-squares meeting point of all lines is projected onto each
    /// line, an OrientedBoxFit is built from those projections, and a line joins the first group
    /// when its projection lies on the positive side of the fit's centroid along GetSmallestAxis,
    /// otherwise the second. Returns false if a side is empty or its meeting point cannot be found;
    /// an empty lines makes TryIntersect throw.
    /// </summary>
    public static bool TryPartition(IEnumerable<Line3D> lines, out List<Line3D> firstGroup, out List<Line3D> secondGroup, out Vector3D firstPoint, out Vector3D secondPoint)
    {
        var context = new ProjectionContext();
        firstGroup = new List<Line3D>();
        secondGroup = new List<Line3D>();
        firstPoint = default(Vector3D);
        secondPoint = default(Vector3D);
        // The success flag is ignored; the fallback point still serves as a center to project.
        TryIntersect(lines, out context.Center);
        var projected = lines.Select(context.ProjectCenter).ToList();
        var fit = new OrientedBoxFit(projected);
        Vector3D axis = fit.GetSmallestAxis();
        int index = 0;
        foreach (Line3D line in lines)
        {
            // projected is indexed in step with a second enumeration of lines, so lines must
            // enumerate in the same order both times.
            if (Vector3D.Dot(projected[index] - fit.GetCentroid(), axis) > 0.0)
            {
                firstGroup.Add(line);
            }
            else
            {
                secondGroup.Add(line);
            }

            index++;
        }

        if (firstGroup.Count == 0 || secondGroup.Count == 0 || !TryIntersect(firstGroup, out firstPoint) || !TryIntersect(secondGroup, out secondPoint))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shifts the running hash left by 17 and right by 14, ORs the two, then XORs in each line's
    /// hash, so the result depends on the order of the lines.
    /// </summary>
    private static ulong HashLines(IEnumerable<Line3D> lines)
    {
        ulong hash = 0uL;
        foreach (Line3D line in lines)
        {
            hash = (hash << 17) | (hash >> 14);
            hash ^= (ulong)line.GetHashCode();
        }

        return hash;
    }

    public override int GetHashCode()
    {
        return point.GetHashCode() ^ direction.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("Point=({0}), Direction=({1})", GetPoint(), GetDirection());
    }

    /// <summary>
    /// Holds the center so ProjectCenter can be passed to Select as a method group.
    /// </summary>
    private sealed class ProjectionContext
    {
        public Vector3D Center;

        internal Vector3D ProjectCenter(Line3D line)
        {
            return line.ProjectPoint(Center);
        }
    }
}
