using System;

/// <summary>
/// A texture tile whose image is downloaded from a URL.
/// </summary>
internal class UriTileSource : TileImageSource
{
    private Uri uri;

    public Uri GetUri() => uri;

    public void SetUri(Uri value) => uri = value;
}
