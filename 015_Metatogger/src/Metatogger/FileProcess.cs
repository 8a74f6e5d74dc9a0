/*
 * Kinds of file operation: rename, copy, move, or soft link.
 */
namespace Metatogger;

public enum FileProcess
{
    Default,
    Rename,
    Copy,
    Move,
    MoveDeleteEmptyFolder,
    SoftLink
}
