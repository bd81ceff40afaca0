/// <summary>
/// Marks a segment that answers spatial entity queries.
/// </summary>
internal interface IEntityCache
{
}
