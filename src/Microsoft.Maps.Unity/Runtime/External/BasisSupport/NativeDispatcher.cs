/*
 * Passes a Basis transcode request to the native binding picked by a NativeVariant value,
 * forwarding the buffers, format code and size reference unchanged and returning the native result
 * code as is.
 */
using System;

/// <summary>
/// Accesses the various Basis transcoding libraries.
/// </summary>
internal class NativeDispatcher
    {
        internal static int Transcode(nint basisData, int size, int targetTexture, nint data, ref int n, NativeVariant o)
        {
            #region Switch

            switch (o)
            {
                case NativeVariant.WIN_X86:
                    return NativeMethodsX86.BASIS_Transcode(basisData, size, targetTexture, data, ref n);
                case NativeVariant.ANDROID:
                    return NativeMethodsDefault.BASIS_Transcode(basisData, size, targetTexture, data, ref n);
                case NativeVariant.IOS:
                    return NativeMethodsInternal.BASIS_Transcode(basisData, size, targetTexture, data, ref n);
                // WIN_X64 shares a branch with default, so any variant not listed above goes to
                // the x64 library.
                case NativeVariant.WIN_X64:
                default:
                    return NativeMethodsX64.BASIS_Transcode(basisData, size, targetTexture, data, ref n);
            }

            #endregion
        }
    }
