/// <summary>
/// Translates Basis universal transcoding result codes into messages.
/// </summary>
internal class TranscodeErrorMessages
    {
        /// <summary>
        /// Translates the supplied result code into a human-readable error string.
        /// </summary>
        /// <param name="xrayid">Result code</param>
        /// <returns>A human-readable error string</returns>
        internal static string GetErrorMessage(TranscodeResult xrayid)
        {
            // Each listed failure code maps to a fixed message that begins with the same prefix.
            // BasisTranscoder only calls this after a non-success result and throws the text as an
            // InvalidOperationException.
            switch (xrayid)
            {
                case TranscodeResult.BASIS_TRANSCODE_NOT_SUPPORTED:
                    return "Error transcoding basis: Format not supported.";
                case TranscodeResult.BASIS_TRANSCODE_INVALID_DATA:
                    return "Error transcoding basis: Empty data.";
                case TranscodeResult.BASIS_TRANSCODE_DATA_SIZE_ERROR:
                    return "Error transcoding basis: Data size error.";
                case TranscodeResult.BASIS_TRANSCODE_DATA_MORE_THAN_EXPECTED:
                    return "Error transcoding basis: Basis data is too large.";
                case TranscodeResult.BASIS_TRANSCODE_DATA_LESS_THAN_EXPECTED:
                    return "Error transcoding basis: Basis data is too small.";
                case TranscodeResult.BASIS_TRANSCODE_BAD_WIDTH:
                    return "Error transcoding basis: Wrong image dimensions.";
                case TranscodeResult.BASIS_TRANSCODE_BAD_HEADER:
                    return "Error transcoding basis: Bad format in basis header.";
                case TranscodeResult.BASIS_TRANSCODE_INIT_LEVEL_DESC:
                    return "Error transcoding basis: Failed reading image level information.";
                case TranscodeResult.BASIS_TRANSCODE_MAIN_TRANSCODE_LABEL:
                    return "Error transcoding basis: Failed transcoding image level.";
                case TranscodeResult.BASIS_TRANSCODE_DECODE_PNG:
                    return "Error transcoding basis: Failed decoding PNG data.";
                case TranscodeResult.BASIS_TRANSCODE_ENCODE_PNG:
                    return "Error transcoding basis: Failed encoding PNG data.";
            }
            // The switch has no default, so any result code without a case ends up here. That
            // includes BASIS_TRANSCODE_NO_ERROR and any native int cast to TranscodeResult that
            // matches no named value.
            return "Error transcoding basis data.";
        }
    }
