using System.Collections.Generic;

/// <summary>
/// Internal extensions for working with dictionary types.
/// </summary>
internal static class DictionaryExtensions
{
    /// <summary>
    /// Gets a value from a dictionary by the specified key, or returns the specified default value if the
    /// dictionary does not contain an item with the specified key.
    /// </summary>
    /// <typeparam name="T0">Type of key.</typeparam>
    /// <typeparam name="T1">Type of value.</typeparam>
    /// <param name="self">The dictionary from which to retrieve the value.</param>
    /// <param name="key">The key of the value to retrieve.</param>
    /// <param name="defaultValue">The default value to use if the dictionary does not contain an item with the specified key.</param>
    /// <returns>The value of the item with the specified key, or <paramref name="defaultValue"/> if a matching key does not exist.</returns>
    internal static T1 GetValueOrDefault<T0, T1>(this Dictionary<T0, T1> self, T0 key, T1 defaultValue)
    {
        // TryGetValue throws ArgumentNullException for a null key. A key that is present always
        // returns its stored value, even when that value equals the type's default.
        if (!self.TryGetValue(key, out T1 result))
        {
            return defaultValue;
        }

        return result;
    }
}
