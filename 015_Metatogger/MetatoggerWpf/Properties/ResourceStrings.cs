/*
 * Each text is a static property that looks up the key of the same name in the resource manager
 * for Culture. Every read is a fresh lookup, so a new Culture applies to the next read. Because
 * keys come from nameof, renaming a property changes the key it asks for, and the resx entry has
 * to be renamed with it. A key that is absent from every resource file gives null.
 */
using System.Globalization;
using System.Resources;

namespace Metatogger.Properties
{
	/// <summary>
	/// The texts of ResourceStrings.resx (and its translations), by key. Public: runtime XAML reads PreviousValue through x:Static.
	/// </summary>
	public static class ResourceStrings
	{
		/// <summary>
		/// The base name has to match the manifest name of the embedded resources; if it does not,
		/// the first lookup throws MissingManifestResourceException. Translations are found as
		/// satellite resources of the same assembly.
		/// </summary>
		public static ResourceManager ResourceManager { get; } = new("Metatogger.Properties.ResourceStrings", typeof(ResourceStrings).Assembly);

		/// <summary>
		/// While this is null, ResourceManager uses the thread's CurrentUICulture. A culture that
		/// has no translation, or a key missing from one, falls back through the parent cultures to
		/// the neutral resources.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		/// <summary>
		/// Each property below is a separate lookup: nothing is cached, and no property depends on
		/// another.
		/// </summary>
		public static string AddColumn => ResourceManager.GetString(nameof(AddColumn), Culture);
		public static string Album => ResourceManager.GetString(nameof(Album), Culture);
		public static string AlbumArtist => ResourceManager.GetString(nameof(AlbumArtist), Culture);
		public static string AlbumArtistSort => ResourceManager.GetString(nameof(AlbumArtistSort), Culture);
		/// <summary>
		/// ToolTip keys are separate entries from their column names, so a translation can supply
		/// one without the other, and the missing one falls back on its own.
		/// </summary>
		public static string AlbumArtistSortToolTip => ResourceManager.GetString(nameof(AlbumArtistSortToolTip), Culture);
		public static string AlbumArtistToolTip => ResourceManager.GetString(nameof(AlbumArtistToolTip), Culture);
		public static string AlbumSort => ResourceManager.GetString(nameof(AlbumSort), Culture);
		public static string AlbumSortToolTip => ResourceManager.GetString(nameof(AlbumSortToolTip), Culture);
		public static string AlbumToolTip => ResourceManager.GetString(nameof(AlbumToolTip), Culture);
		public static string Artist => ResourceManager.GetString(nameof(Artist), Culture);
		public static string ArtistSort => ResourceManager.GetString(nameof(ArtistSort), Culture);
		public static string ArtistSortToolTip => ResourceManager.GetString(nameof(ArtistSortToolTip), Culture);
		public static string ArtistToolTip => ResourceManager.GetString(nameof(ArtistToolTip), Culture);
		public static string Bitrate => ResourceManager.GetString(nameof(Bitrate), Culture);
		public static string BitsPerSample => ResourceManager.GetString(nameof(BitsPerSample), Culture);
		/// <summary>
		/// Changed/Unchanged and Checked/Unchecked are separate keys, not one text built with a
		/// negation, so each translation words both sides.
		/// </summary>
		public static string Changed => ResourceManager.GetString(nameof(Changed), Culture);
		public static string ChannelMode => ResourceManager.GetString(nameof(ChannelMode), Culture);
		public static string Checked => ResourceManager.GetString(nameof(Checked), Culture);
		public static string CodecVersion => ResourceManager.GetString(nameof(CodecVersion), Culture);
		public static string ColumnName => ResourceManager.GetString(nameof(ColumnName), Culture);
		public static string Comment => ResourceManager.GetString(nameof(Comment), Culture);
		public static string CommentToolTip => ResourceManager.GetString(nameof(CommentToolTip), Culture);
		public static string Composer => ResourceManager.GetString(nameof(Composer), Culture);
		public static string ComposerToolTip => ResourceManager.GetString(nameof(ComposerToolTip), Culture);
		public static string ComputingFingerprint => ResourceManager.GetString(nameof(ComputingFingerprint), Culture);
		public static string Cover => ResourceManager.GetString(nameof(Cover), Culture);
		public static string Date => ResourceManager.GetString(nameof(Date), Culture);
		public static string DateToolTip => ResourceManager.GetString(nameof(DateToolTip), Culture);
		public static string Delete => ResourceManager.GetString(nameof(Delete), Culture);
		public static string DiscNumber => ResourceManager.GetString(nameof(DiscNumber), Culture);
		public static string DiscNumberToolTip => ResourceManager.GetString(nameof(DiscNumberToolTip), Culture);
		public static string Discard => ResourceManager.GetString(nameof(Discard), Culture);
		/// <summary>
		/// The Discard… keys are distinct entries that differ by scope (all, checked, selected, tag
		/// of selected), and each needs its own translation.
		/// </summary>
		public static string DiscardAllChanges => ResourceManager.GetString(nameof(DiscardAllChanges), Culture);
		public static string DiscardCheckedChanges => ResourceManager.GetString(nameof(DiscardCheckedChanges), Culture);
		public static string DiscardSelectedChanges => ResourceManager.GetString(nameof(DiscardSelectedChanges), Culture);
		public static string DiscardTagSelectedChanges => ResourceManager.GetString(nameof(DiscardTagSelectedChanges), Culture);
		public static string DuplicateFiles => ResourceManager.GetString(nameof(DuplicateFiles), Culture);
		public static string Duration => ResourceManager.GetString(nameof(Duration), Culture);
		/// <summary>
		/// The Error… texts are plain strings. Any placeholders they contain are filled in by
		/// callers, not here.
		/// </summary>
		public static string ErrorComputingFingerprint => ResourceManager.GetString(nameof(ErrorComputingFingerprint), Culture);
		public static string ErrorDecoding => ResourceManager.GetString(nameof(ErrorDecoding), Culture);
		public static string ErrorImportation => ResourceManager.GetString(nameof(ErrorImportation), Culture);
		public static string ErrorSave => ResourceManager.GetString(nameof(ErrorSave), Culture);
		public static string ExternalCover => ResourceManager.GetString(nameof(ExternalCover), Culture);
		public static string FakeIdentifier => ResourceManager.GetString(nameof(FakeIdentifier), Culture);
		public static string FingerprintIdentification => ResourceManager.GetString(nameof(FingerprintIdentification), Culture);
		public static string Genre => ResourceManager.GetString(nameof(Genre), Culture);
		public static string GenreToolTip => ResourceManager.GetString(nameof(GenreToolTip), Culture);
		public static string GettingLyrics => ResourceManager.GetString(nameof(GettingLyrics), Culture);
		public static string Height => ResourceManager.GetString(nameof(Height), Culture);
		public static string IgnoredFiles => ResourceManager.GetString(nameof(IgnoredFiles), Culture);
		public static string InputFilename => ResourceManager.GetString(nameof(InputFilename), Culture);
		public static string InvalidCharInTag => ResourceManager.GetString(nameof(InvalidCharInTag), Culture);
		public static string InvalidTagInFormat => ResourceManager.GetString(nameof(InvalidTagInFormat), Culture);
		public static string Label => ResourceManager.GetString(nameof(Label), Culture);
		public static string LabelToolTip => ResourceManager.GetString(nameof(LabelToolTip), Culture);
		public static string Language => ResourceManager.GetString(nameof(Language), Culture);
		public static string LanguageToolTip => ResourceManager.GetString(nameof(LanguageToolTip), Culture);
		public static string Loading => ResourceManager.GetString(nameof(Loading), Culture);
		public static string Lyricist => ResourceManager.GetString(nameof(Lyricist), Culture);
		public static string LyricistToolTip => ResourceManager.GetString(nameof(LyricistToolTip), Culture);
		public static string Lyrics => ResourceManager.GetString(nameof(Lyrics), Culture);
		public static string LyricsToolTip => ResourceManager.GetString(nameof(LyricsToolTip), Culture);
		public static string OriginalAlbum => ResourceManager.GetString(nameof(OriginalAlbum), Culture);
		public static string OriginalAlbumToolTip => ResourceManager.GetString(nameof(OriginalAlbumToolTip), Culture);
		public static string OriginalArtist => ResourceManager.GetString(nameof(OriginalArtist), Culture);
		public static string OriginalArtistToolTip => ResourceManager.GetString(nameof(OriginalArtistToolTip), Culture);
		public static string OriginalDate => ResourceManager.GetString(nameof(OriginalDate), Culture);
		public static string OriginalDateToolTip => ResourceManager.GetString(nameof(OriginalDateToolTip), Culture);
		public static string PreventShutdownNotice => ResourceManager.GetString(nameof(PreventShutdownNotice), Culture);
		/// <summary>
		/// XAML refers to this name through x:Static, which is resolved only when the XAML loads,
		/// so a rename is not caught at build time.
		/// </summary>
		public static string PreviousValue => ResourceManager.GetString(nameof(PreviousValue), Culture);
		public static string Quit => ResourceManager.GetString(nameof(Quit), Culture);
		public static string QuitWithoutSaving => ResourceManager.GetString(nameof(QuitWithoutSaving), Culture);
		public static string Ready => ResourceManager.GetString(nameof(Ready), Culture);
		public static string Remove => ResourceManager.GetString(nameof(Remove), Culture);
		/// <summary>
		/// These keys share a suffix, but each is looked up by its full name; no text is made by
		/// joining parts.
		/// </summary>
		public static string RemoveAllWithoutSaving => ResourceManager.GetString(nameof(RemoveAllWithoutSaving), Culture);
		public static string RemoveCheckedWithoutSaving => ResourceManager.GetString(nameof(RemoveCheckedWithoutSaving), Culture);
		public static string RemoveSelectedWithoutSaving => ResourceManager.GetString(nameof(RemoveSelectedWithoutSaving), Culture);
		public static string RemoveWorkspace => ResourceManager.GetString(nameof(RemoveWorkspace), Culture);
		public static string SampleRate => ResourceManager.GetString(nameof(SampleRate), Culture);
		public static string SaveCoverInFolder => ResourceManager.GetString(nameof(SaveCoverInFolder), Culture);
		public static string SaveCoverInFolderWithDefaultFilename => ResourceManager.GetString(nameof(SaveCoverInFolderWithDefaultFilename), Culture);
		public static string SaveCoverInTag => ResourceManager.GetString(nameof(SaveCoverInTag), Culture);
		public static string Saving => ResourceManager.GetString(nameof(Saving), Culture);
		public static string SearchingDuplicates => ResourceManager.GetString(nameof(SearchingDuplicates), Culture);
		public static string SingleFiles => ResourceManager.GetString(nameof(SingleFiles), Culture);
		public static string Title => ResourceManager.GetString(nameof(Title), Culture);
		public static string TitleSort => ResourceManager.GetString(nameof(TitleSort), Culture);
		public static string TitleSortToolTip => ResourceManager.GetString(nameof(TitleSortToolTip), Culture);
		public static string TitleToolTip => ResourceManager.GetString(nameof(TitleToolTip), Culture);
		public static string TrackNumber => ResourceManager.GetString(nameof(TrackNumber), Culture);
		public static string TrackNumberToolTip => ResourceManager.GetString(nameof(TrackNumberToolTip), Culture);
		public static string Unchanged => ResourceManager.GetString(nameof(Unchanged), Culture);
		public static string Unchecked => ResourceManager.GetString(nameof(Unchecked), Culture);
		public static string Width => ResourceManager.GetString(nameof(Width), Culture);
		/// <summary>
		/// A new text needs both a property here and a resx key with exactly the property's name,
		/// or the property returns null.
		/// </summary>
		public static string WorkspaceName => ResourceManager.GetString(nameof(WorkspaceName), Culture);
	}
}
