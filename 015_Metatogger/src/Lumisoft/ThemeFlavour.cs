/*
 * Lists three theme choices with fixed numeric values.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace Lumisoft
{
    public enum ThemeFlavour
    {
        /// <summary>
        /// Zero, so an unset field of this type reads as Default.
        /// </summary>
        Default = 0,
        Light = 1,
        Dark = 2
    }
}
