/// <summary>
/// Base of the data caches (the V8 grid cache and the FLT data file), so that entries can be attached to either.
/// </summary>
internal abstract class CacheBase
{
}
