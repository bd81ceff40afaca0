using UnityEngine;

/// <summary>
/// A texture tile given as an existing texture.
/// </summary>
internal class Texture2DSource : TileImageSource
{
    private Texture2D texture;

    public Texture2D GetTexture() => texture;

    public void SetTexture(Texture2D value) => texture = value;
}
