/*
 * Four string identifiers in declaration order, from Cancel = 0 to Finish = 3.
 */
namespace DevExpress.Xpf.Core.WizardFramework.Localizer {
    using DevExpress.Xpf.Core;    

    public enum WizardStringId {
        Cancel,
        Prev,
        Next,
        Finish,

    }
}
