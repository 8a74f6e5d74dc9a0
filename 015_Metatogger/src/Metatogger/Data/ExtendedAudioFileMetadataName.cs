/*
 * Holds fixed uppercase keys for technical audio properties and one display setting. They are
 * compile-time constants, so they can serve as switch labels.
 */
namespace Metatogger.Data
{
    public static class ExtendedAudioFileMetadataName
    {
        //zenlavan.audio
        public const string CodecVersion = "CODEC VERSION";
        public const string Codec = "CODEC";
        public const string SampleRate = "SAMPLE RATE";
        public const string Duration = "DURATION";
        public const string Bitrate = "BITRATE";
        public const string BitsPerSample = "BITS PER SAMPLE";
        public const string ChannelMode = "CHANNEL MODE";
        public const string Channels = "CHANNELS";
        public const string Seconds = "SECONDS";

        //gui 
        public const string TwoDigitsTrackNumber = "2 DIGITS TRACKNB";
    }
}
