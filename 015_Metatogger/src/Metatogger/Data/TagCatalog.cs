/*
 * Defines a fixed table of standard tag descriptors with localized display names and tooltips.
 * Name lists and Common/Uncommon subsets are derived from that table when the type initializes.
 * Static readonly initializers run in textual order, so each derived field must stay below the
 * fields it reads. Lookups by tag name go through Find. ForName and GetFriendlyName add fallbacks
 * for names that are not in the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Metatogger.Data;

/// <summary>
/// Immutable description of one tag; Name is the key that Find compares with ordinal,
/// case-sensitive string equality.
/// </summary>
public sealed class TagDescriptor(
  string name, string displayName, string? description,
  TagCategory category, int displayOrder = 0, TagEditorHint editorHint = TagEditorHint.Text)
{
  public string Name { get; } = name;
  public string DisplayName { get; } = displayName;
  public string? Description { get; } = description;
  public TagCategory Category { get; } = category;
  public int DisplayOrder { get; } = displayOrder;
  public TagEditorHint EditorHint { get; } = editorHint;
  /// <summary>
  /// In WPF labels an underscore marks an access key, so each one is doubled to display literally,
  /// e.g. "A_B" becomes "A__B".
  /// </summary>
  public string XamlLabel { get { return DisplayName.Replace("_", "__", StringComparison.Ordinal); } }
}

public static class TagCatalog
{
  /// <summary>
  /// Display names and tooltips are read from ResourceStrings once, during type initialization. A
  /// UI culture change after first access therefore does not update them. DisplayOrder values run 0
  /// to 20 in list order.
  /// </summary>
  public static readonly ReadOnlyCollection<TagDescriptor> StandardTags =
    Array.AsReadOnly([
      new TagDescriptor("ARTIST", Properties.ResourceStrings.Artist, Properties.ResourceStrings.ArtistToolTip, TagCategory.Common, 0, TagEditorHint.Text),
      new TagDescriptor("TITLE", Properties.ResourceStrings.Title, Properties.ResourceStrings.TitleToolTip, TagCategory.Common, 1, TagEditorHint.Text),
      new TagDescriptor("ALBUM", Properties.ResourceStrings.Album, Properties.ResourceStrings.AlbumToolTip, TagCategory.Common, 2, TagEditorHint.Text),
      new TagDescriptor("TRACKNUMBER", Properties.ResourceStrings.TrackNumber, Properties.ResourceStrings.TrackNumberToolTip, TagCategory.Common, 3, TagEditorHint.TrackNumber),
      new TagDescriptor("DATE", Properties.ResourceStrings.Date, Properties.ResourceStrings.DateToolTip, TagCategory.Common, 4, TagEditorHint.Text),
      new TagDescriptor("GENRE", Properties.ResourceStrings.Genre, Properties.ResourceStrings.GenreToolTip, TagCategory.Common, 5, TagEditorHint.Genre),
      new TagDescriptor("ALBUMARTIST", Properties.ResourceStrings.AlbumArtist, Properties.ResourceStrings.AlbumArtistToolTip, TagCategory.Uncommon, 6, TagEditorHint.Text),
      new TagDescriptor("DISCNUMBER", Properties.ResourceStrings.DiscNumber, Properties.ResourceStrings.DiscNumberToolTip, TagCategory.Uncommon, 7, TagEditorHint.Text),
      new TagDescriptor("LYRICIST", Properties.ResourceStrings.Lyricist, Properties.ResourceStrings.LyricistToolTip, TagCategory.Uncommon, 8, TagEditorHint.Text),
      new TagDescriptor("COMPOSER", Properties.ResourceStrings.Composer, Properties.ResourceStrings.ComposerToolTip, TagCategory.Uncommon, 9, TagEditorHint.Text),
      new TagDescriptor("LANGUAGE", Properties.ResourceStrings.Language, Properties.ResourceStrings.LanguageToolTip, TagCategory.Uncommon, 10, TagEditorHint.Language),
      new TagDescriptor("ORIGINALALBUM", Properties.ResourceStrings.OriginalAlbum, Properties.ResourceStrings.OriginalAlbumToolTip, TagCategory.Uncommon, 11, TagEditorHint.Text),
      new TagDescriptor("ORIGINALARTIST", Properties.ResourceStrings.OriginalArtist, Properties.ResourceStrings.OriginalArtistToolTip, TagCategory.Uncommon, 12, TagEditorHint.Text),
      new TagDescriptor("ORIGINALDATE", Properties.ResourceStrings.OriginalDate, Properties.ResourceStrings.OriginalDateToolTip, TagCategory.Uncommon, 13, TagEditorHint.Text),
      new TagDescriptor("ALBUMSORT", Properties.ResourceStrings.AlbumSort, Properties.ResourceStrings.AlbumSortToolTip, TagCategory.Uncommon, 14, TagEditorHint.Text),
      new TagDescriptor("ARTISTSORT", Properties.ResourceStrings.ArtistSort, Properties.ResourceStrings.ArtistSortToolTip, TagCategory.Uncommon, 15, TagEditorHint.Text),
      new TagDescriptor("ALBUMARTISTSORT", Properties.ResourceStrings.AlbumArtistSort, Properties.ResourceStrings.AlbumArtistSortToolTip, TagCategory.Uncommon, 16, TagEditorHint.Text),
      new TagDescriptor("TITLESORT", Properties.ResourceStrings.TitleSort, Properties.ResourceStrings.TitleSortToolTip, TagCategory.Uncommon, 17, TagEditorHint.Text),
      new TagDescriptor("LABEL", Properties.ResourceStrings.Label, Properties.ResourceStrings.LabelToolTip, TagCategory.Uncommon, 18, TagEditorHint.Text),
      new TagDescriptor("COMMENT", Properties.ResourceStrings.Comment, Properties.ResourceStrings.CommentToolTip, TagCategory.Uncommon, 19, TagEditorHint.Text),
      new TagDescriptor("LYRICS", Properties.ResourceStrings.Lyrics, Properties.ResourceStrings.LyricsToolTip, TagCategory.Uncommon, 20, TagEditorHint.Lyrics),
    ]);

  /// <summary>
  /// Tag names in table order, including both categories.
  /// </summary>
  public static readonly ReadOnlyCollection<string> AllSupportedTags =
      Array.AsReadOnly(StandardTags.Select(tag => tag.Name).ToArray());

  /// <summary>
  /// The six Common entries, sorted by DisplayOrder; OrderBy is stable, so equal orders keep table
  /// order.
  /// </summary>
  public static readonly ReadOnlyCollection<TagDescriptor> CommonTagDescriptors =
    Array.AsReadOnly(StandardTags
        .Where(tag => tag.Category == TagCategory.Common)
        .OrderBy(tag => tag.DisplayOrder)
    .ToArray());

  public static readonly ReadOnlyCollection<string> CommonTags =
      Array.AsReadOnly(CommonTagDescriptors.Select(tag => tag.Name).ToArray());

  /// <summary>
  /// The Uncommon entries, sorted the same way as the Common subset.
  /// </summary>
  public static readonly ReadOnlyCollection<TagDescriptor> UncommonTagDescriptors =
    Array.AsReadOnly(StandardTags
        .Where(tag => tag.Category == TagCategory.Uncommon)
        .OrderBy(tag => tag.DisplayOrder)
    .ToArray());

  public static readonly ReadOnlyCollection<string> UncommonTags =
      Array.AsReadOnly(UncommonTagDescriptors.Select(tag => tag.Name).ToArray());

  /// <summary>
  /// Linear scan with case-sensitive matching; returns null for names outside the standard table,
  /// including user-defined tags.
  /// </summary>
  public static TagDescriptor? Find(string name)
  {
    return StandardTags.FirstOrDefault(tag => tag.Name == name);
  }

  public static TagDescriptor ForName(string name)
  {
    // Unknown names get a new User-category descriptor on each call, using the name as display
    // name, order 0 and the Text editor hint.
    return Find(name) ?? new TagDescriptor(name, name, null, TagCategory.User);
  }

  public static string GetFriendlyName(string tag)
  {
    // A standard tag's display name wins, then the two cover keys map to localized labels, and
    // anything else is returned unchanged, e.g. "FOO" stays "FOO".
    return Find(tag)?.DisplayName ?? tag switch
    {
      "CoverDescription" => Properties.ResourceStrings.Cover,
      "ExternalCoverDescription" => Properties.ResourceStrings.ExternalCover,
      _ => tag,
    };
  }

  public static string? GetDescription(string tag)
  {
    // Null for any tag outside the standard table, since only standard descriptors carry a
    // description.
    return Find(tag)?.Description;
  }

}
