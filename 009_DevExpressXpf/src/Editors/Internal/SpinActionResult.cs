/*
 * Pairs two flags, SpinParent and SpinResult, so a spin step returns both together.
 */
namespace DevExpress.Xpf.Editors.Internal
{
    class SpinActionResult
    {
        internal bool SpinParent { get; set; }

        internal bool SpinResult { get; set; }
    }
}
