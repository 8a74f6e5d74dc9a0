/*
 * Two operations, one allowing system sleep and one keeping the system awake, each returning a
 * bool.
 */
namespace Lumisoft.OS;

interface ISleepInhibitor
{
    bool AllowSleep();
    bool KeepAwake();
}
