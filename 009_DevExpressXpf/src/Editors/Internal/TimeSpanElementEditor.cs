/*
 * Abstract contract for editing one element of a time span value, covering insert, delete, spin up
 * or down with a carry flag to the next element, and a numeric result.
 */
namespace DevExpress.Xpf.Editors.Internal
{
    public abstract class TimeSpanElementEditor
    {

        public abstract string DisplayText { get; }

        public abstract bool Insert(string inserted);
        public abstract bool Delete();
        public abstract bool SpinUp(out bool spinNext);
        public abstract bool SpinDown(out bool spinNext);

        public abstract long GetResult();

        public abstract bool FinalOperatorInsert { get; }
    }
}
