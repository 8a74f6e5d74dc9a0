/*
 * Lists where cover art is stored: in the tag, or in external files.
 */
namespace Metatogger
{
	public enum CoverArtStorageMode
	{
		EmbeddedTag,
		ExternalFile,
		CustomExternalFile
	}
}
