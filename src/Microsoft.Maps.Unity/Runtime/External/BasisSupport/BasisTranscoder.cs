using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Class that handles decoding and loading mobile textures using basis universal.
/// Optionally applies any orientation info.
/// </summary>
internal class BasisTranscoder
    {
        /// <summary>
        /// Bytes reserved ahead of the PVRTC 4bpp image data when sizing buffers. The same count is
        /// skipped before reorienting, so MipChain.ProcessTexture sees only image blocks.
        /// </summary>
        private const int HeaderSize = 128;

        #region Properties

        private BasisFormat format;
        private readonly NativeVariant variant;

        /// <summary>
        /// Gets the target texture format for the transcoded Basis data.
        /// </summary>
        public BasisFormat GetFormat()
        {
            return format;
        }

        /// <summary>
        /// Sets the target texture format for the transcoded Basis data.
        /// </summary>
        public void SetFormat(BasisFormat value)
        {
            format = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BasisTranscoder"/> class.
        /// </summary>
        /// <param name="target">The target texture for the transcoded Basis data</param>
        /// <param name="nativeLoadOption"></param>
        public BasisTranscoder(BasisFormat target, ChunkOptions nativeLoadOption = ChunkOptions.Default)
        {
            SetFormat(target);
            // The native variant is fixed at construction. Only the target format can change
            // later, through SetFormat.
            variant = NativeVariantSelector.Select(nativeLoadOption);
        }

        public BasisTranscoder(ChunkOptions nativeLoadOption = ChunkOptions.Default)
        {
            // Without an explicit target, this constructor defaults to PVRTC 2bpp RGBA.
            SetFormat(BasisFormat.Pvrtc14_2BppRgba);
            variant = NativeVariantSelector.Select(nativeLoadOption);
        }

        #endregion

        #region Static public methods

        /// <summary>
        /// Accesses the stored data in a byte array of basis format and returns the width and height of the data.
        /// </summary>
        /// <param name="basisData">Byte array containing the basis data</param>
        /// <param name="width">The image width</param>
        /// <param name="height">The image height</param>
        public static void ReadHeader(byte[] basisData, out int width, out int height)
        {
            // Pinning keeps the array from moving while its address is in use. It is unpinned when
            // the using block ends.
            using (var handle = new PinnedArray<byte>(basisData, 0))
            {
                ReadImageDimensions((nint)handle, handle.GetLength(), out width, out height);
            }
        }

        /// <summary>
        /// Accesses the stored data at the location and returns the width and height of the data.
        /// </summary>
        /// <param name="data">The location of the data</param>
        /// <param name="size">The size in bytes</param>
        /// <param name="width">The image width</param>
        /// <param name="height">The image height</param>
        public static void ReadImageDimensions(IntPtr data, int size, out int width, out int height)
        {
            // The header must hold two 16-bit fields at offsets 82 and 84, so 86 bytes is the
            // least accepted. Shorter input throws before any read.
            if (size < 86)
            {
                throw new ArgumentException("Data does not contain a full header.", "size");
            }

            // Values are read as unsigned 16-bit, so width and height range from 0 to 65535.
            width = ReadInt16(data + 82);
            height = ReadInt16(data + 84);
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// Transcodes the supplied Basis data to the target texture format.
        /// Returns the transcoded data as a byte array in the supplied target texture format.
        /// </summary>
        /// <param name="basisData">A byte array containing the basis data</param>
        /// <param name="applyOrientation">Whether to change the orientation to match the Unity texture orientation</param>
        /// <param name="mipCount">The number of mip levels in the transcoded data</param>
        /// <returns>A byte array of transcoded data in the target texture format.</returns>
        public byte[] TranscodeToBytes(byte[] basisData, bool applyOrientation, out int mipCount)
        {
            // The native buffer is disposed after its bytes are copied, so the returned array is
            // the only copy left.
            using (var handle = Transcode(basisData, applyOrientation, out mipCount))
            {
                return handle.ToArray();
            }
        }

        /// <summary>
        /// Transcodes the supplied Basis data to the target texture format.
        /// Returns the transcoded data as a byte array in the supplied target texture format.
        /// </summary>
        /// <param name="data">The location of the basis data</param>
        /// <param name="size">The size of the basis data</param>
        /// <param name="applyOrientation">Whether to change the orientation to match the Unity texture orientation</param>
        /// <param name="mipCount">The number of mip levels in the transcoded data</param>
        /// <returns>A byte array of transcoded data in the target texture format.</returns>
        public byte[] TranscodeFromPointer(nint data, int size, bool applyOrientation, out int mipCount)
        {
            using (var handle = TranscodeCore(data, size, applyOrientation, out mipCount))
            {
                return handle.ToArray();
            }
        }

        /// <summary>
        /// Transcodes the supplied Basis data to the target texture format.
        /// Returns a handle to the transcoded data byte array in the supplied target texture format.
        /// </summary>
        /// <param name="basisData">A byte array containing the basis data</param>
        /// <param name="applyOrientation">Whether to change the orientation to match the Unity texture orientation</param>
        /// <param name="mipCount">The number of mip levels in the transcoded data</param>
        /// <returns>A handle to a byte array of transcoded data in the target texture format.</returns>
        public NativeBuffer Transcode(byte[] basisData, bool applyOrientation, out int mipCount)
        {
            // The array stays pinned only during transcoding. The returned buffer is allocated
            // separately in TranscodeCore and outlives the pin.
            using (var handle = new PinnedArray<byte>(basisData, 0))
            {
                return TranscodeCore((nint)handle, handle.GetLength(), applyOrientation, out mipCount);
            }
        }

        /// <summary>
        /// Transcodes the supplied Basis data to the target texture format.
        /// Returns a handle to the transcoded data byte array in the supplied target texture format.
        /// </summary>
        /// <param name="data">The location of the basis data</param>
        /// <param name="size">The size of the basis data</param>
        /// <param name="applyOrientation">Whether to change the orientation to match the Unity texture orientation</param>
        /// <param name="mipCount">The number of mip levels in the transcoded data</param>
        /// <returns>A handle to a byte array of transcoded data in the target texture format.</returns>
        public NativeBuffer TranscodeCore(nint data, int size, bool applyOrientation, out int mipCount)
        {
            #region GetImageInfo

            /* read dimensions from the header */
            int rwidth, rheight;
            ReadImageDimensions(data, size, out rwidth, out rheight);

            /* compute the size of the output buffer */
            int bufferSize;
            // Only BC1 and PVRTC 4bpp get a full mip-chain buffer when reorienting. Every other
            // case uses a single level sized by GetTargetSize, with mipCount 1.
            if (applyOrientation &&
                (GetFormat() == BasisFormat.Bc1 || GetFormat() == BasisFormat.Pvrtc14_4BppRgba))
            {
                MipChain.CalculateMipLayout(rwidth, rheight, out bufferSize, out mipCount);

                /* reserve room for the fixed header */
                if (GetFormat() == BasisFormat.Pvrtc14_4BppRgba)
                {
                    bufferSize += HeaderSize;
                }
            }
            else
            {
                bufferSize = GetTargetSize(rwidth, rheight);
                mipCount = 1;
            }

            #endregion

            // The buffer is allocated before the native call, which writes into it and reports the
            // bytes written in transcoded_size.
            var inplace = new NativeBuffer(bufferSize);
            int transcoded_size = 0;
            var result = NativeDispatcher.Transcode(data, size, (int)GetFormat(), (nint)inplace, ref transcoded_size, variant);
            // Any code other than BASIS_TRANSCODE_NO_ERROR throws. Unlisted codes still get the
            // generic message.
            if (result != (int)TranscodeResult.BASIS_TRANSCODE_NO_ERROR)
            {
                throw new InvalidOperationException(TranscodeErrorMessages.GetErrorMessage((TranscodeResult)result));
            }

            if (applyOrientation)
            {
                // When reorienting, the buffer may be larger than the output because it is sized
                // for a mip chain, so only overflow is rejected. Without reorienting, the
                // single-level size must match exactly.
                if (transcoded_size > bufferSize)
                {
                    throw new InvalidDataException("Possible loss of data due to unmatched transcoded output sizes.");
                }
            }
            else
            {
                if (transcoded_size != bufferSize)
                {
                    throw new InvalidDataException("Possible loss of data due to unmatched transcoded output sizes.");
                }
            }

            #region ApplyOrientation

            if (applyOrientation)
            { /* reorient data */
                switch (GetFormat())
                {
                    case BasisFormat.Bc1:
                    case BasisFormat.Pvrtc14_4BppRgba:
                        {
                            var p = (nint)inplace;
                            // Uses the allocated size, not transcoded_size, so the whole layout
                            // from CalculateMipLayout is processed.
                            var data_size = inplace.GetSize();

                            /* correct for position of data */
                            if (GetFormat() == BasisFormat.Pvrtc14_4BppRgba)
                            {
                                /* cut fixed header data off */
                                p += HeaderSize;
                                data_size -= HeaderSize;
                            }

                            MipChain.ProcessTexture(p, data_size, rwidth, rheight);
                        }
                        break;
                    // Other formats come back unchanged even when applyOrientation is set.
                    default:
                        break;
                }
            }

            #endregion
            return inplace;
        }

        #endregion

        #region Private static methods

        private static ushort ReadInt16(nint ptr)
        {
            // Builds the value byte by byte. The first byte is the low byte on little-endian hosts
            // and the high byte otherwise.
            return BitConverter.IsLittleEndian
                ? (ushort)((Marshal.ReadByte(ptr)) | (Marshal.ReadByte(ptr, 1) << 8))
                : (ushort)((Marshal.ReadByte(ptr) << 8) | (Marshal.ReadByte(ptr, 1)));
        }

        private int GetTargetSize(int width, int height)
        {
            // Rounds each side up to a multiple of 4, e.g. 13 x 5 becomes 16 x 8.
            width = width + 3 & (~3);
            height = height + 3 & (~3);

            // Bytes per padded pixel: BC1 and ETC 0.5, BC7 and ASTC 1, PVRTC 4bpp 0.5 plus header,
            // PVRTC 2bpp 0.25 plus header, RGB565 2, RGBA32 4. Example: 16 x 8 in BC1 is 64 bytes.
            switch (GetFormat()) /* third parameter of BASIS_Transcode */
            {
                case BasisFormat.Bc1:
                case BasisFormat.Etc1:
                case BasisFormat.Etc2:
                    return width * height / 2;
                case BasisFormat.Bc7:
                case BasisFormat.Astc4x4:
                    return width * height;
                case BasisFormat.Pvrtc14_4BppRgba:
                    return width * height / 2 + HeaderSize;
                case BasisFormat.Pvrtc14_2BppRgba:
                    return width * height / 4 + HeaderSize;
                case BasisFormat.Rgb565:
                    return width * height * 2;
                case BasisFormat.Rgba32:
                    return width * height * 4;
                default:
                    // An unlisted format yields 0. Without reorientation, the transcoder must then
                    // also report 0 bytes, or the size check throws.
                    return 0;
            }
        }

        #endregion
    }
