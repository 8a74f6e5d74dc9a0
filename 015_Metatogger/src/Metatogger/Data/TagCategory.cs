/*
 * Sorts tags into four categories, with Common as the default value.
 */
namespace Metatogger.Data;

public enum TagCategory
{
    Common,
    Uncommon,
    User,
    Special
}
