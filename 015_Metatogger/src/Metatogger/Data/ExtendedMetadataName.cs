namespace Metatogger.Data;

/// <summary>
/// The media metadata, that is, infos about the media file.
/// It is not a tag, but can be used to generate names, and it can be displayed in the grid.
/// </summary>
public static class ExtendedMetadataName
{
    #region Public Fields

    /// <summary>
    /// Underscored names keep these apart from Vorbis tag names, which use none.
    /// </summary>
    public const string CodecVersion = "CODEC_VERSION",
                        CodecName = "CODEC_NAME",
                        SampleRate = "SAMPLE_RATE",
                        Duration = "DURATION",
                        Bitrate = "BITRATE",
                        BitsPerSample = "BITS_PER_SAMPLE",
                        ChannelMode = "CHANNEL_MODE",
                        ChannelsNumber = "CHANNELS_NUMBER",
                        Seconds = "SECONDS",
                        TwoDigitsTrackNumber = "TWO_DIGITS_TRACKNUMBER",
                        Filename = "FILENAME";
    #endregion
}
