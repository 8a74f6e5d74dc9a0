/*
 * Reserved internal tag-name strings, kept apart from the standard names in TagName.
 */
namespace Metatogger.Data;

internal static class SpecialTagName
{
    #region Public Fields

    public const string DefaultName = "TAG_NAME",
                        Cover = "COVER",
                        Fake = "FAKE";

    #endregion
}
