/*
 * Slider whose thumb dragging leaves Value unchanged, because base drag handling is skipped.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Metatogger.Windows
{
    public class SliderIgnoreDelta : Slider
    {
        /// <summary>
        /// Not calling base keeps drag deltas from updating Value.
        /// </summary>
        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
           
        }
    }
}
