using System;
using System.Collections;
using System.Collections.Specialized;

/// <summary>
/// A request for a data generation: its entry type plus optional URL attributes. Compared by value.
/// </summary>
internal sealed class ServiceRequest : IEquatable<ServiceRequest>
{
    private readonly string entryType;
    private readonly OrderedDictionary parameters;

    public ServiceRequest(string entryType)
        : this(entryType, null)
    {
    }

    public ServiceRequest(string entryType, OrderedDictionary parameters)
    {
        this.entryType = entryType ?? throw new ArgumentNullException(nameof(entryType));
        this.parameters = parameters;
    }

    public string EntryType => entryType;

    /// <summary> The configuration key that may pin this request's generation </summary>
    public string ConfigurationKey => entryType;

    public OrderedDictionary UrlAttribute => parameters;

    public OrderedDictionary GetParameters()
    {
        return parameters;
    }

    public bool Equals(ServiceRequest other)
    {
        if (other is null || entryType != other.entryType || (parameters?.Count ?? 0) != (other.parameters?.Count ?? 0))
        {
            return false;
        }

        if (parameters != null)
        {
            foreach (DictionaryEntry entry in parameters)
            {
                if (!other.parameters.Contains(entry.Key) || !Equals(entry.Value, other.parameters[entry.Key]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public override bool Equals(object obj) => Equals(obj as ServiceRequest);

    public override int GetHashCode()
    {
        int hashCode = entryType.GetHashCode();
        if (parameters != null)
        {
            foreach (DictionaryEntry entry in parameters)
            {
                hashCode ^= entry.Key.GetHashCode() ^ (entry.Value?.GetHashCode() ?? 0);
            }
        }

        return hashCode;
    }
}
