/*
 * View contract that refreshes the details tool, its covers and tag visibility.
 */
namespace Metatogger.Tools;

public interface IDetailsToolView
{
    void RefreshCoverDetails(bool isEmbedded);
    void RefreshView();
    void RefreshTagVisibility();
}
