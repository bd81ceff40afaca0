namespace Microsoft.Maps.Unity
{
    using Microsoft.Geospatial;
    using UnityEngine;

    /// <summary>
    /// Something placed on the map at a Mercator coordinate; the map positions it in its local space.
    /// </summary>
    internal interface IPinnable
    {
        Vector3 PositionInMapLocalSpace { get; set; }

        MercatorCoordinate MercatorCoordinate { get; set; }

        AltitudeReference AltitudeReference { get; }

        double Altitude { get; }

        bool HasBeenFullyPositioned { get; set; }
    }
}
