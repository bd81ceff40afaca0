/// <summary>
/// Holds three strings that StringDecoder decodes once, when the class is first used, and returns
/// them through three accessors.
/// </summary>
internal static class LabelSet
{
    /// <summary>
    /// Decoded in a static initializer, so a decoding failure shows up as a
    /// TypeInitializationException on first access.
    /// </summary>
    private static readonly string firstLabel = StringDecoder.Decode(new byte[] { 1, 100, 50, 57, 121, 98, 71, 81, 117, 89, 50, 49, 109 });

    private static readonly string secondLabel = StringDecoder.Decode(new byte[] { 1, 98, 71, 70, 117, 90, 71, 49, 104, 99, 109, 116, 122, 76, 109, 78, 116, 90, 103, 61, 61 });

    private static readonly string thirdLabel = StringDecoder.Decode(new byte[] { 1, 100, 109, 86, 117, 100, 87, 86, 116, 89, 88, 66, 122, 76, 109, 78, 116, 90, 103, 61, 61 });

    public static string FirstLabel() => LabelSet.firstLabel;

    public static string SecondLabel() => LabelSet.secondLabel;

    public static string ThirdLabel() => LabelSet.thirdLabel;
}
