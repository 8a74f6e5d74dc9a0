using Microsoft.VisualBasic;
using System.IO;

namespace Editor
{
	public class TraceLog
	{
		private string mName;
		private string mBackname;
		private StreamWriter mTrace;
		private StreamWriter mBackup;

		public TraceLog(string Name)
		{
			mName = Name;
		}

		public void Initialize(string Path)
		{
			// Path is prepended directly, so it must end with a separator. The backup name is built
			// from the bare name, before mName takes the full path.
			mBackname = Path + mName + "Last.Trace";
			mName = Path + mName +  ".Trace";

			mTrace = new StreamWriter(mName);
		}


	}
}
