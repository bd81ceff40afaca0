using System;
using System.Collections.Generic;
using Microsoft.Geospatial.VectorMath;

internal class Mesh2 : IDisposable
{
    private bool disposed;
    private Vector3F[] rawVertices;
    private System.Collections.Generic.List<System.Collections.Generic.List<int>> triangleStrips;
    private System.Collections.Generic.List<System.Collections.Generic.List<int>> triangleFans;
    private System.Collections.Generic.List<int> triangleIndices;
    private readonly System.Collections.Generic.Dictionary<string, string> properties;
    private Vector3F[] normals;
    private Vector2F[] colors;
    private float[] opacities;
    private Vector2F[] secondaryColors;
    private Vector3F[] tangents;
    private ulong[] ids;
    private Shape material;
    private Vector2F[] highlights;
    private Frame texture;
    private Handedness space;
    private Vector3D center;

    /// <summary>
    /// Gets the data representing the vertices in the mesh. This property can be null, and is not required in all use cases.
    /// </summary>
    public Vector3F[] GetRawVertices()
    {
        return this.rawVertices;
    }
    public void SetRawVertices(Vector3F[] value)
    {
        this.rawVertices = value;
    }

    /// <summary>
    /// Convenience method to get the number of vertices in the <see cref="GetRawVertices"/>.
    /// </summary>
    /// <returns>The number of vertices in the <see cref="GetRawVertices"/>, or 0 if the <see cref="GetRawVertices"/> is null.</returns>
    public int GetVertexCount()
    {
        return this.GetRawVertices()?.Length ?? 0;
    }

    public System.Collections.Generic.List<System.Collections.Generic.List<int>> GetTriangleStrips()
    {
        return this.triangleStrips;
    }
    public void SetTriangleStrips(System.Collections.Generic.List<System.Collections.Generic.List<int>> value)
    {
        this.triangleStrips = value;
    }
    public System.Collections.Generic.List<System.Collections.Generic.List<int>> GetTriangleFans()
    {
        return this.triangleFans;
    }
    public void SetTriangleFans(System.Collections.Generic.List<System.Collections.Generic.List<int>> value)
    {
        this.triangleFans = value;
    }
    public System.Collections.Generic.List<int> GetTriangleIndices()
    {
        return this.triangleIndices;
    }
    public void SetTriangleIndices(System.Collections.Generic.List<int> value)
    {
        this.triangleIndices = value;
    }
    public System.Collections.Generic.Dictionary<string, string> GetProperties()
    {
        return this.properties;
    }
    public Vector3F[] GetNormals()
    {
        return this.normals;
    }
    public void SetNormals(Vector3F[] value)
    {
        this.normals = value;
    }
    public Vector2F[] GetColors()
    {
        return this.colors;
    }
    public void SetColors(Vector2F[] value)
    {
        this.colors = value;
    }
    public float[] GetOpacities()
    {
        return this.opacities;
    }
    public void SetOpacities(float[] value)
    {
        this.opacities = value;
    }
    public Vector2F[] GetSecondaryColors()
    {
        return this.secondaryColors;
    }
    public void SetSecondaryColors(Vector2F[] value)
    {
        this.secondaryColors = value;
    }
    public Vector3F[] GetTangents()
    {
        return this.tangents;
    }
    public void SetTangents(Vector3F[] value)
    {
        this.tangents = value;
    }
    public ulong[] GetIds()
    {
        return this.ids;
    }
    public void SetIds(ulong[] value)
    {
        this.ids = value;
    }
    public Shape GetMaterial()
    {
        return this.material;
    }
    public void SetMaterial(Shape value)
    {
        this.material = value;
    }
    public Vector2F[] GetHighlights()
    {
        return this.highlights;
    }
    public void SetHighlights(Vector2F[] value)
    {
        this.highlights = value;
    }
    /// <summary>
    /// Gets the texture for this Mesh.
    /// </summary>
    /// <remarks>Note that this may be null, as some meshes do not have an assigned texture.</remarks>
    public Frame GetTexture()
    {
        return this.texture;
    }
    /// <summary>
    /// Sets the texture for this Mesh.
    /// </summary>
    /// <remarks>
    /// Note that this may be null, as some meshes do not have an assigned texture.
    /// </remarks>
    public void SetTexture(Frame value)
    {
        this.texture = value;
    }
    public Handedness GetSpace()
    {
        return this.space;
    }
    private void SetSpace(Handedness value)
    {
        this.space = value;
    }
    /// <summary>
    /// Returns true if this mesh has raw vertices and at least one non-empty index list, and all of its non-null per-vertex arrays match the vertex count.
    /// </summary>
    public bool IsValid()
    {
        bool valid = this.GetRawVertices() != null && (this.GetTriangleStrips().Count != 0 || this.GetTriangleFans().Count != 0 || this.GetTriangleIndices().Count != 0);
        if (this.GetRawVertices() != null)
        {
            valid = (valid && (this.GetNormals() == null || this.GetRawVertices().Length == this.GetNormals().Length));
            valid = (valid && (this.GetColors() == null || this.GetRawVertices().Length == this.GetColors().Length));
            valid = (valid && (this.GetOpacities() == null || this.GetRawVertices().Length == this.GetOpacities().Length));
            valid = (valid && (this.GetSecondaryColors() == null || this.GetRawVertices().Length == this.GetSecondaryColors().Length));
            valid = (valid && (this.GetTangents() == null || this.GetRawVertices().Length == this.GetTangents().Length));
            valid = (valid && (this.GetIds() == null || this.GetRawVertices().Length == this.GetIds().Length));
        }
        return valid;
    }

