namespace Editor
{
	/// <summary>
	/// The handler's construction: it keeps the form and the input file, and creates the process runner whose
	/// output and error lines go to the form's trace (frmMain.MessageRecd).
	/// </summary>
	public abstract partial class AbstractMediaHandler
	{
		public AbstractMediaHandler(ref frmMain Parent, string InputFile)
		{
			mParent = Parent;
			mInFile = InputFile;
			ProcessCaller = new AsyncOps.ProcessCaller();
			ProcessCaller.DataReceived += new AsyncOps.DataReceivedEventHandler(mParent.MessageRecd);
		}
	}
}
