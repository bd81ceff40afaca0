/// <summary>
/// The adaptive state of the JPEG XR entropy decoder: the VLC models, the adaptive scan orders,
/// the flexbit levels of each band and the coded block pattern context.
/// </summary>
internal sealed class ProbabilityTables
{
    internal TokenModel[] Models;
    internal TokenModel BlockPatternModel;
    internal TokenModel MacroblockPatternModel;
    internal WeightedSymbol[] LowpassScan = new WeightedSymbol[16];
    internal WeightedSymbol[] HorizontalScan = new WeightedSymbol[16];
    internal WeightedSymbol[] VerticalScan = new WeightedSymbol[16];
    internal ChannelState DcState;
    internal ChannelState LowpassState;
    internal ChannelState HighpassState;
    internal ContextState PatternContext;
    internal int TrimBits;

    /// <summary>
    /// Puts the band states and the block pattern context back to their start values.
    /// </summary>
    internal void Reset()
    {
        DcState = new ChannelState(DecoderBase.ChannelKind.Dc);
        LowpassState = new ChannelState(DecoderBase.ChannelKind.Lowpass);
        HighpassState = new ChannelState(DecoderBase.ChannelKind.Highpass);
        PatternContext = new ContextState();
    }
}

/// <summary>
/// An entry of an adaptive scan order: the coefficient position and how often it was hit.
/// </summary>
internal struct WeightedSymbol
{
    internal int Weight;
    internal int Index;
}

/// <summary>
/// The flexbit adaptation of one band: the adaptation counter and the number of refinement bits, per channel group.
/// </summary>
internal sealed class ChannelState
{
    internal DecoderBase.ChannelKind Kind;
    internal int[] Adaptation = new int[2];
    internal int[] Level = new int[2];

    internal ChannelState(DecoderBase.ChannelKind kind)
    {
        Kind = kind;
    }
}

/// <summary>
/// The coded block pattern prediction context: the prediction mode and the counts that choose it.
/// </summary>
internal sealed class ContextState
{
    internal int[] Mode = new int[2];
    internal int[] ZeroCount = { -4, -4 };
    internal int[] OneCount = { 4, 4 };
}
