/*
 * Holds a mesh's index list and two vertex collections by reference. The getters follow field
 * order, so GetVertices returns uvs and GetVertexNormals returns vertices.
 */
using System.Collections.Generic;
using UnityEngine;

internal class MeshBuffers
{
    private readonly List<int> triangles;
    private readonly Vector3[] uvs;
    private readonly List<Vector3> vertices;

    public List<int> GetIndices() => triangles;

    public Vector3[] GetVertices() => uvs;

    public List<Vector3> GetVertexNormals() => vertices;

    public MeshBuffers(List<int> triangles, Vector3[] uvs, List<Vector3> vertices)
    {
        this.triangles = triangles;
        this.uvs = uvs;
        this.vertices = vertices;
    }
}
