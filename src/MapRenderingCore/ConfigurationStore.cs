/*
 * Holds flat string key/value configuration in a dictionary that uses the default ordinal,
 * case-sensitive string comparer. Values can be set, merged from another store, looked up, or used
 * as URI templates filled from a value map.
 */
using System;
using System.Collections.Generic;

/// <summary> A class to resolve configuration URL that contain keyed values within a given object </summary>
internal class ConfigurationStore
{
    private readonly Dictionary<string, string> advancedDictionary = new Dictionary<string, string>();

    /// <summary>
    /// Fetches the template stored at path and fills it through StringFormatter. Any
    /// KeyNotFoundException from either step, including a missing path, is rethrown as a
    /// ConfigurationException with the original exception kept as the inner exception.
    /// </summary>
    public Uri GetUri<T>(string path, Dictionary<string, T> values)
    {
        try
        {
            return new Uri(StringFormatter.FormatTemplate(this.Get(path), values));
        }
        catch (KeyNotFoundException e)
        {
            throw new ConfigurationException("Configuration contains replacement string that was not provided.", e);
        }
    }

    public string Get(string key)
    {
        string result;
        if (!this.advancedDictionary.TryGetValue(key, out result))
        {
            throw new KeyNotFoundException("Configuration is missing key '" + key + "'.");
        }

        return result;
    }

    public void Set(string key, string value)
        => this.advancedDictionary[key] = value;

    /// <summary>
    /// The incoming store wins: keys already present here are overwritten by its values.
    /// </summary>
    public void Merge(ConfigurationStore configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        foreach (KeyValuePair<string, string> s in configuration.advancedDictionary)
        {
            this.advancedDictionary[s.Key] = s.Value;
        }
    }

    public bool HasKey(string configurationKey) => this.advancedDictionary.ContainsKey(configurationKey);
}
