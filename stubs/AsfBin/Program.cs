// Stand-in for AsfBin, the Windows command-line tool the editor runs for .wmv/.asf files (not available here).
// It accepts the command lines the editor's ASF handler builds and does the work with ffmpeg/ffprobe
// (Debian package ffmpeg), writing WMV2/WMA2 in an ASF container:
//   -i IN -o OUT -start S -stop F [-start S -stop F ...] [-details] [-y]    keep the listed spans (seconds)
//   -i A -i B [...] -o OUT [-cvb] [-y] [-details]                          join the inputs in order
//   -i IN -s LIST -sep -o "DIR/NAME{000}.asf" [-unique] [-y]                 one file per "start,duration" line
//   -i IN -infokf  |  -l LIST -infokf                                         print stream information
// Other AsfBin options are not supported. Exit code 0 on success.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AsfBin
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			List<string> inputs = new List<string>();
			List<double[]> spans = new List<double[]>();
			string output = null, splitList = null;
			bool info = false;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "-i": inputs.Add(args[++i]); break;
						case "-l": inputs.AddRange(File.ReadAllLines(args[++i]).Where(l => l.Trim().Length > 0).Select(l => l.Trim())); break;
						case "-o": output = args[++i]; break;
						case "-s": splitList = args[++i]; break;
						case "-start": spans.Add(new[] { Number(args[++i]), double.MaxValue }); break;
						case "-stop": spans[spans.Count - 1][1] = Number(args[++i]); break;
						case "-infokf": info = true; break;
						case "-details": case "-y": case "-cvb": case "-sep": case "-unique": break;
						default: throw new ArgumentException("Unknown option " + args[i]);
					}
				}
				if (inputs.Count == 0)
				{
					throw new ArgumentException("No input file (-i or -l)");
				}
				if (info)
				{
					foreach (string f in inputs)
					{
						Console.WriteLine("File: " + f);
						Console.WriteLine(Run("ffprobe", "-hide_banner \"" + f + "\"", true));
					}
					return 0;
				}
				if (output == null)
				{
					throw new ArgumentException("No output file (-o)");
				}
				if (splitList != null)
				{
					return Split(inputs[0], splitList, output);
				}
				if (inputs.Count > 1)
				{
					return Cut(inputs, new List<double[]>(), output);
				}
				return Cut(inputs, spans, output);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("asfbin: " + ex.Message);
				return 1;
			}
		}

		// Times come as the editor's double.ToString(): the current culture's separator, else invariant.
		private static double Number(string Text)
		{
			double d;
			if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
			{
				return d;
			}
			return double.Parse(Text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static string Inv(double d)
		{
			return d.ToString("0.###", CultureInfo.InvariantCulture);
		}

		/// <summary>Keeps the spans of one input (all of it when none), or joins several inputs, into one file.</summary>
		private static int Cut(List<string> Inputs, List<double[]> Spans, string Output)
		{
			bool audio = Inputs.All(HasAudio);
			StringBuilder graph = new StringBuilder();
			StringBuilder pads = new StringBuilder();
			int n = 0;
			if (Inputs.Count == 1 && Spans.Count > 0)
			{
				foreach (double[] s in Spans)
				{
					string range = "start=" + Inv(s[0]) + (s[1] == double.MaxValue ? "" : ":end=" + Inv(s[1]));
					graph.Append("[0:v]trim=" + range + ",setpts=PTS-STARTPTS[v" + n + "];");
					if (audio) graph.Append("[0:a]atrim=" + range + ",asetpts=PTS-STARTPTS[a" + n + "];");
					pads.Append("[v" + n + "]" + (audio ? "[a" + n + "]" : ""));
					n++;
				}
			}
			else
			{
				for (; n < Inputs.Count; n++)
				{
					graph.Append("[" + n + ":v]setpts=PTS-STARTPTS[v" + n + "];");
					if (audio) graph.Append("[" + n + ":a]asetpts=PTS-STARTPTS[a" + n + "];");
					pads.Append("[v" + n + "]" + (audio ? "[a" + n + "]" : ""));
				}
			}
			graph.Append(pads + "concat=n=" + n + ":v=1:a=" + (audio ? 1 : 0) + "[v]" + (audio ? "[a]" : ""));
			string ins = string.Join(" ", Inputs.Select(f => "-i \"" + f + "\""));
			return Encode(ins + " -filter_complex \"" + graph + "\" -map \"[v]\"" + (audio ? " -map \"[a]\"" : ""), Output);
		}

		/// <summary>One output per "start,duration" line; {000} in the name becomes the piece's number.</summary>
		private static int Split(string Input, string ListFile, string Pattern)
		{
			double total = Duration(Input);
			int piece = 0;
			foreach (string line in File.ReadAllLines(ListFile))
			{
				string[] f = line.Split(',');
				if (f.Length != 2)
				{
					continue;
				}
				double start = Number(f[0]), length = Number(f[1]);
				if (start >= total)
				{
					break;
				}
				piece++;
				string name = Pattern.Replace("{000}", piece.ToString("000"));
				int rc = Encode("-ss " + Inv(start) + " -t " + Inv(length) + " -i \"" + Input + "\"", name);
				if (rc != 0)
				{
					return rc;
				}
			}
			return 0;
		}

		private static int Encode(string InputPart, string Output)
		{
			Console.WriteLine("Writing " + Output);
			Run("ffmpeg", "-v error -y " + InputPart + " -c:v wmv2 -c:a wmav2 -f asf \"" + Output + "\"", false);
			return File.Exists(Output) && new FileInfo(Output).Length > 0 ? 0 : 1;
		}

		private static bool HasAudio(string File)
		{
			return Run("ffprobe", "-v error -select_streams a -show_entries stream=index -of csv=p=0 \"" + File + "\"", false).Trim().Length > 0;
		}

		private static double Duration(string File)
		{
			return double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + File + "\"", false).Trim(),
				CultureInfo.InvariantCulture);
		}

		/// <summary>Runs a tool; returns its output (its error stream too when Both), and passes its errors on.</summary>
		private static string Run(string Tool, string Args, bool Both)
		{
			ProcessStartInfo info = new ProcessStartInfo(Tool, Args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process p = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> err = p.StandardError.ReadToEndAsync();
				string o = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				if (Both)
				{
					return o + err.Result;
				}
				if (err.Result.Trim().Length > 0)
				{
					Console.Error.WriteLine(err.Result.Trim());
				}
				return o;
			}
		}
	}
}
