/*
 * Extends IBarCodeData with a read-only BinaryData byte array.
 */
using DevExpress.XtraPrinting.BarCode;

namespace DevExpress.Xpf.Editors {
    public interface IFullBarCodeData : IBarCodeData {
        byte[] BinaryData { get; }
    }
}
