/*
 * Kind of value a tag holds, used to pick its editor; Text is the default.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Themes;

namespace Metatogger.Data;

public enum TagEditorHint
{
    Text,
    Genre,
    Language,
    TrackNumber,
    Lyrics
}
