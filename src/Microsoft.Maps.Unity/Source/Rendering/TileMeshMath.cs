using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// Places model tile vertices: they are kept relative to the mesh centre, which becomes the tile's position.
/// </summary>
internal static class TileMeshMath
{
    public static void ComputeTransform(TileId tileId, Vector3D center, out Matrix4x42 transform, out Vector3D position)
    {
        transform = Matrix4x42.CreateTranslation(Vector3D.Zero);
        position = center;
    }

    public static UnityEngine.Vector3 TransformPoint(ref Matrix4x42 transform, ref Vector3F point)
    {
        Vector3D result = transform.TransformPerspective(point.ToVector3D());
        return new UnityEngine.Vector3((float)result.X, (float)result.Y, (float)result.Z);
    }
}
