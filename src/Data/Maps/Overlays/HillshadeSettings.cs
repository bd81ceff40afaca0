/// <summary>
/// The parameters of <see cref="HillshadeRenderer.RenderHillshade"/>.
/// </summary>
internal sealed class HillshadeSettings
{
    private readonly bool isEnabled;
    private readonly float ambientIntensity;
    private readonly float diffuseIntensity;
    private readonly float zFactor;
    private readonly float minimumValue;
    private readonly Vector3F lightDirection;
    private readonly Rgba32Color shadowColor;
    private readonly Rgba32Color highlightColor;

    public HillshadeSettings(bool isEnabled, float ambientIntensity, float diffuseIntensity, float zFactor, float minimumValue, Vector3F lightDirection, Rgba32Color shadowColor, Rgba32Color highlightColor)
    {
        this.isEnabled = isEnabled;
        this.ambientIntensity = ambientIntensity;
        this.diffuseIntensity = diffuseIntensity;
        this.zFactor = zFactor;
        this.minimumValue = minimumValue;
        this.lightDirection = lightDirection;
        this.shadowColor = shadowColor;
        this.highlightColor = highlightColor;
    }

    /// <summary>Whether the rows are rendered in parallel.</summary>
    public bool IsEnabled() { return isEnabled; }
    /// <summary>The strength of the occlusion shadow.</summary>
    public float GetAmbientIntensity() { return ambientIntensity; }
    /// <summary>The power applied to the occlusion values.</summary>
    public float GetDiffuseIntensity() { return diffuseIntensity; }
    /// <summary>The lowest light magnitude before occlusion.</summary>
    public float GetZFactor() { return zFactor; }
    /// <summary>The lowest light magnitude after occlusion.</summary>
    public float GetMinimumValue() { return minimumValue; }
    public Vector3F GetLightDirection() { return lightDirection; }
    public Rgba32Color GetShadowColor() { return shadowColor; }
    public Rgba32Color GetHighlightColor() { return highlightColor; }
}
