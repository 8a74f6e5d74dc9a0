/*
 * Names one dimension of a two-dimensional size: width or height.
 */
namespace Metatogger;

public enum Side
{
    Width,
    Height
}