    /// <summary>
    /// Gets the offset added to each vertex.
    /// </summary>
    public Vector3D GetCenter()
    {
        return this.center;
    }
    /// <summary>
    /// Sets the offset added to each vertex.
    /// </summary>
    public void SetCenter(Vector3D value)
    {
        this.center = value;
    }

    /// <summary>
    /// Gets the average of the positions of all the vertices in this mesh, w/ the <see cref="GetCenter"/> offset applied.
    /// </summary>
    public Vector3D GetCentroid()
    {
        if (this.GetRawVertices() == null)
        {
            return new Vector3D(0.0, 0.0, 0.0);
        }
        double sumX = 0.0;
        double sumY = 0.0;
        double sumZ = 0.0;
        foreach (var fatVertex in this.GetRawVertices())
        {
            sumX += (double)fatVertex.X;
            sumY += (double)fatVertex.Y;
            sumZ += (double)fatVertex.Z;
        }
        return this.GetCenter() + new Vector3D(sumX / (double)this.GetVertexCount(), sumY / (double)this.GetVertexCount(), sumZ / (double)this.GetVertexCount());
    }

    public Mesh2(Handedness coordinateSystem)
    {
        this.SetTriangleStrips(new System.Collections.Generic.List<System.Collections.Generic.List<int>>());
        this.SetTriangleFans(new System.Collections.Generic.List<System.Collections.Generic.List<int>>());
        this.SetTriangleIndices(new System.Collections.Generic.List<int>());
        this.properties = new System.Collections.Generic.Dictionary<string, string>();
        this.SetSpace(coordinateSystem);
    }
    /// <summary>
    /// Initializes a new Mesh that stores the given vertices relative to the given offset.
    /// </summary>
    /// <param name="coordinateSystem">Defines the coordinate system used to interpret the given data.</param>
    /// <param name="vertices">Each vertex position in the mesh.</param>
    /// <param name="offset">The offset subtracted from each vertex position.</param>
    public Mesh2(Handedness coordinateSystem, Vector3D[] vertices, Vector3D offset)
        : this(coordinateSystem)
    {
        if (vertices == null)
        {
            throw new ArgumentNullException("vertices");
        }
        this.SetRawVertices(new Vector3F[vertices.Length]);
        this.SetCenter(offset);

        for (int i = 0; i < vertices.Length; i++)
        {
            this.GetRawVertices()[i] = new Vector3F(vertices[i] - offset);
        }
    }

    /// <summary>
    /// Gets the vertices from the <see cref="GetRawVertices"/> with the <see cref="GetCenter"/> offset applied.
    /// </summary>
    /// <exception cref="InvalidOperationException">Throws an exception if the <see cref="GetRawVertices"/> is null.</exception>
    /// <returns>The requested vertices.</returns>
    public Vector3D[] GetWorldVertices()
    {
        var rawVertices = this.GetRawVertices();
        if (rawVertices == null)
        {
            throw new InvalidOperationException("RawVertices must be non-null.");
        }
        var vertices = new Vector3D[rawVertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = rawVertices[i].ToVector3D() + this.GetCenter();
        }
        return vertices;
    }

