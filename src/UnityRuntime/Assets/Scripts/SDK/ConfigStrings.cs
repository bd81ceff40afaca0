/// <summary>
/// Holds string values as static fields, each computed by passing a fixed byte array to
/// StringDecoder.Decode. The field initializers run once, when the class is first initialized, so
/// each value is decoded a single time and later reads return the stored string. The fields are
/// internal and not readonly, so any code in the assembly can assign a new value, which every later
/// reader then sees. The class holds no logic of its own, and only StringDecoder decides what each
/// string is.
/// </summary>
internal class ConfigStrings
{
    internal static string ConfigValue01 = StringDecoder.Decode(new byte[] { 1, 81, 51, 74, 108, 89, 88, 82, 108, 84, 87, 57, 107, 90, 87, 120, 85, 97, 87, 120, 108 });
    internal static string ConfigValue02 = StringDecoder.Decode(new byte[] { 1, 81, 51, 74, 108, 89, 88, 82, 108, 84, 87, 86, 122, 97, 65, 61, 61 });
    internal static string ConfigValue03 = StringDecoder.Decode(new byte[] { 1, 85, 72, 74, 118, 89, 50, 86, 122, 99, 48, 49, 118, 90, 71, 86, 115, 86, 71, 108, 115, 90, 86, 82, 108, 101, 72, 82, 49, 99, 109, 86, 69, 89, 88, 82, 104 });
    internal static string ConfigValue04 = StringDecoder.Decode(new byte[] { 1, 86, 87, 53, 106, 99, 110, 86, 117, 89, 50, 104, 85, 97, 87, 120, 108, 86, 71, 86, 52, 100, 72, 86, 121, 90, 85, 82, 104, 100, 71, 69, 61 });
    internal static string ConfigValue05 = StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 117, 90, 88, 74, 104, 100, 71, 86, 78, 97, 88, 66, 78, 89, 88, 65, 61 });
    internal static string ConfigValue06 = StringDecoder.Decode(new byte[] { 1, 86, 72, 74, 104, 98, 110, 78, 106, 98, 50, 82, 108, 81, 109, 70, 122, 97, 88, 78, 85, 97, 87, 120, 108, 86, 71, 86, 52, 100, 72, 86, 121, 90, 85, 82, 104, 100, 71, 69, 61 });
    internal static string ConfigValue07 = StringDecoder.Decode(new byte[] { 1, 84, 87, 86, 122, 97, 69, 70, 117, 90, 70, 82, 108, 101, 72, 82, 49, 99, 109, 86, 68, 99, 109, 86, 104, 100, 71, 108, 118, 98, 103, 61, 61 });
    internal static string ConfigValue08 = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 100, 71, 108, 115, 90, 81, 61, 61 });
    internal static string ConfigValue09 = StringDecoder.Decode(new byte[] { 1, 99, 51, 86, 105, 90, 71, 57, 116, 89, 87, 108, 117 });
    internal static string ConfigValue10 = StringDecoder.Decode(new byte[] { 1, 100, 71, 108, 115, 90, 85, 108, 107 });
    internal static string ConfigValue11 = StringDecoder.Decode(new byte[] { 1, 97, 50, 86, 53 });
    internal static string ConfigValue12 = StringDecoder.Decode(new byte[] { 1, 90, 50, 86, 117, 83, 87, 81, 61 });
    internal static string ConfigValue13 = StringDecoder.Decode(new byte[] { 1, 98, 71, 70, 53, 90, 88, 74, 122 });
    internal static string ConfigValue14 = StringDecoder.Decode(new byte[] { 1, 98, 71, 70, 117, 90, 51, 86, 104, 90, 50, 85, 61 });
    internal static string ConfigValue15 = StringDecoder.Decode(new byte[] { 1, 99, 109, 86, 110, 97, 87, 57, 117 });
    internal static string ConfigValue16 = StringDecoder.Decode(new byte[] { 1, 86, 86, 77, 61 });
    internal static string ConfigValue17 = StringDecoder.Decode(new byte[] { 1, 90, 87, 52, 61 });
    internal static string ConfigValue18 = StringDecoder.Decode(new byte[] { 1, 82, 71, 70, 48, 89, 85, 70, 106, 89, 50, 86, 122, 99, 119, 61, 61 });
    internal static string ConfigValue19 = StringDecoder.Decode(new byte[] { 1, 83, 50, 86, 53, 73, 71, 53, 118, 100, 67, 66, 122, 100, 88, 66, 119, 98, 51, 74, 48, 90, 87, 81, 117 });
}
