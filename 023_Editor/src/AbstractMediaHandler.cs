using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AsyncOps;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Editor
{
	public abstract partial class AbstractMediaHandler
	{
		/// <summary>
		/// Numeric values 1 and 2 match the Mode documented on Save.
		/// </summary>
		public enum Mode
		{
			SaveSelected = 1,
			DeleteSelected = 2
		}
		
		internal frmMain mParent;
		internal string mInFile;
		internal string mOutFile;
		internal string[] mJoinFiles;
		internal string mCutter;
		internal string mConverter;
		internal Segment[] mSegments;
		[AccessedThroughProperty("ProcessCaller")]
		private AsyncOps.ProcessCaller _ProcessCaller;
		internal StreamReader mStdOut;
		internal double mMediaDuration;
		#region "derived class implementations
		/// <summary>
		///  Returns the Extension supported by this handler 
		/// </summary>
		/// <param name="LongForm">The extension returned is supposed to be full</param>
		[IndexerName("Extension")]
		public abstract string this[bool LongForm = false]
		{
			// LongForm true asks for the descriptive name; false asks for the short dotted
			// extension.
			get;
		}
		/// <summary>
		/// Returns info regarding various feature supported by those conversion utilities.
		/// </summary>
		/// <remarks></remarks>
		public abstract bool get_IsSupported(string Feature);
		/// <summary>
		///  Displays information for a given file
		/// </summary>
		internal abstract void ShowInfo();
		/// <summary>
		///  Displays information for a given array of files
		/// </summary>
		/// <param name="Filenames"></param>
		internal abstract void ShowInfo(string[] Filenames);
		#endregion
		
		
		private AsyncOps.ProcessCaller ProcessCaller
		{
			get
			{
				return this._ProcessCaller;
			}
            			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				_ProcessCaller = value;
			}
		}
		//Input & Output File property
		public string InputFile
		{
			get
			{
				return mInFile;
			}
			set
			{
				mInFile = value;
			}
		}
		
		/// <summary>
		/// SaveAs method is used to save selected section of file
		/// or to delete selected section from a file
		/// </summary>
		/// <param name="Filename">output filename</param>
		/// <param name="Segments">array of segments (start,finish) to be saved or deleted</param>
		/// <param name="Mode">SaveSelected=1 / DeleteSelected=2</param>
		public virtual bool Save( string Filename, Segment[] Segments, Mode Mode = Mode.SaveSelected)
		{
			
			// The base only records state and clears old output; it always returns false, so each
			// override decides success itself.
			mOutFile = Filename;
			// Removing an earlier output first means a file found after the converter runs can
			// only come from this run.
			DeleteFile(mOutFile);
			mSegments = Segments;
			
			return false;
		}
		
		/// <summary>
		/// Join method is used to join multiple files together
		/// </summary>
		/// <param name="InFiles">Array of files to be joined together</param>
		/// <param name="OutFile">Name of the file on whih joined files are saved</param>
		public virtual bool Join(string[] InFiles, string OutFile)
		{
			mOutFile = OutFile;
			DeleteFile(mOutFile);
			mJoinFiles = InFiles;
			
			return false;
		}
		
		/// <summary>
		/// Split methods are used to split the input file into various pieces
		/// </summary>
		/// <param name="Filename">File/Path where splitted pieces are to be saved</param>
		/// <param name="Duration">The duration of each piece, if the file is to be split on the basis of duration</param>
		/// <param name="MediaDuration">The duration of the whole media</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public virtual bool Split(string Filename, double Duration, double MediaDuration)
		{
			
			mOutFile = Filename;
			ShowInfo();
			return false;
		}
		
		public virtual bool Split(string Filename, int Size)
		{
			
			mOutFile = Filename;
			ShowInfo();
			return false;
		}
		
		public virtual bool Split(string Filename, short Pieces, double MediaDuration = 0)
		{
			
			mOutFile = Filename;
			ShowInfo();
			return false;
		}
		
		/// <summary>
		/// Returns an array of segments based on duration, start, stop
		/// </summary>
		/// <param name="MediaDuration"></param>
		/// <param name="PieceDur"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		protected Segment[] GetDurationSegments(double MediaDuration, double PieceDur)
		{
			Segment[] Tempsegments = default(Segment[]);
			
			// When either value is zero no segments are built and null is returned.
			if (MediaDuration != 0 && PieceDur != 0)
			{
				// Whole pieces plus one for any remainder: 25 / 10 gives 2, remainder 5, so 3
				// segments 0-10, 10-20, 20-25; 20 / 10 gives exactly 2.
				int EndInd = Convert.ToInt32(Math.Round(Conversion.Fix(MediaDuration / PieceDur)));
				if ((MediaDuration % PieceDur) > 0)
				{
					EndInd++;
				}
				Tempsegments = new Segment[EndInd - 1 + 1];
				
				int i =0;
				for(i=0;i<=EndInd-1;i++){
					Tempsegments[i] = new Segment();
					Tempsegments[i].Start = i * PieceDur;
					Tempsegments[i].Finish = (i + 1) * PieceDur;
				}
				
				// The last piece ends at the media end rather than at a full piece length.
				Tempsegments[EndInd - 1].Finish = MediaDuration;
				
				return Tempsegments;
			}
			
			return Tempsegments;
		}
		
		/// <summary>
		/// Returns an array of segments based on number of pieces
		/// </summary>
		/// <param name="MediaDuration"></param>
		/// <param name="Pieces"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		protected Segment[] GetPieceSegments(double MediaDuration, int Pieces)
		{
			Segment[] Tempsegments = default(Segment[]);
			
			// When either value is zero no segments are built and null is returned.
			if (MediaDuration != 0 && Pieces != 0)
			{
				// Equal pieces: 100 / 3 gives 33.33 each; the last Finish is then set to exactly
				// 100 so rounding never leaves a gap.
				double PieceDur = MediaDuration / Pieces;
				Tempsegments = new Segment[Pieces - 1 + 1];
				
				int i =0;
				for(i=0;i<=Pieces-1;i++){
					Tempsegments[i] = new Segment();
					Tempsegments[i].Start = i * PieceDur;
					Tempsegments[i].Finish = (i + 1) * PieceDur;
				}
				
				Tempsegments[Pieces - 1].Finish = MediaDuration;
				return Tempsegments;
			}
			
			return Tempsegments;
		}
		
		/// <summary>
		/// Returns a split filename by appending a number to the name of the filename.
		/// Eg if Filename = filename.asf , returns filename0001.asf
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="Number">The number to be appended</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public string GetSplitName( string Filename, int Number = 0)
		{
			int StrInd = 0;
			string Ret = null;
			
			// An empty name after trimming returns null.
			Filename = Strings.Trim(Filename);
			if (Strings.Len(Filename) != 0)
			{
				// InStrRev is 1-based and the name must contain a dot, so StrInd - 1 is the
				// zero-based index of the last dot.
				StrInd = Strings.InStrRev(Filename, ".", -1, CompareMethod.Binary);
				string strNumber = Filename.Substring(0, StrInd - 1);
				if (Number > 0)
				{
					
					// "clip.asf" with 7 gives "clip0007.asf"; numbers above 9999 keep all their
					// digits.
					strNumber = strNumber + Strings.Trim((Number.ToString().PadLeft(4, '0')));
				}
				else
				{
					// Number 0 or below gives "clip_part.asf" instead of a number.
					strNumber = strNumber + "_part";
				}
				return strNumber+Filename.Substring(StrInd - 1);
			}
			
			return Ret;
		}
		
		/// <summary>
		/// Runs the Converter/Cutter using parameters supplied
		/// </summary>
		/// <param name="Args">Parameters to be supplied when running the converter/cutter</param>
		/// <param name="ShowOut"></param>
		/// <remarks>The run is retried up to five times until it succeeds.</remarks>
		internal void RunConverter(string Args, bool ShowOut)
		{
			
			// The converter is resolved against the application base directory, not the working
			// directory.
			string SysBin = System.AppDomain.CurrentDomain.BaseDirectory;
			
			ProcessCaller.FileName =  SysBin + mConverter;
			ProcessCaller.Arguments = Args;
			
			string msg = "\r\nUsing converter : " + SysBin + mConverter;
            msg = (msg + "\r\nWith arguments : " + Args) + "\r\n";
			msg=msg+ "\r\nPlease wait...\r\n";
			mParent.UpdateRTF(msg,modMain.MessageType.AsUsual);
			mParent.UpdateRTF("Detailed results will follow:\r\n",modMain.MessageType.AsUsual);
			
			int i =1;
			
			// Up to five attempts, 500 ms apart; only an exception from Start or WaitUntilDone
			// causes a retry, whatever the converter's own result.
			for (i = 1; i <= 5; i++)
			{
				try{
					ProcessCaller.Start();
					ProcessCaller.WaitUntilDone();
					break;
				}catch(Exception ex){
					Thread.Sleep(500);
				}
			}
			
			// A successful attempt breaks out with i at most 5, so i reaches 6 only after all five
			// attempts threw.
			if (i == 6)
			{
				Interaction.MsgBox("Could not complete operation. Please try again later.");
			}
			
		}
		#region File Operations
		/// <summary>
		/// Deletes a file
		/// </summary>
		/// <param name="Filename"></param>
		/// <remarks></remarks>
		private void DeleteFile( string Filename)
		{
			// FileInfo.Delete does nothing when the file is absent, so callers need not check
			// first.
			System.IO.FileInfo File = new System.IO.FileInfo(Filename);
			File.Delete();
		}
		#endregion
		
		#region String Functions
		/// <summary>
		/// Strips Extension away from the Filename passed
		/// </summary>
		/// <param name="Filename"></param>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		protected string StripExtension( string Filename)
		{
			// InStrRev is 1-based, so Substring(StrInd) is the text after the last dot: "clip.wmv"
			// gives "wmv" and returns "clip".
			int StrInd = Strings.InStrRev(Filename, ".", -1, CompareMethod.Binary);
			
			if (Strings.InStr("wmv|asf|mpg|mpeg", Filename.Substring(StrInd), CompareMethod.Binary) > 0)
			{
				return Filename.Substring(0, StrInd - 1);
			}
			// Names whose extension is not in the list come back unchanged.
			return Filename;
		}
		#endregion
		
		#region Helper Functions
		/// <summary>
		/// Retruns default directory for Split file operations.
		/// If input is "E:\Test\example.asf"
		/// then sholuld return E:\Test\
		/// If retruning back nothing then input passed is inappropriate
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		protected string GetDefaultDir()
		{
			try
			{
				FileInfo Finfo = new FileInfo(mInFile);
				// The trailing separator lets callers append a file name directly; any failure
				// reading mInFile returns null.
				return Finfo.DirectoryName + Path.DirectorySeparatorChar;
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// Counts the files whose name starts with Filename's stripped name, in the folder Filename
		/// points to (the input's folder for a bare name, as GetDefaultDir gives).
		/// </summary>
		protected int CountOutputFiles(string Filename)
		{
			FileInfo Output = new FileInfo(Path.Combine(GetDefaultDir(), Filename));
			return Output.Directory.GetFiles(StripExtension(Output.Name) + "*").Length;
		}
		#endregion
	}
	
	#region Supporting Classes
	/// <summary>
	/// Segment class can be used to specify a given segment
	/// The class consists of two public fields
	/// </summary>
	public class Segment
	{
		/// <summary>
		/// Start and Finish are passed to the converter as written, so they share the units of the
		/// media duration.
		/// </summary>
		public double Start;
		public double Finish;
		public Segment()
		{
		}
	}
	#endregion
}
