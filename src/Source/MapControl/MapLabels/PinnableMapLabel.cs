/*
 * Wraps a MapLabel in the IPinnable interface so the map renderer can track it. The wrapper holds
 * the label and exposes its GameObject and Transform. It also stores the Mercator coordinate, the
 * map-local position and the positioned flag that MapLabelLayer reads when it shows labels.
 */
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// Pinnable wrapper storing positioning information for a map label.
/// </summary>
internal class PinnableMapLabel : IPinnable
{
    private readonly MapLabel parent;

    public PinnableMapLabel(MapLabel parent)
    {
        this.parent = parent;
    }

    public GameObject GetLabelObject()
    {
        return GetMapLabel().gameObject;
    }

    public Transform GetLabelTransform()
    {
        return GetLabelObject().transform;
    }

    public MapLabel GetMapLabel()
    {
        return parent;
    }

    public Vector3 PositionInMapLocalSpace
    {
        get;
        set;
    }

    public MercatorCoordinate MercatorCoordinate
    {
        get;
        set;
    }

    /// <summary>
    /// Every label reports altitude 0 relative to Terrain.
    /// </summary>
    public AltitudeReference AltitudeReference
    {
        get { return AltitudeReference.Terrain; }
    }

    public double Altitude
    {
        get { return 0; }
    }

    public bool HasBeenFullyPositioned
    {
        get;
        set;
    }
}
