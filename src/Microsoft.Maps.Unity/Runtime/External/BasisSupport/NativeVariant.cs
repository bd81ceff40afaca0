/// <summary>
/// The native transcoder library that NativeDispatcher calls.
/// </summary>
internal enum NativeVariant
{
    WIN_X86,
    WIN_X64,
    ANDROID,
    IOS
}
