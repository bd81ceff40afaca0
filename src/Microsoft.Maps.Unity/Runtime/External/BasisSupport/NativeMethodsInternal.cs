using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native method import for the iOS library.
/// </summary>
[GeneratedCode("NativeMethods", "1.0.0.0")]
internal class NativeMethodsInternal
{
    private const string LibraryName = "__Internal";
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "BASIS_Transcode", ExactSpelling = true)]
    internal static extern int BASIS_Transcode(nint basisData, int size, int targetTexture, nint data, ref int transcodedSize);
}
