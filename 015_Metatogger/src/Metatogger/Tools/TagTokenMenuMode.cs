/*
 * Three contexts for the tag token menu: tagging, extraction and renaming.
 */
namespace Metatogger.Tools;

internal enum TagTokenMenuMode
{
    ManualTagging,
    TagExtraction,
    RenameOrganize
}
