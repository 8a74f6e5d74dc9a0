/*
 * View contract that exposes the cover selected in the cover tool.
 */
using Metatogger.Data;

namespace Metatogger.Tools;

public interface ICoverToolView
{
    Cover SelectedCover { get; }
}
