/*
 * Stores one inclusive range of group indexes as a plain mutable start and end pair.
 */
namespace DevExpress.Xpf.Editors.Internal
{
    public class TimeSpanMaskHiddenGroup
    {
        public int StartGroupIndex { get; set; }

        public int EndGroupIndex { get; set; }
    }
}
