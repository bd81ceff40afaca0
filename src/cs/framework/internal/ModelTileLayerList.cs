/*
 * Typed list of model tile layers that adds no members.
 */
using Microsoft.Maps.Unity;

internal class ModelTileLayerList : TileLayerList<ModelTileLayer>
{
}
