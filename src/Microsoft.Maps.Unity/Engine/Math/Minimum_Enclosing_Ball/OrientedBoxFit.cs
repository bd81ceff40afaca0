/*
 * Fits principal axes to a 3D point set. The constructor does all of the work once: it computes
 * the centroid, builds a symmetric 3×3 second-moment matrix about the centroid, and takes that
 * matrix's eigen decomposition. It then stores the eigenvalues and their axes sorted in ascending
 * order. The getters only return these stored results, so an instance does not change after
 * construction.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections.Generic;
using System.Linq;

internal class OrientedBoxFit
{
    /// <summary>
    /// Each diagonal entry holds the sum of the other two squared offsets, and each off-diagonal
    /// entry holds the negated product sum. This makes the matrix trace(S)·I − S for the scatter
    /// matrix S. It shares S's eigenvectors with the eigenvalue order reversed, so the smallest
    /// eigenvalue here pairs with the direction of greatest spread.
    /// </summary>
    private Matrix covariance;
    private double pointCount;
    private Vector3D centroid;
    private double smallestEigenValue;
    private double middleEigenValue;
    private double largestEigenValue;
    private Vector3D smallestAxis;
    private Vector3D middleAxis;
    private Vector3D largestAxis;

    public Matrix GetCovariance()
    {
        return covariance;
    }

    public double GetPointCount()
    {
        return pointCount;
    }

    public Vector3D GetCentroid()
    {
        return centroid;
    }

    public double GetSmallestEigenValue()
    {
        return smallestEigenValue;
    }

    public double GetMiddleEigenValue()
    {
        return middleEigenValue;
    }

    public double GetLargestEigenValue()
    {
        return largestEigenValue;
    }

    public Vector3D GetSmallestAxis()
    {
        return smallestAxis;
    }

    public Vector3D GetMiddleAxis()
    {
        return middleAxis;
    }

    public Vector3D GetLargestAxis()
    {
        return largestAxis;
    }

    public OrientedBoxFit(IEnumerable<Vector3D> points)
    {
        if (points == null)
        {
            throw new ArgumentNullException("points");
        }

        pointCount = points.Count();
        // The sequence is enumerated three times (by Count, by Aggregate and by the loop below),
        // so it must yield the same points each time. An empty sequence makes Aggregate throw
        // InvalidOperationException.
        centroid = points.Aggregate((p, q) => p + q) / pointCount;

        double c00 = 0, c01 = 0, c02 = 0;
        double c11 = 0, c12 = 0, c22 = 0;

        foreach (var point in points)
        {
            var p = point - centroid;
            var px2 = p.X * p.X;
            var py2 = p.Y * p.Y;
            var pz2 = p.Z * p.Z;
            c00 += py2 + pz2;
            c11 += pz2 + px2;
            c22 += px2 + py2;
            c01 += p.X * p.Y;
            c12 += p.Y * p.Z;
            c02 += p.Z * p.X;
        }

        covariance = new Matrix(3, 3);
        covariance.SetValue(0, 0, c00);
        covariance.SetValue(0, 1, -c01);
        covariance.SetValue(0, 2, -c02);

        covariance.SetValue(1, 0, -c01);
        covariance.SetValue(1, 1, c11);
        covariance.SetValue(1, 2, -c12);

        covariance.SetValue(2, 0, -c02);
        covariance.SetValue(2, 1, -c12);
        covariance.SetValue(2, 2, c22);

        // Compute the eigenvalues and vectors of the 3x3 covariance matrix.
        // Because the matrix is symmetric, the eigenvalues are all real values,
        // the eigenvectors are all mutually orthogonal, and we can sort the
        // eigenvalues and their associated eigenvectors from minimum to maximum
        // values [based on what is often called the "spectral decomposition theorem": https://en.wikipedia.org/wiki/Eigendecomposition_of_a_matrix#Real_symmetric_matrices].
        VectorSlice matrixEigenvalues;
        Matrix matrixEigenvectors;
        covariance.Eigen(out matrixEigenvalues, out matrixEigenvectors);
        // The axes below are read as rows of this inverse. For an orthogonal eigenvector matrix,
        // the inverse is the transpose.
        matrixEigenvectors = matrixEigenvectors.InverseChecked(false);

        var indexedEigenvalues = new List<Tuple<double, int>>
        {
            Tuple.Create(matrixEigenvalues[0], 0),
            Tuple.Create(matrixEigenvalues[1], 1),
            Tuple.Create(matrixEigenvalues[2], 2)
        };

        // Each eigenvalue keeps its original index so that its eigenvector can be found after
        // sorting. For eigenvalues [5, 1, 3], the sorted order is indices 1, 2, 0. Tied values may
        // come out in either order.
        indexedEigenvalues.Sort((a, b) => a.Item1.CompareTo(b.Item1));

        smallestEigenValue = matrixEigenvalues[indexedEigenvalues[0].Item2];
        middleEigenValue = matrixEigenvalues[indexedEigenvalues[1].Item2];
        largestEigenValue = matrixEigenvalues[indexedEigenvalues[2].Item2];

        smallestAxis = new Vector3D(matrixEigenvectors.GetValue(indexedEigenvalues[0].Item2, 0), matrixEigenvectors.GetValue(indexedEigenvalues[0].Item2, 1), matrixEigenvectors.GetValue(indexedEigenvalues[0].Item2, 2));
        middleAxis = new Vector3D(matrixEigenvectors.GetValue(indexedEigenvalues[1].Item2, 0), matrixEigenvectors.GetValue(indexedEigenvalues[1].Item2, 1), matrixEigenvectors.GetValue(indexedEigenvalues[1].Item2, 2));
        largestAxis = new Vector3D(matrixEigenvectors.GetValue(indexedEigenvalues[2].Item2, 0), matrixEigenvectors.GetValue(indexedEigenvalues[2].Item2, 1), matrixEigenvectors.GetValue(indexedEigenvalues[2].Item2, 2));
    }
}
