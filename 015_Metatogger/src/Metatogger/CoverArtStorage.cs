/*
 * Where cover art is kept: in the tags or in external files.
 */
namespace Metatogger;

public enum CoverArtStorage
{
    EmbeddedTag,
    ExternalFile,
    CustomExternalFile,
}
