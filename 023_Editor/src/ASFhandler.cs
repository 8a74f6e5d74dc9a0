using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Editor
{
	/// <summary>
	/// Media handler class handling Microsoft (.asf,.wmv) files
	/// </summary>
	/// <remarks></remarks>
	public class ASFhandler:AbstractMediaHandler
	{
		public ASFhandler(ref frmMain Parent, string InputFile):base(ref Parent,InputFile)
		{
			
			// Appended to the base directory by RunConverter to form the executable path.
			mConverter = "asfbin ";
		}
		
		#region Implementation of Base
		/// <summary>
		/// Read Only Property that returns the supported extension.
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public override string this[bool LongForm = false]{
			get{
				if (LongForm)
				{
					return "Windows Media Files";
				}
				else
				{
					return ".asf";
				}
			}
			
			
		}
		
		/// <summary>
		/// This is the implementation of the IsSupported method, which returns the supported features for this class.
		/// </summary>
		/// <param name="Feature"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool get_IsSupported(string Feature)
		{
			if (Strings.InStr(" ", Feature, CompareMethod.Binary) > 0)
			{
				return true;
			}
			return false;
		}
		#endregion
		
		#region Editing Operations
		
		/// <summary>
		/// Implementation of the Save() method.
		/// Save only the selected Section or
		/// Delete only the selected section
		/// </summary>
		/// <param name="Filename">Output Filename</param>
		/// <param name="Segments">Selected Segments</param>
		/// <param name="Mode">Save or Delete</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Save(string Filename, Segment[] Segments, Mode Mode = Mode.SaveSelected)
		{
			
			base.Save(Filename, Segments, Mode.SaveSelected);
			
			RunConverter(GetSaveCommand(), true);
			
			// Success means the converter produced a non-empty file; the base already deleted any
			// earlier one.
			if (File.Exists(mOutFile))
			{
				FileInfo Finfo = new FileInfo(mOutFile);
				if (Finfo.Length > 0)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Joins multiple files together
		/// </summary>
		/// <param name="InFiles"></param>
		/// <param name="OutFile"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Join(string[] InFiles, string OutFile)
		{
			base.Join(InFiles, OutFile);
			
			RunConverter(GetFileJoinCommand(), true);
			if (File.Exists(mOutFile))
			{
				FileInfo Finfo = new FileInfo(mOutFile);
				if (Finfo.Length > 0)
				{
					return true;
				}
			}
			
			return false;
		}
		#endregion
		
		#region Information
		/// <summary>
		/// Implementation of ShowInfo() method.
		/// Shows information for one file
		/// </summary>
		/// <remarks></remarks>
		internal override void ShowInfo()
		{
			// A single input is named directly; the list form below is used for several files.
			string args = " -i \"" + mInFile + "\"" + " -infokf";
			RunConverter(args, true);
		}
		/// <summary>
		/// Implementation of ShowInfo() method
		/// Shows information for a list of files
		/// It simply makes a temporary list file and passes it to 
		/// The encoder as the File List
		/// </summary>
		/// <param name="Filenames"></param>
		/// <remarks></remarks>
		internal override void ShowInfo(string[] Filenames)
		{
			//try Crating a *.@@@
			try
			{
				// The list file goes into the current working directory, one name per line, and is
				// passed with -l.
				StreamWriter TempFile = new StreamWriter("TempMovica.@@@");
				int i =0;
				for(i=0; i<=Microsoft.VisualBasic.Information.UBound(Filenames, 1);i++){
					TempFile.WriteLine(Filenames[i]);
				}
				TempFile.Close();
				
				string Args = " -l TempMovica.@@@ -infokf";
				RunConverter(Args, true);
				
			}
			catch (Exception ex)
			{
				
			}
		}
		#endregion
		#region File Operations

		/// <summary>
		/// Returns the command used to Save the asf file
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		private string GetSaveCommand()
		{
			// Each segment adds its own -start/-stop pair, in array order.
			string Args = "-i \""+mInFile + "\"" + " -o " + "\"" + mOutFile + "\"";
			foreach(Segment Seg in mSegments){
				Args=Args+" -start "+Seg.Start.ToString() + " -stop "+Seg.Finish.ToString();
			}
			Args += " -details -y";
			return Args;
		}
		
		/// <summary>
		/// Returns the command Used to Join the asf files
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		private string GetFileJoinCommand()
		{
			string Args = null;
			int i =0;
			// UBound is the last index, so every file is included; Args starts null and += treats
			// null as empty.
			for(i=0; i<=Microsoft.VisualBasic.Information.UBound(mJoinFiles, 1);i++){
				Args += " -i \"" + mJoinFiles[i] + "\"";
			}
			Args += " -o \""  + mOutFile + "\"" + " -cvb -y -details";
			return Args;
		}
		#endregion
		
		#region Split Operations
		/// <summary>
		/// Splits the input file into various pieces of input duration each
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="Duration"></param>
		/// <param name="MediaDuration"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Split(string Filename, double Duration, double MediaDuration)
		{
			
			bool Ret = false;
			base.Split(Filename, Duration, MediaDuration);
			
			if (MediaDuration != 0 && Duration != 0)
			{
				try
				{
					//Create a list file with start time and duration
					StreamWriter SegList = new StreamWriter("MovicaTemp.@@@");
					
					// Same count rule as GetDurationSegments: 25 / 10 gives 3 lines "0,10",
					// "10,10", "20,10".
					int NumSegments = Convert.ToInt32(Math.Round(Conversion.Fix(MediaDuration/Duration)));
					
					if ((MediaDuration % Duration) > 0)
					{
						NumSegments++;
					}
					
					int i =0;
					for(i=0; i<=NumSegments-1;i++){
						// Every line asks for the full Duration, including the last one.
						SegList.WriteLine((Duration * i).ToString()+ "," + Duration.ToString());
					}
					
					SegList.Close();
					
					
					// Pieces are written to the input file's directory under the stripped output
					// name, or where the output name points when it is an absolute path.
					string args = "-i \""+ mInFile+ "\"" + " -s MovicaTemp.@@@ -sep -o \"" + Path.Combine(GetDefaultDir(), StripExtension(Filename)) + "{000}.asf\"" + " -unique -y";
					
					RunConverter(args, true);
					
					// Every file in that directory whose name starts with the stripped name counts
					// towards the expected total.
					if (CountOutputFiles(Filename) >= NumSegments)
					{
						Ret = true;
					}
					else
					{
						Ret = false;
					}
				}
				catch (Exception ex)
				{
					 MessageBox.Show(ex.Message, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			return Ret;
		}
		
		/// <summary>
		/// Splits the file into various equise size pieces
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="Size"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Split(string Filename, int Size)
		{
			
			// Size splitting always throws for this handler.
			throw new System.NotSupportedException("Equal Size is not supported currently");
		}
		
		/// <summary>
		/// Splits the file int the given number of pieces
		/// </summary>
		/// <param name="Filename"></param>
		/// <param name="Pieces"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public override bool Split(string Filename, short Pieces, double MediaDuration = 0)
		{
			bool Ret = false;
			// The base ignores duration, so passing 0 here changes nothing.
			base.Split(Filename, Pieces, 0);
			// Fewer than two pieces or an unknown duration returns false without running the
			// converter.
			if (Pieces >= 2 && MediaDuration != 0)
			{
				try
				{
					//Create a list file with start time and duration
					StreamWriter SegList = new StreamWriter("MovicaTemp.@@@");
					
					// 100 split in 4 gives lines "0,25", "25,25", "50,25", "75,25".
					double Duration = MediaDuration / Pieces;
					
					int i =0;
					for(i=0;i<= Pieces-1;i++){
						SegList.WriteLine((Duration * i).ToString()+ "," + Duration.ToString());
					}
					
					SegList.Close();
					//Default output directory is input directory
					
					string args = "-i \""+ mInFile + "\"" + " -s MovicaTemp.@@@ -sep -o \"" + Path.Combine(GetDefaultDir(), StripExtension(Filename)) + "{000}.asf\"" + " -unique -y";
					
					RunConverter(args, true);
					
					if (CountOutputFiles(Filename) >= Pieces)
					{
						Ret = true;
					}
					else
					{
						Ret = false;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Failed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			return Ret;
		}
		#endregion
	}
}
