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
			// Path is prepended directly, so it must end with a separator.
			mName = Path + mName +  ".Trace";
			// mName already holds the full path here, so the backup name is built from that path.
			mBackname = Path + mName + "Last.Trace";

			mTrace = new StreamWriter(mName);
		}


	}
}
