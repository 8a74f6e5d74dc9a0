/*
 * A single theme key, WizardBackground, with the implicit value 0.
 */
using System.Windows;

namespace DevExpress.Xpf.Utils.Themes {
    public enum WizardThemeKeys {
        WizardBackground,
    }
}
