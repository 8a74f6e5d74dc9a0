// Stand-in for AsyncOps.ProcessCaller / AsyncOps.DataReceivedEventArgs, the outside library the editor runs
// mpgtx and asfbin with. Only the members the editor calls: FileName, Arguments, Start(), WaitUntilDone() and
// one DataReceived event. It runs the tool with System.Diagnostics.Process, collects both output streams and,
// when WaitUntilDone returns, has raised every line on the caller's thread (Type "S" for output, "E" for
// errors), each stream closed by one event whose Text is null.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AsyncOps
{
	public class DataReceivedEventArgs : EventArgs
	{
		public string Type;
		public string Text;

		public DataReceivedEventArgs(string Type, string Text)
		{
			this.Type = Type;
			this.Text = Text;
		}
	}

	public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

	public class ProcessCaller
	{
		public string FileName;
		public string Arguments;
		public event DataReceivedEventHandler DataReceived;

		private Process mProcess;
		private readonly List<string> mOut = new List<string>();
		private readonly List<string> mErr = new List<string>();

		/// <summary>Starts the tool; throws when it cannot be started.</summary>
		public void Start()
		{
			mOut.Clear();
			mErr.Clear();
			ProcessStartInfo info = new ProcessStartInfo(FileName, Arguments);
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			mProcess = new Process();
			mProcess.StartInfo = info;
			mProcess.OutputDataReceived += (s, e) => { if (e.Data != null) lock (mOut) mOut.Add(e.Data); };
			mProcess.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (mErr) mErr.Add(e.Data); };
			mProcess.Start();
			mProcess.BeginOutputReadLine();
			mProcess.BeginErrorReadLine();
		}

		/// <summary>Waits for the tool to end, then hands on its output and error lines.</summary>
		public void WaitUntilDone()
		{
			if (mProcess == null)
			{
				throw new InvalidOperationException("The process was not started.");
			}
			mProcess.WaitForExit();
			mProcess.Close();
			mProcess = null;
			Raise("S", mOut);
			Raise("E", mErr);
		}

		private void Raise(string Type, List<string> Lines)
		{
			DataReceivedEventHandler handler = DataReceived;
			if (handler == null)
			{
				return;
			}
			foreach (string line in Lines)
			{
				handler(this, new DataReceivedEventArgs(Type, line));
			}
			handler(this, new DataReceivedEventArgs(Type, null));
		}
	}
}
