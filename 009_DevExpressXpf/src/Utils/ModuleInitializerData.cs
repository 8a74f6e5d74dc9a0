/*
 * Empty class with no members, so instances carry no data.
 */
namespace DevExpress.Xpf.Utils {
    public class ModuleInitializerData {
    }
}
