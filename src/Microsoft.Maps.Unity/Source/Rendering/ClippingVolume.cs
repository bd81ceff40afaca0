/*
 * Describes a box-shaped clipping region taken from a transform and passes its parameters to
 * shaders. The constructor captures the position, the up axis, and two planes through that
 * position whose normals are the right and forward axes. It also stores half-extents scaled by the
 * transform's lossy scale. Both Apply methods compute plane normals for a given target and a size
 * vector, then write the same six shader properties to a property block or a material.
 */
using UnityEngine;

internal struct ClippingVolume
{
    /// <summary>
    /// Multiplies the half-extents sent to the shader, shrinking them by 0.01%.
    /// </summary>
    internal const float EdgeInsetFactor = 0.9999f;

    static readonly int clippingVolumePosition = Shader.PropertyToID("_ClippingVolumePosition");
    static readonly int clippingVolumeNormals = Shader.PropertyToID("_ClippingVolumeNormals");
    static readonly int clippingVolumeUp = Shader.PropertyToID("_ClippingVolumeUp");
    static readonly int clippingVolumeFadeDistance = Shader.PropertyToID("_ClippingVolumeFadeDistance");
    static readonly int clippingVolumeColor = Shader.PropertyToID("_ClippingVolumeColor");
    static readonly int clippingVolumeSize = Shader.PropertyToID("_ClippingVolumeSize");
    /// <summary>
    /// Shared by every instance. Each ComputeClippingParams call overwrites it and hands out the
    /// same array, so its values hold only until the next call.
    /// </summary>
    static readonly Vector4[] normals = new Vector4[2];

    private readonly Vector3 planePosition;
    private readonly float fadeDistance;
    private readonly Vector3 planeUp;
    private Plane planeRight;
    private Plane planeForward;
    private readonly Vector2 origin;
    private readonly Vector2 scale;

    internal ClippingVolume(Transform worldSpaceTransformOfPlane, Vector2 horizontalUnitSize, float verticalFade)
    {
        this.planePosition = worldSpaceTransformOfPlane.position;

        planeRight = new Plane(worldSpaceTransformOfPlane.right, planePosition);
        planeForward = new Plane(worldSpaceTransformOfPlane.forward, planePosition);
        planeUp = worldSpaceTransformOfPlane.up;

        // Example: unit size (2,4) with lossy scale x=3 and z=5 gives HalfSize (1,2) and
        // ScaledSize (3,10).
        this.origin = 0.5f * horizontalUnitSize;
        this.scale = new Vector2(worldSpaceTransformOfPlane.lossyScale.x * this.origin.x, worldSpaceTransformOfPlane.lossyScale.z * this.origin.y);
        // The vertical fade scales with the transform's y scale.
        this.fadeDistance = worldSpaceTransformOfPlane.lossyScale.y * verticalFade;
    }

    internal readonly Vector2 HalfSize => origin;

    internal readonly Vector2 ScaledSize => scale;

    internal void ApplyToPropertyBlock(MaterialPropertyBlock m, Vector3 target, float opacity, Color modifier, bool facingHoloLens2)
    {
        ComputeClippingParams(target, facingHoloLens2, out Vector4[] n, out Vector3 scale);

        m.SetVector(clippingVolumePosition, planePosition);
        m.SetVectorArray(clippingVolumeNormals, n);
        m.SetVector(clippingVolumeUp, planeUp);
        m.SetFloat(clippingVolumeFadeDistance, opacity);
        m.SetColor(clippingVolumeColor, modifier);
        m.SetVector(clippingVolumeSize, scale);
    }

    internal void ApplyToMaterial(Material m, Vector3 target, float opacity, Color modifier, bool facingHoloLens2)
    {
        ComputeClippingParams(target, facingHoloLens2, out Vector4[] n, out Vector3 scale);

        m.SetVector(clippingVolumePosition, planePosition);
        m.SetVectorArray(clippingVolumeNormals, n);
        m.SetVector(clippingVolumeUp, planeUp);
        m.SetFloat(clippingVolumeFadeDistance, opacity);
        m.SetColor(clippingVolumeColor, modifier);
        m.SetVector(clippingVolumeSize, scale);
    }

    internal void ComputeClippingParams(Vector3 target, bool facingHoloLens2, out Vector4[] n, out Vector3 scale)
    {
        Vector3 pointFromClippingPlaneToTarget = planePosition - target;
        // The sign is -1 when the target is on the negative side of the plane, so the sent normal
        // points toward the target's side when facingHoloLens2 is true and away from it otherwise.
        float signX = Vector3.Dot(pointFromClippingPlaneToTarget, planeRight.normal) > 0 ? -1 : 1;
        signX *= facingHoloLens2 ? 1 : -1;
        float signY = Vector3.Dot(pointFromClippingPlaneToTarget, planeForward.normal) > 0 ? -1 : 1;
        signY *= facingHoloLens2 ? 1 : -1;

        normals[0] = signX * planeRight.normal;
        normals[1] = signY * planeForward.normal;

        n = normals;
        // The z component carries the vertical fade distance; with ScaledSize (3,10), x and y
        // become 2.9997 and 9.999.
        scale = new Vector3(EdgeInsetFactor * ScaledSize.x, EdgeInsetFactor * ScaledSize.y, this.fadeDistance);
    }
}
