/*
 * Three-state outcome of a comparison, with Unknown as the default value.
 */
namespace Metatogger.Data;

internal enum MatchStatus
{
    Unknown,
    Similar,
    Different
}
