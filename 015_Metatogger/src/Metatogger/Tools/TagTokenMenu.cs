/*
 * Builds a DevExpress popup menu of tag tokens, where each button runs the InsertToken command
 * with the token name lowercased and wrapped in pipes. Populate clears and rebuilds every item,
 * once in the constructor and again whenever Mode changes. Separators split the items into groups:
 * common tags, uncommon tags, then either a lone FAKE token for tag extraction or audio-property
 * tokens followed by FILENAME.
 */
using Metatogger.Data;
using Metatogger.Properties;

using System;
using System.Windows;
using DevExpress.Xpf.Bars;

namespace Metatogger.Tools;

internal sealed class TagTokenMenu: PopupMenu
{
    /// <summary>
    /// The default of ManualTagging matches what the constructor's first Populate builds, so
    /// ModeChanged only has to rebuild when Mode later takes a different value.
    /// </summary>
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode),
                                                                                         typeof(TagTokenMenuMode),
                                                                                         typeof(TagTokenMenu),
                                                                                         new PropertyMetadata(TagTokenMenuMode.ManualTagging, ModeChanged));

    public TagTokenMenu()
    {
        Populate();
    }

    public TagTokenMenuMode Mode
    {
        get => (TagTokenMenuMode) GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    static void ModeChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
    {
        ((TagTokenMenu) source).Populate();
    }

    void Populate()
    {
        Items.Clear();

        foreach(var tagDescriptor in TagCatalog.CommonTagDescriptors)
        {
            AddToken(tagDescriptor.Name, tagDescriptor.DisplayName);

            // The two-digit track number token comes right after TRACKNUMBER and shares its label,
            // but TagExtraction mode leaves it out.
            if(tagDescriptor.Name == "TRACKNUMBER" && Mode != TagTokenMenuMode.TagExtraction)
                AddToken("TWO_DIGITS_TRACKNUMBER", tagDescriptor.DisplayName);
        }

        Items.Add(new BarItemSeparator());

        foreach(var tagDescriptor in TagCatalog.UncommonTagDescriptors)
        {
            // LYRICS is listed only in ManualTagging mode.
            if(tagDescriptor.Name == "LYRICS" && Mode != TagTokenMenuMode.ManualTagging)
                continue;

            AddToken(tagDescriptor.Name, tagDescriptor.DisplayName);
        }

        Items.Add(new BarItemSeparator());

        // TagExtraction stops here, so its menu has no audio-property or filename tokens.
        if(Mode == TagTokenMenuMode.TagExtraction)
        {
            AddToken("FAKE", ResourceStrings.FakeIdentifier);

            return;
        }

        AddToken("CODEC_NAME", ResourceStrings.CodecVersion);
        AddToken("CODEC_VERSION", ResourceStrings.CodecVersion);
        AddToken("SECONDS", ResourceStrings.Duration);
        AddToken("DURATION", ResourceStrings.Duration);
        AddToken("CHANNELS_NUMBER", ResourceStrings.ChannelMode);
        AddToken("CHANNEL_MODE", ResourceStrings.ChannelMode);
        AddToken("BITRATE", ResourceStrings.Bitrate);
        AddToken("SAMPLE_RATE", ResourceStrings.SampleRate);
        AddToken("BITS_PER_SAMPLE", ResourceStrings.BitsPerSample);

        Items.Add(new BarItemSeparator());

        AddToken("FILENAME", ResourceStrings.InputFilename);
    }

    void AddToken(string name, string label)
    {
        // For example, "TRACKNUMBER" becomes "|tracknumber|", and that text is the command
        // parameter.
        var text = $"|{name.ToLowerInvariant()}|";

        // Only the displayed text doubles underscores, so "|two_digits_tracknumber|" shows with
        // literal underscores instead of access-key markers, while CommandParameter keeps the
        // single-underscore form.
        Items.Add(new BarButtonItem
        {
            Command = MetatoggerCommands.InsertToken,
            CommandParameter = text,
            Content = text.Replace("_", "__", StringComparison.Ordinal),
            ToolTip = label,
        });
    }
}