    /// <summary>
    /// Switches the mesh to the other coordinate system and reverses the winding of its triangles, fans and strips.
    /// </summary>
    public void ReverseWinding()
    {
        this.SetSpace((this.GetSpace() == Handedness.RightHanded) ? Handedness.LeftHanded : Handedness.RightHanded);
        // Renumber triangle vertices
        if (this.GetTriangleIndices() != null)
        {
            for (int i = 0; i + 2 < this.GetTriangleIndices().Count; i += 3)
            {
                var temp = this.GetTriangleIndices()[i];
                this.GetTriangleIndices()[i] = this.GetTriangleIndices()[i + 1];
                this.GetTriangleIndices()[i + 1] = temp;
            }
        }

        var adjacencyLists = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
        // Reverse triangle fans
        if (this.GetTriangleFans() != null)
        {
            foreach (var normalAdjacencyList in this.GetTriangleFans())
            {
                var reversedAdjacencyList = new System.Collections.Generic.List<int>(normalAdjacencyList.Count);

                if (normalAdjacencyList.Count >= 1)
                {
                    reversedAdjacencyList.Add(normalAdjacencyList[0]);

                    for (int i = 1; i < normalAdjacencyList.Count; i++)
                    {
                        reversedAdjacencyList.Add(normalAdjacencyList[normalAdjacencyList.Count - i]);
                    }
                }
                adjacencyLists.Add(reversedAdjacencyList);
            }
            this.SetTriangleFans(adjacencyLists);
        }

        // Reverse triangle strips
        if (this.GetTriangleStrips() != null)
        {
            foreach (var vertexAdjacencyList in this.GetTriangleStrips())
            {
                vertexAdjacencyList.Insert(0, vertexAdjacencyList[0]);
            }
        }
    }
    /// <summary>
    /// Converts the <see cref="GetTriangleStrips"/> into <see cref="GetTriangleIndices"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">Throws an exception if the strips, the indices or the raw vertices are null.</exception>
    /// <remarks>"Triangles" that have fewer than three unique vertices are excluded from the calculation.</remarks>
    [MinimumLevel(HintKind.Required, false)]
    public void RemoveDegenerateFaces()
    {
        if (this.GetTriangleStrips() == null)
        {
            throw new InvalidOperationException();
        }
        if (this.GetTriangleIndices() == null)
        {
            throw new InvalidOperationException();
        }
        if (this.GetRawVertices() == null)
        {
            throw new InvalidOperationException();
        }

        var initialNumberOfIndices = 0;
        foreach (var adjacencyList in this.GetTriangleStrips())
        {
            initialNumberOfIndices += 3 * (adjacencyList.Count - 2);
        }

        if (initialNumberOfIndices == 0)
        {
            return;
        }

        var outputRenderedIndices = new System.Collections.Generic.List<int>(initialNumberOfIndices + this.GetTriangleIndices().Count);
        outputRenderedIndices.AddRange(this.GetTriangleIndices());

        foreach (var adjacencyList in this.GetTriangleStrips())
        {
            for (int i = 0; i < adjacencyList.Count - 2; i++)
            {
                // Exclude "triangles" that have fewer than three unique vertices.
                if (!this.GetRawVertices()[adjacencyList[i]].Equals(this.GetRawVertices()[adjacencyList[i + 1]]) && !this.GetRawVertices()[adjacencyList[i]].Equals(this.GetRawVertices()[adjacencyList[i + 2]]) && !this.GetRawVertices()[adjacencyList[i + 1]].Equals(this.GetRawVertices()[adjacencyList[i + 2]]))
                {
                    // Invert indices for every other triangle to orient them correctly.
                    if (i % 2 == 0)
                    {
                        outputRenderedIndices.Add(adjacencyList[i]);
                        outputRenderedIndices.Add(adjacencyList[i + 1]);
                        outputRenderedIndices.Add(adjacencyList[i + 2]);
                    }
                    else
                    {
                        outputRenderedIndices.Add(adjacencyList[i + 1]);
                        outputRenderedIndices.Add(adjacencyList[i]);
                        outputRenderedIndices.Add(adjacencyList[i + 2]);
                    }
                }
            }
        }

        // The strips are no longer needed once the indices have been calculated.
        this.GetTriangleStrips().Clear();
        this.SetTriangleIndices(outputRenderedIndices);
    }

    /// <summary>
    /// Removes the triangles from the <see cref="GetTriangleIndices"/> whose three vertices share the same color.
    /// </summary>
    public void RemoveMatchingFaces()
    {
        if (this.GetColors() == null || this.GetColors().Length == 0)
        {
            return;
        }

        var outputRenderedIndices = new List<int>();
        for (int i = 0; i < this.GetTriangleIndices().Count; i += 3)
        {
            if (!this.GetColors()[this.GetTriangleIndices()[i]].Equals(this.GetColors()[this.GetTriangleIndices()[i + 1]]) || !this.GetColors()[this.GetTriangleIndices()[i + 2]].Equals(this.GetColors()[this.GetTriangleIndices()[i + 1]]))
            {
                outputRenderedIndices.Add(this.GetTriangleIndices()[i]);
                outputRenderedIndices.Add(this.GetTriangleIndices()[i + 1]);
                outputRenderedIndices.Add(this.GetTriangleIndices()[i + 2]);
            }
        }
        this.SetTriangleIndices(outputRenderedIndices);
    }
    /// <summary>
    /// Releases all resource used by this <see cref="Mesh2"/> object.
    /// </summary>
    public void Dispose()
    {
        this.ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="Mesh2"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">Indicates whether the only unmanaged resources should be released, or if both managed and unmanaged resources should be released - pass in true to release both, pass in false to only free unmanaged resources.</param>
    protected virtual void ReleaseResources(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                // Deletes the texture since this class has ownership.
                this.GetTexture()?.Dispose();
            }
            this.disposed = true;
        }
    }
}
