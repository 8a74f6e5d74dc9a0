/*
 * Drives the mpgtx command-line tool for MPEG files. Each operation first lets the base handler
 * record its arguments, then builds an argument string from the input file, output file, segments
 * or join list, and runs it with RunConverter. Success is then judged from the disk: saving and
 * joining need a non-empty output file, and the three split modes count output files. CFmt turns
 * seconds into mpgtx time stamps, and time-based splitting also reads the duration estimate that
 * mpgtx printed into the main form's trace box.
 */
using AsyncOps;
using Microsoft.VisualBasic;
using System;
using System.Linq;

namespace Editor
{
	public class MPGhandler : AbstractMediaHandler
	{
		public MPGhandler(ref frmMain Parent, string InputFile)
			: base(ref Parent, InputFile)
		{
			mConverter = "mpgtx ";
		}

		/// <summary>
		/// The short form gives the extension and the long form a description; frmMain joins them
		/// into save-dialog filters such as "MPEG Files |*.mpg".
		/// </summary>
		public override string this[bool LongForm = false]
		{
			get
			{
				if (LongForm)
				{
					return "MPEG Files";
				}
				return ".mpg";
			}
		}

		public override bool get_IsSupported(string Feature)
		{
			// Binary-compare substring test against "SizeSplit|", so a Feature of "SizeSplit"
			// reports true.
			if (Strings.InStr("SizeSplit|", Feature, 0) > 0)
			{
				return true;
			}
			return false;
		}

		public override bool Save(string Filename, Segment[] Segments, Mode Mode=Mode.SaveSelected)
		{
			// The base call always receives Mode.SaveSelected, whatever Mode was passed in.
			base.Save(Filename, Segments, Mode.SaveSelected);
			RunConverter(GetSaveCommand(), false);
			
			// Check if output has been generated & return output
			if (System.IO.File.Exists(mOutFile))
			{
				System.IO.FileInfo fI = new System.IO.FileInfo(mOutFile);
				if (fI.Length > 0)
				{
					return true;
				}
			}

			return false;
		}

		public override bool Join(string[] InFiles, string OutFile)
		{
			base.Join(InFiles, OutFile);
			RunConverter(GetFileJoinCommand(), true);

			// Check if output has been generated & return output
			if (System.IO.File.Exists(mOutFile))
			{
				System.IO.FileInfo fI = new System.IO.FileInfo(mOutFile);
				if (fI.Length > 0)
				{
					return true;
				}
			}

			return false;
		}


		internal override void ShowInfo()
		{
			RunConverter("-i \"" + mInFile + "\"", true);
		}

		/// <summary>
		/// UBound gives the last index, so the loop runs mpgtx -i once on every element in turn.
		/// </summary>
		internal override void ShowInfo(string[] Filenames)
		{
			for (int i = 0; i <= Information.UBound(Filenames, 1); i++)
			{
				RunConverter("-i \"" + Filenames[i] + "\"", true);
			}
		}

		private string GetSaveCommand()
		{
			string Command = "-j \"" + mInFile + "\"";
			foreach (Segment S in mSegments)
			{
				// Each segment becomes a bracketed range, e.g. Start 0 and Finish 100 give "
				// [00:00.01-01:40.00]".
				Command += " [" + CFmt(S.Start) + "-" + CFmt(S.Finish) + "]";
			}

			Command += " -o \"" + mOutFile + "\"";
			Command += " -f";
			return Command;
		}

		private string CFmt(double DblTime)
		{
			// Zero is written as 0.01 s, so a range starting at the very beginning reads 00:00.01.
			if (DblTime == 0)
			{
				DblTime = 0.01;
			}

			// Seconds become a fraction of a day for FromOADate: 100 s gives 00:01:40 and prints
			// as 01:40.00, while 3725 s reaches the hour form 01:02:05.00.
			System.DateTime T = System.DateTime.FromOADate(DblTime / 86400);
			if (DblTime >= 3600)
			{
				return T.ToString("HH:mm:ss.ff");
			}

			return T.ToString("mm:ss.ff");
		}

		private string GetFileJoinCommand()
		{
			// mpgtx -j file1 file2 ... fileN -o joined.mpg
			string Command = "-j ";
			for (int i = 0; i <= Information.UBound(mJoinFiles, 1); i++)
			{
				Command += "\"" + mJoinFiles[i] + "\"" + " ";
			}
			Command += " -o \"" + mOutFile + "\"";
			Command += " -f";
			return Command;
		}

