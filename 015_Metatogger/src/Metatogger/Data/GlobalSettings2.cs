/*
 * Passes a boolean to libgit2's native options call as option 36 with a 1 or 0 flag, and throws
 * when that call returns a negative result.
 */
using System;
using System.Runtime.InteropServices;

namespace Metatogger.Data;

static partial class GlobalSettings2
{
    [LibraryImport("git2-a418d9d", EntryPoint = "git_libgit2_opts")]
    private static partial int git_libgit2_opts(int option, int enabled);

    public static void SetDirectoryOwnershipValidation(bool enable)
    {
        var enableInt = enable ? 1 : 0;
        // Only negative returns count as failure, so zero and positive results pass.
        if (git_libgit2_opts(36, enableInt) < 0)
        {
            throw new Exception($"git_libgit2_opts(GIT_OPT_SET_OWNER_VALIDATION, {enableInt}) failed.");
        }
    }
}
