/*
 * A TabControl that, in simple mode, reports its whole size as the display rectangle, so pages
 * fill the control with no room for the tab strip. Simple mode can be enabled separately for the
 * designer.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MetatOGGer
{
    /// <summary>
    /// This is required to have the tabs hidden, not just invisible, and therefore
    /// leaving really weird gaps
    /// </summary>
    public class MyTabControl : System.Windows.Forms.TabControl
    {
        private bool simpleMode = false;
        [DefaultValue(false)]
        public bool SimpleMode
        {
            get { return simpleMode; }
            // Rebuilds the native window so the changed mode takes effect on an existing control.
            set { simpleMode = value; RecreateHandle(); }
        }

        private bool simpleModeInDesign = false;
        [DefaultValue(false)]
        public bool SimpleModeInDesign
        {
            get { return simpleModeInDesign; }
            set { simpleModeInDesign = value; RecreateHandle(); }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                // At design time simple mode applies only if SimpleModeInDesign is also set, e.g.
                // SimpleMode true with SimpleModeInDesign false keeps the tab strip in the
                // designer.
                if (simpleMode && (!DesignMode || simpleModeInDesign)) {
                    return new Rectangle(0, 0, Width, Height);
                } else {
                    return base.DisplayRectangle;
                }
            }
        }
    }
}
