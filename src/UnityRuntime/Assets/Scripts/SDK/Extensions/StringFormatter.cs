/*
 * Expands a template in which each {text} placeholder is replaced by a parameter, and a
 * placeholder may mix literal text with inner {name} references. One pass walks the characters
 * through three parse states: output goes into one builder, the placeholder body into a second and
 * the inner name into a third. Ordered dictionary parameters are first split into a key list and a
 * value list. A placeholder that reads such a list is replayed once per element by jumping back to
 * its opening brace.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

/// <summary>
/// Formats templates containing placeholders.
/// </summary>
internal static class StringFormatter
{
    /// <summary>
    /// Splits a parameter key such as "k=v" into the name of the key list ("k") and the name of the
    /// value list ("v").
    /// </summary>
    private static readonly char[] KeyPartsDelimiter = new[] { '=' };

    private enum ParseState
    {
        Outside,
        Placeholder,
        Nested
    }

    /// <summary>
    /// Unset means the placeholder has no inner references, so its body is a required key. Found
    /// means an inner reference resolved. Missing is set whenever one fails, replaces Found, and
    /// drops the whole placeholder from the output.
    /// </summary>
    private enum ValueState
    {
        Unset,
        Found,
        Missing
    }

    /// <summary>
    /// Formats a template by replacing placeholders with values from the parameters.
    /// </summary>
    public static string FormatTemplate<T>(string format, Dictionary<string, T> parameters)
    {
        if (format == null)
        {
            throw new ArgumentNullException(nameof(format));
        }

        // Values that are ordered dictionaries are split into a list of keys and a list of values,
        // stored under the names given by the parameter's key.
        Dictionary<string, string[]> orderedParameters = null;
        if (parameters != null)
        {
            foreach (KeyValuePair<string, T> kvp in parameters)
            {
                // Only non-empty ordered dictionaries become lists, and their keys and values are
                // copied into string arrays, so they are expected to be strings.
                if (kvp.Value is OrderedDictionary collection && collection.Count > 0)
                {
                    // The limit of 2 keeps any later '=' inside the value name, and a key with no
                    // '=' gives one part, which registers only the key list.
                    string[] split = kvp.Key.Split(KeyPartsDelimiter, 2);
                    string keyKey = split.Length > 0 ? split[0] : null;
                    string valueKey = split.Length > 1 ? split[1] : null;

                    if (keyKey != null)
                    {
                        if (orderedParameters == null)
                        {
                            orderedParameters = new Dictionary<string, string[]>();
                        }

                        string[] keys = new string[collection.Keys.Count];
                        collection.Keys.CopyTo(keys, 0);
                        orderedParameters[keyKey] = keys;
                    }

                    if (valueKey != null)
                    {
                        if (orderedParameters == null)
                        {
                            orderedParameters = new Dictionary<string, string[]>();
                        }

                        string[] values = new string[collection.Values.Count];
                        collection.Values.CopyTo(values, 0);
                        orderedParameters[valueKey] = values;
                    }
                }
            }
        }

        var sb = new StringBuilder();
        var nestingSb = new StringBuilder();
        // Counts the passes still owed over the current placeholder while it reads an ordered
        // list; zero or below means no list is being walked.
        int indexInNesting = -1;
        // Holds the index of the '{' that opened the current placeholder, which is the jump target
        // for a replay.
        int restartIndex = -1;

        var location = ParseState.Outside;
        var nestingValueSource = ValueState.Unset;

        var ordinarySb = new StringBuilder();

        for (int i = 0; i < format.Length; i++)
        {
            char c = format[i];

            switch (location)
            {
                case ParseState.Outside:
                    switch (c)
                    {
                        case '{':
                            location = ParseState.Placeholder;
                            restartIndex = i;
                            nestingSb.Clear();
                            nestingValueSource = ValueState.Unset;
                            break;
                        case '}':
                            // A closing brace outside a placeholder is an error, and the code has
                            // no escape for literal braces.
                            throw new ArgumentException("Unexpected end bracket");
                        default:
                            sb.Append(c);
                            break;
                    }

                    break;

                case ParseState.Placeholder:
                    switch (c)
                    {
                        case '{':
                            location = ParseState.Nested;
                            ordinarySb.Clear();
                            break;

                        case '}':
                            location = ParseState.Outside;
                            switch (nestingValueSource)
                            {
                                case ValueState.Missing:
                                    // Continuing with location already Outside emits nothing, so
                                    // "{id={x}}" with no x yields an empty string.
                                    continue;

                                case ValueState.Unset:
                                    // With no inner references the body is the key, so "{name}"
                                    // emits the value of "name", and an absent or null value
                                    // throws.
                                    if (parameters != null && parameters.TryGetValue(nestingSb.ToString(), out T value) && value != null)
                                    {
                                        sb.Append(value.ToString());
                                        continue;
                                    }

                                    throw new KeyNotFoundException($"Key '{nestingSb}' is required but was not provided or its value is null");

                                case ValueState.Found:
                                    // For "{a{k}={v}&}" with key "k=v" holding x→1 and y→2, the
                                    // first pass appends "ax=1&" and the count drops from 2 to 1.
                                    // The parser then jumps back, and the second pass appends
                                    // "ay=2&".
                                    sb.Append(nestingSb);
                                    --indexInNesting;
                                    if (indexInNesting > 0)
                                    {
                                        if (restartIndex == -1)
                                        {
                                            throw new InvalidOperationException();
                                        }

                                        // The loop's i++ resumes just after the opening '{', so
                                        // the body is parsed again into a cleared buffer.
                                        i = restartIndex;
                                        location = ParseState.Placeholder;
                                        nestingSb.Clear();
                                        nestingValueSource = ValueState.Unset;
                                    }
                                    else
                                    {
                                        indexInNesting = -1;
                                        restartIndex = -1;
                                    }

                                    break;

                                default:
                                    continue;
                            }

                            break;

                        default:
                            nestingSb.Append(c);
                            break;
                    }

                    break;

                case ParseState.Nested:
                    switch (c)
                    {
                        case '{':
                            throw new ArgumentException("Unexpected start bracket");

                        case '}':
                            if (orderedParameters != null && orderedParameters.TryGetValue(ordinarySb.ToString(), out string[] list) && list != null)
                            {
                                // The first list read in a pass sets the count to that list's
                                // length. list[Length - count] then yields element 0 on the first
                                // pass and element 1 on the next, and every list in the body uses
                                // that same position.
                                if (indexInNesting <= 0)
                                {
                                    indexInNesting = list.Length;
                                }

                                nestingSb.Append(list[list.Length - indexInNesting]);
                                if (nestingValueSource == ValueState.Unset)
                                {
                                    nestingValueSource = ValueState.Found;
                                }
                            }
                            else if (parameters != null && parameters.TryGetValue(ordinarySb.ToString(), out T nestedValue) && nestedValue != null)
                            {
                                // A plain parameter is inserted once, and because the count stays
                                // at or below zero, the placeholder is not replayed.
                                nestingSb.Append(nestedValue.ToString());
                                if (nestingValueSource == ValueState.Unset)
                                {
                                    nestingValueSource = ValueState.Found;
                                }
                            }
                            else
                            {
                                nestingValueSource = ValueState.Missing;
                            }

                            location = ParseState.Placeholder;
                            break;

                        default:
                            ordinarySb.Append(c);
                            break;
                    }

                    break;
            }
        }

        // Text that ends inside a placeholder, such as "a{b", throws instead of returning partial
        // output.
        if (location != ParseState.Outside)
        {
            throw new ArgumentException("Missing closing brackets");
        }
        else
        {
            return sb.ToString();
        }
    }
}
