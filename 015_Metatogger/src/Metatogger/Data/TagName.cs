/*
 * Shared string constants that name the common tags, such as artist, title, album, sort keys and
 * lyrics, so every part of the program uses the same field keys.
 */
namespace Metatogger.Data;

/// <summary>
/// Defines the standard Vorbis tag names which are found in both Ogg and Flac audio files.
/// </summary>
public static class TagName
{
    #region Public Fields

    /// <summary>
    /// The values are upper-case field names, while Vorbis comment field names are matched without
    /// regard to case, so tags read from files may use other casing than these constants.
    /// </summary>
    public const string Artist = "ARTIST",
                        Title = "TITLE",
                        Date = "DATE",
                        Album = "ALBUM",
                        Genre = "GENRE",
                        TrackNumber = "TRACKNUMBER",
                        AlbumArtist = "ALBUMARTIST",
                        DiscNumber = "DISCNUMBER",
                        Lyricist = "LYRICIST",
                        Composer = "COMPOSER",
                        Language = "LANGUAGE",
                        OriginalAlbum = "ORIGINALALBUM",
                        OriginalArtist = "ORIGINALARTIST",
                        OriginalDate = "ORIGINALDATE",
                        AlbumSort = "ALBUMSORT",
                        ArtistSort = "ARTISTSORT",
                        AlbumArtistSort = "ALBUMARTISTSORT",
                        TitleSort = "TITLESORT",
                        Label = "LABEL",
                        Comment = "COMMENT",
                        Lyrics = "LYRICS";

    #endregion

}