		public override bool Split(string Filename, double Duration, double MediaDuration)
		{
			base.Split(Filename, Duration, MediaDuration);
// Need to calculate no of parts
			if (MediaDuration != 0 && Duration != 0)
			{

				double dblDuration = GetDuration();

				// Verify actual duration as given by mpgtx
				if (dblDuration < MediaDuration)
				{
					MediaDuration = dblDuration;
				}

				// Parts round up: MediaDuration 250 and Duration 100 give Fix(2.5) = 2, plus one
				// for the 50 s remainder, so 3.
				int iParts = (int)Math.Round(Conversion.Fix(MediaDuration / Duration));
				if (MediaDuration % Duration > 0)
				{
					iParts++;
				}

				// first split = duration of 'Span'
				string Command = "-s -f -b \"" + StripExtension(Filename) + "\"";
				Command += " \"" + mInFile + "\"" + " [-" + CFmt(Duration) + "]";
				int i = 1;
				// With 3 parts this emits [-01:40.00], one middle range [01:40.00-03:20.00], then
				// the open tail [03:20.00-]; with 2 parts the loop adds nothing.
				while (i <= iParts - 2)
				{
					Command += " [" + CFmt(Duration * i) + "-" + CFmt(Duration * (i + 1)) + "]";
					i++;
				}

				Command += " [" + CFmt(Duration * (iParts - 1)) + "-]";

				RunConverter(Command, true);

				// Check if output has been generated & return output
				// Success is judged by counting files that match the base name, so stray files
				// with that prefix count too.
				if (CountOutputFiles(Filename) >= iParts)
				{
					return true;
				}

				return false;
			}
			return false;
		}

		public override bool Split(string Filename, short Pieces, double MediaDuration=0)
		{
			base.Split(Filename, Pieces);

			// Str puts a leading space before a positive number and Trim drops it, so 4 pieces
			// gives "-4".
			RunConverter("-" + Strings.Trim(Conversion.Str(Pieces)) + " " +
				"\"" + mInFile + "\"" + 
				" -f -b " + "\"" + StripExtension(mOutFile) + "\"", true);

			// Check if output has been generated & return output
			if (CountOutputFiles(Filename) >= Pieces)
			{
				return true;
			}

			return false;
		}

		// Custom function to split into segments of set file size (in Kb)
		public override bool Split(string Filename, int Size)
		{
			base.Split(Filename, Size);
			// Calculate no of odd parts required
			try
			{
				System.IO.FileInfo FI = new System.IO.FileInfo(mInFile);
				long Bytes = FI.Length;
				int Parts;

				// Convert # of bytes to Kb
				Bytes = (long)Math.Round(Bytes / 1024.0);

				int i;
				string Command = "-s -f -b \"" + StripExtension(mOutFile) + "\"" + " \"" + mInFile + "\"" + " {";

				// Parts is truncated: 10000 KB at Size 3000 gives 3, and the loop and closing line
				// build "{3000k-6000k-9000k}".
				Parts = (int)Math.Round(Conversion.Fix((double)Bytes / Size));

				for (i = 1; i <= Parts - 1; i++)
				{
					Command += Strings.Trim(Conversion.Str(i * Size)) + "k-";
				}

				Command += Strings.Trim(Conversion.Str(Parts * Size)) + "k}";

				RunConverter(Command, true);
			}
			catch (Exception E)
			{
				// The error is only shown; the file count below still decides the result.
				Interaction.MsgBox(E.Message, MsgBoxStyle.OkOnly);
			}

			// Any count above one is taken as success, whatever Parts was.
			if (CountOutputFiles(Filename) > 1)
			{
				return true;
			}
			return false;
		}

		private double GetDuration()
		{
			// InStrRev finds the latest estimate in the trace. Substring starts at p + 19, one
			// character past the 19-character label in zero-based terms, and Val reads the number
			// from up to 9 characters there.
			int p = Strings.InStrRev(this.mParent.rtfTrace.Text, "Estimated Duration:");
			if (p > 0)
			{
				return Conversion.Val(this.mParent.rtfTrace.Text.Substring(p + 19, 9));
			}

			// With no estimate, a very large value comes back, so Split's comparison keeps the
			// MediaDuration it was given.
			return 9.99999999999e+11;
		}
	}
}
