/// <summary>
/// The source of a hit recorded in a <see cref="HitList"/>.
/// </summary>
internal interface IHitSource
{
}
