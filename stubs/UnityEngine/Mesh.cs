// Stands in for Unity's UnityEngine.Mesh: keeps its vertices, triangles, UVs and normals; bounds follow the vertices.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];

        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set
            {
                vertexArray = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles => (int[])triangleArray.Clone();

        public List<Vector3> uv { get; private set; } = new List<Vector3>();

        public Vector3[] normals { get; private set; } = new Vector3[0];

        public Bounds bounds { get; private set; }

        public void SetTriangles(List<int> triangles, int submesh) => triangleArray = triangles.ToArray();

        public void SetUVs(int channel, List<Vector3> uvs) => uv = new List<Vector3>(uvs);

        /// <summary>Each vertex normal is the normalised sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                Vector3 a = vertexArray[triangleArray[i]];
                Vector3 face = Vector3.Cross(vertexArray[triangleArray[i + 1]] - a, vertexArray[triangleArray[i + 2]] - a);
                for (int k = 0; k < 3; k++)
                {
                    sums[triangleArray[i + k]] = sums[triangleArray[i + k]] + face;
                }
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normals = sums;
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        private void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = default(Bounds);
                return;
            }
            Vector3 min = vertexArray[0];
            Vector3 max = vertexArray[0];
            foreach (Vector3 v in vertexArray)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds(0.5f * (min + max), max - min);
        }
    }
}
