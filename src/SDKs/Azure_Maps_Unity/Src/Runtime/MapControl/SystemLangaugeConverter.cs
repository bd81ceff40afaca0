using System.Globalization;
using UnityEngine;

/// <summary>
/// Converts a Unity system language to a culture code or an LCID.
/// </summary>
internal static class SystemLangaugeConverter
{
    // Culture names in the order of SystemLanguage's values.
    private static readonly string[] CultureNames =
    {
        "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl", "en", "et", "fo", "fi", "fr", "de", "el", "he", "hu", "is",
        "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt", "ro", "ru", "hr", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi",
        "zh-Hans", "zh-Hant"
    };

    private static string ToCultureName(SystemLanguage language)
    {
        int index = (int)language;
        return index >= 0 && index < CultureNames.Length ? CultureNames[index] : "en";
    }

    /// <summary> The culture code of the language in the region, e.g. "en-US" </summary>
    public static string ToCultureCode(SystemLanguage language, string region)
    {
        return string.IsNullOrEmpty(region) ? ToCultureName(language) : ToCultureName(language) + "-" + region;
    }

    public static int ToLcid(SystemLanguage language)
    {
        return CultureInfo.GetCultureInfo(ToCultureName(language)).LCID;
    }
}
