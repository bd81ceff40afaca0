/// <summary>
/// Marks a provider of encoded mercator tiles.
/// </summary>
internal interface ITileDataProvider
{
}
