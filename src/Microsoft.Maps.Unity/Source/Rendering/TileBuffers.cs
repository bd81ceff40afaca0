using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The triangles and vertices a model tile was built from.
/// </summary>
internal class TileBuffers
{
    public List<int> Triangles { get; set; }

    public Vector3[] Vertices { get; set; }

    public int DetailLevel { get; set; }
}
