using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// A texture tile created from a URL, image data, raw texture data or an existing texture.
    /// </summary>
    public struct TextureTile : IEquatable<TextureTile>
    {
        /// <summary>
        /// The underlying object powering this tile.
        /// </summary>
        private TileImageSource source;

        /// <summary>
        /// One shared, already-completed task whose result has no value, so FromNull allocates
        /// nothing per call and every caller gets the same instance.
        /// </summary>
        private static readonly Task<TextureTile?> nullTask = Task.FromResult(new TextureTile?());

        internal readonly TileImageSource GetSource() => source;

        internal void SetSource(TileImageSource value) => source = value;

        /// <summary>
        /// Every factory below wraps exactly one TileImageSource. The tile carries no other state,
        /// so equality depends only on that source.
        /// </summary>
        internal TextureTile(TileImageSource source) => this.source = source;

        /// <inheritdoc />
        public static bool operator ==(TextureTile x, TextureTile y) => x.Equals(y);

        /// <inheritdoc />
        public static bool operator !=(TextureTile x, TextureTile y) => !x.Equals(y);

        /// <inheritdoc />
        public bool Equals(TextureTile other) => other.source == source;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is TextureTile tex && Equals(tex);

        /// <inheritdoc />
        public override int GetHashCode() => base.GetHashCode();

        /// <inheritdoc />
        public override string ToString() => base.ToString();

        /// <summary>
        /// Creates a TextureTile from an https URI.
        /// </summary>
        /// <param name="uri">The https URL to initialize the tile with.</param>
        public static TextureTile FromUrl(Uri uri)
        {
            // The URI is stored as given; nothing here checks the scheme. Two FromUrl calls with
            // the same URI build separate sources, so the tiles are not equal.
            var uriSource = new UriTileSource();
            uriSource.SetUri(uri);
            return new TextureTile(uriSource);
        }

        /// <summary>
        /// Creates a TextureTile from an array of image bytes, such as a compressed PNG or JPG.
        /// </summary>
        public static TextureTile FromImageData(byte[] data)
        {
            // The bytes are not decoded here; they are kept on the source for whoever later builds
            // the texture.
            var rawData = new RawTileData();
            rawData.Bytes = data;
            return new TextureTile(rawData);
        }

        /// <summary>
        /// Creates a TextureTile from an array of bytes with the exact layout for a texture buffer. 
        /// </summary>
        /// <remarks>
        /// For example BGRA32 is 4 bytes per pixel per row. 
        /// <para>
        /// For BGRA32 data param is length = width * height * 4;
        /// </para>
        /// <para>
        /// https://docs.unity3d.com/ScriptReference/Texture2D-ctor.html
        /// </para>
        /// </remarks>
        public static TextureTile FromRawData(
            TextureFormat textureFormat,
            int width,
            int height,
            byte[] data,
            bool mipChain)
        {
            // Nothing checks that the data length matches format and size. For example, a 256 x
            // 256 BGRA32 tile needs 256 * 256 * 4 = 262,144 bytes.
            var rawData = new RawTileData2();
            rawData.SetFormat(textureFormat);
            rawData.SetWidth(width);
            rawData.SetHeight(height);
            rawData.SetData(data);
            rawData.SetMipChain(mipChain);
            return new TextureTile(rawData);
        }

        /// <summary>
        /// Creates a TextureTile from an existing texture.
        /// </summary>
        public static TextureTile FromTexture2D(Texture2D texture)
        {
            // default(TextureTile) starts with a null source, and SetSource fills it. The result
            // is the same as calling the constructor.
            TextureTile tileItem;
            tileItem = default(TextureTile);
            var textureSource = new Texture2DSource();
            textureSource.SetTexture(texture);
            tileItem.SetSource(textureSource);
            return tileItem;
        }

        /// <summary>
        /// Returns a value representing no texture tile.
        /// </summary>
        public static Task<TextureTile?> FromNull() => nullTask;
    }
}
