/// <summary>
/// Base of the named segments a cache holds.
/// </summary>
internal abstract class CacheEntry
{
}
