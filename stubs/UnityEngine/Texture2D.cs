// Stands in for Unity's UnityEngine.Texture2D: keeps its size, format and data. LoadImage keeps the encoded PNG/JPEG
// bytes and reads the size from their header (no pixel decoding).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        private byte[] data = new byte[0];

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        public TextureFormat format { get; }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; }

        public byte[] GetRawTextureData() => (byte[])data.Clone();

        public void LoadRawTextureData(byte[] bytes) => data = (byte[])bytes.Clone();

        public void LoadRawTextureData(IntPtr bytes, int size)
        {
            data = new byte[size];
            Marshal.Copy(bytes, data, 0, size);
        }

        /// <summary>Takes PNG or JPEG bytes; false (texture unchanged) when they are neither.</summary>
        public bool LoadImage(byte[] bytes, bool markNonReadable)
        {
            if (!TryReadImageSize(bytes, out int w, out int h))
            {
                return false;
            }
            width = w;
            height = h;
            data = (byte[])bytes.Clone();
            return true;
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        private static bool TryReadImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return true;
            }
            // JPEG: walk the segments to the first start-of-frame marker (C0..CF except C4, C8, CC).
            for (int i = 2; b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && i + 8 < b.Length; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
            {
                byte marker = b[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (b[i + 5] << 8) | b[i + 6];
                    w = (b[i + 7] << 8) | b[i + 8];
                    return true;
                }
            }
            return false;
        }
    }
}
