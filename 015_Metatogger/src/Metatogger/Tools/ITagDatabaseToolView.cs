/*
 * Exposes the selected tracks, with their release and medium returned through out parameters.
 */
using Metatogger.Data;

namespace Metatogger.Tools;

public interface ITagDatabaseToolView
{
    bool HasSelectedTracks { get; }
    int GetSelectedTracks(out Release release, out Medium medium, out Track[] tracks);
}
