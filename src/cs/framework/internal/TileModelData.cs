/*
 * Bundles what one model tile needs: its texture data, its mesh buffers and an origin point that
 * GetCenter returns. All three are fixed at construction.
 */
using Microsoft.Geospatial.VectorMath;
using System.Collections.Concurrent;
using UnityEngine;

internal class TileModelData
{
    private readonly TextureData modelTexture;
    private readonly MeshBuffers mesh;
    private readonly Vector3D originPoint;

    public TextureData GetTexture() => modelTexture;

    public MeshBuffers GetGeometry() => mesh;

    public Vector3D GetCenter() => originPoint;

    public TileModelData(TextureData modelTexture, MeshBuffers mesh, Vector3D originPoint)
    {
        this.modelTexture = modelTexture;
        this.mesh = mesh;
        this.originPoint = originPoint;
    }
}
