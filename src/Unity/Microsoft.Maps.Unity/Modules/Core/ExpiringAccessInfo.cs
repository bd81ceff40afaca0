/*
 * Immutable access details: a name, market fields read from a LookupKey, a tag list and an expiry
 * time, plus event data that carries one. A null name or null tags become empty values in the
 * constructor and again in the getters, so a default instance also reads as empty rather than
 * null. Equals, GetHashCode and both operators work from the same fields, so equal values hash
 * alike.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Access details that stay valid until an expiry time.
/// </summary>
internal readonly struct ExpiringAccessInfo : IEquatable<ExpiringAccessInfo>
{
    private readonly string name;
    private readonly LookupKey marketInfo;
    private readonly IReadOnlyList<string> tags;
    private readonly DateTime expiresAt;

    public string Name => name ?? string.Empty;

    public string Region => marketInfo.GetFirst();

    public string Currency => marketInfo.GetSecond();

    public string Segment => marketInfo.GetThird();

    public string Venue => marketInfo.GetFourth();

    public IReadOnlyList<string> Tags => tags ?? new List<string>();

    public DateTime ExpiresAt => expiresAt;

    internal ExpiringAccessInfo(string name, in LookupKey marketInfo, IReadOnlyList<string> tags, DateTime expiresAt)
    {
        this.name = name ?? string.Empty;
        this.marketInfo = marketInfo;
        this.tags = tags ?? new List<string>();
        this.expiresAt = expiresAt;
    }

    /// <summary>
    /// True only when the stored name has non-whitespace text and the current UTC time is at or
    /// before ExpiresAt; a default instance has a null name and so is always invalid.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(name) && DateTime.UtcNow <= ExpiresAt;

    public bool Equals(ExpiringAccessInfo other)
    {
        // Checks Name, Region, Currency, tag count and ExpiresAt first, then compares the tags
        // pairwise in order, so tags ["a", "b"] and ["b", "a"] are unequal.
        if (Name != other.Name ||
            Region != other.Region ||
            Currency != other.Currency ||
            Tags.Count != other.Tags.Count ||
            ExpiresAt != other.ExpiresAt)
        {
            return false;
        }

        for (int i = 0; i < Tags.Count; i++)
        {
            if (Tags[i] != other.Tags[i])
            {
                return false;
            }
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        return obj is ExpiringAccessInfo other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Folds the fields that Equals compares into one value, with the tags taken in order; the
        // multiply-add wraps on overflow in the default unchecked context.
        int hashCode = 303353676;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Region);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Currency);
        foreach (var tag in Tags)
        {
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(tag);
        }
        hashCode = hashCode * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(ExpiresAt);
        return hashCode;
    }

    public static bool operator ==(ExpiringAccessInfo left, ExpiringAccessInfo right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(ExpiringAccessInfo left, ExpiringAccessInfo right)
    {
        return !(left == right);
    }
}

/// <summary>
/// Event data carrying access details.
/// </summary>
internal class AccessInfoEventArgs : EventArgs
{
    private readonly ExpiringAccessInfo info;

    public ExpiringAccessInfo Info => info;

    internal AccessInfoEventArgs(ExpiringAccessInfo info)
    {
        this.info = info;
    }
}
