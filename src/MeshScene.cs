/*
 * Holds a list of Mesh2 objects together with scene-wide state: an optional rotation and origin,
 * metadata, tags, a texture list, raw vertex and index byte buffers, and one coordinate
 * handedness. AddMeshes brings each incoming mesh into the scene's handedness by calling its
 * ReverseWinding when the two differ, and ReverseSpace flips the scene and every mesh together so
 * they stay matched. GetBounds collects each mesh's world positions, rotated if a rotation is set,
 * and passes them to ComputeBounds. The Purge methods forward to each mesh's own face-removal
 * method, and disposal releases only the frames in the texture list, not the meshes.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections.Generic;

internal class MeshScene : IDisposable
{
    private bool disposed;
    private Vector3D? origin;
    private readonly Dictionary<string, string> metadata;
    private string name;
    private Matrix4x42? rotation;
    private List<Mesh2> meshes;
    private List<Matrix4x42> rotations;
    private List<Frame> textures;
    private byte[] vertexData;
    private byte[] indexData;
    private Handedness space;
    private IReadOnlyList<string> tags;

    /// <summary>
    /// Makes one pass over the sequence, so a lazy enumerable is enumerated only once. min starts
    /// at double.MaxValue and max at double.MinValue so that the first vertex replaces every
    /// component; for example, (1,5,2) and (3,-1,4) give min (1,-1,2) and max (3,5,4).
    /// </summary>
    public static void ComputeBounds(IEnumerable<Vector3D> vertices, out Vector3D min, out Vector3D max)
    {
        if (vertices == null)
        {
            throw new ArgumentNullException("vertices");
        }
        int count = 0;
        min = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
        max = new Vector3D(double.MinValue, double.MinValue, double.MinValue);
        foreach (Vector3D vertex in vertices)
        {
            if (vertex.X < min.X)
            {
                min.X = vertex.X;
            }
            if (vertex.Y < min.Y)
            {
                min.Y = vertex.Y;
            }
            if (vertex.Z < min.Z)
            {
                min.Z = vertex.Z;
            }
            if (vertex.X > max.X)
            {
                max.X = vertex.X;
            }
            if (vertex.Y > max.Y)
            {
                max.Y = vertex.Y;
            }
            if (vertex.Z > max.Z)
            {
                max.Z = vertex.Z;
            }
            count++;
        }
        // The out parameters are already assigned by this point, but an empty sequence throws
        // rather than returning the inverted sentinel box.
        if (count == 0)
        {
            throw new ArgumentException("No vertices.");
        }
    }

    /// <summary>
    /// Gets the bounding box of all meshes, with the rotation applied if one is set.
    /// </summary>
    public Tuple<Vector3D, Vector3D> GetBounds()
    {
        // A scene with no meshes yields a zero-sized box at the origin instead of reaching
        // ComputeBounds, which would throw on an empty list.
        if (GetMeshes() == null || GetMeshes().Count == 0)
        {
            return new System.Tuple<Vector3D, Vector3D>(new Vector3D(0.0, 0.0, 0.0), new Vector3D(0.0, 0.0, 0.0));
        }
        // The total count only pre-sizes the list. Every mesh must have non-null raw vertices
        // here, because Length is read without a check.
        int vertexCount = 0;
        foreach (Mesh2 mesh in GetMeshes())
        {
            vertexCount += mesh.GetRawVertices().Length;
        }
        List<Vector3D> vertices = new List<Vector3D>(vertexCount);
        Matrix4x42? meshRotation = GetRotation();
        if (meshRotation != null)
        {
            foreach (Mesh2 mesh in GetMeshes())
            {
                meshRotation = GetRotation();
                // Combines the scene rotation with a translation by the mesh's center, so a raw
                // vertex gets its center offset and the rotation from one matrix, and
                // TransformPerspective applies the result.
                Matrix4x42 transform = meshRotation.Value * Matrix4x42.CreateTranslation(mesh.GetCenter());
                foreach (Vector3F vertex in mesh.GetRawVertices())
                {
                    vertices.Add(transform.TransformPerspective(vertex.ToVector3D()));
                }
            }
        }
        else
        {
            foreach (Mesh2 mesh in GetMeshes())
            {
                foreach (Vector3F vertex in mesh.GetRawVertices())
                {
                    // Without a rotation this is the same world position that
                    // Mesh2.GetWorldVertices produces: the raw vertex plus the mesh's center.
                    vertices.Add(vertex.ToVector3D() + mesh.GetCenter());
                }
            }
        }
        Vector3D min;
        Vector3D max;
        ComputeBounds(vertices, out min, out max);
        return new System.Tuple<Vector3D, Vector3D>(min, max);
    }

    public Vector3D? GetOrigin()
    {
        return this.origin;
    }

    public void SetOrigin(Vector3D? value)
    {
        this.origin = value;
    }
    public Dictionary<string, string> GetMetadata()
    {
        return this.metadata;
    }

    public string GetName()
    {
        return this.name;
    }

    public void SetName(string value)
    {
        this.name = value;
    }
    public Matrix4x42? GetRotation()
    {
        return this.rotation;
    }
    public void SetRotation(Matrix4x42? value)
    {
        this.rotation = value;
    }
    public List<Mesh2> GetMeshes()
    {
        return this.meshes;
    }
    private void SetMeshes(List<Mesh2> value)
    {
        this.meshes = value;
    }
    public List<Matrix4x42> GetRotations()
    {
        return this.rotations;
    }
    private void SetRotations(List<Matrix4x42> value)
    {
        this.rotations = value;
    }
    public List<Frame> GetTextures()
    {
        return this.textures;
    }
    private void SetTextures(List<Frame> value)
    {
        this.textures = value;
    }
    public byte[] GetVertexData()
    {
        return this.vertexData;
    }

    public void SetVertexData(byte[] value)
    {
        this.vertexData = value;
    }
    public byte[] GetIndexData()
    {
        return this.indexData;
    }

    public void SetIndexData(byte[] value)
    {
        this.indexData = value;
    }
    /// <summary>
    /// Gets the coordinate system of the meshes.
    /// </summary>
    public Handedness GetSpace()
    {
        return this.space;
    }
    private void SetSpace(Handedness value)
    {
        this.space = value;
    }
    public IReadOnlyList<string> GetTags()
    {
        return this.tags;
    }
    internal void SetTags(IReadOnlyList<string> value)
    {
        this.tags = value;
    }
    /// <summary>
    /// Creates empty mesh, rotation and texture lists so the accessors never return null from a new
    /// scene. Origin, rotation, name, tags and the byte buffers stay unset.
    /// </summary>
    public MeshScene(Handedness coordinateSystem)
    {
        this.SetSpace(coordinateSystem);
        this.SetMeshes(new List<Mesh2>());
        this.SetRotations(new List<Matrix4x42>());
        this.SetTextures(new List<Frame>());
        this.metadata = new Dictionary<string, string>();
    }
    /// <summary>
    /// Meshes are added by reference and may be changed in place: a mesh whose handedness differs
    /// gets its space flipped and its triangle, fan and strip winding reversed before it joins the
    /// list.
    /// </summary>
    public void AddMeshes(ICollection<Mesh2> meshes)
    {
        if (meshes == null)
        {
            throw new ArgumentNullException("meshes");
        }
        foreach (Mesh2 mesh in meshes)
        {
            if (mesh.GetSpace() != this.GetSpace())
            {
                mesh.ReverseWinding();
            }
            this.GetMeshes().Add(mesh);
        }
    }
    /// <summary>
    /// Each Clear method assigns a new empty list rather than emptying the old one, so a list a
    /// caller got earlier keeps its items. For textures, only the frames in the current list are
    /// disposed by ReleaseResources.
    /// </summary>
    public void ClearMeshes()
    {
        this.SetMeshes(new List<Mesh2>());
    }
    public void ClearRotations()
    {
        this.SetRotations(new List<Matrix4x42>());
    }
    public void ClearTextures()
    {
        this.SetTextures(new List<Frame>());
    }
    /// <summary>
    /// Each mesh's ReverseWinding flips that mesh's own handedness, so meshes that matched the
    /// scene before this call still match it afterward.
    /// </summary>
    public void ReverseSpace()
    {
        this.SetSpace((this.GetSpace() == Handedness.RightHanded) ? Handedness.LeftHanded : Handedness.RightHanded);
        foreach (Mesh2 mesh in this.GetMeshes())
        {
            mesh.ReverseWinding();
        }
    }
    /// <summary>
    /// Each mesh turns its strips into plain triangle indices and drops triangles that have
    /// repeated vertex positions. A mesh with null strips, indices or raw vertices throws
    /// InvalidOperationException and stops the loop.
    /// </summary>
    public void PurgeDegenerateFaces()
    {
        foreach (Mesh2 mesh in this.GetMeshes())
        {
            mesh.RemoveDegenerateFaces();
        }
    }
    /// <summary>
    /// Each mesh drops triangles whose three vertex colors are equal. Meshes with no colors are
    /// left unchanged.
    /// </summary>
    public void PurgeMatchingFaces()
    {
        foreach (Mesh2 mesh in this.GetMeshes())
        {
            mesh.RemoveMatchingFaces();
        }
    }
    /// <summary>
    /// Releases all resource used by this <see cref="MeshScene"/> object.
    /// </summary>
    public void Dispose()
    {
        this.ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Releases the unmanaged resources used by the MeshScene and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">Indicates whether the only unmanaged resources should be released, or if both managed and unmanaged resources should be released - pass in true to release both, pass in false to only free unmanaged resources.</param>
    protected virtual void ReleaseResources(bool disposing)
    {
        // The disposed flag makes repeated calls do nothing. Frames are disposed only on the
        // disposing path, and null entries in the list are skipped.
        if (!this.disposed)
        {
            if (disposing)
            {
                if (this.GetTextures() != null)
                {
                    // Deletes the textures since this class has ownership.
                    foreach (Frame frame in this.GetTextures())
                    {
                        if (frame != null)
                        {
                            frame.Dispose();
                        }
                    }
                }
            }
            this.disposed = true;
        }
    }
}
