/*
 * Removes an application's local data files and folders from the per-user LocalApplicationData
 * folder, either interactively or according to command-line switches. Main prints the switch list
 * and stops if a process with the application's name is running. It then builds the target paths
 * and calls RemoveFile or RemoveFolderTree for each selected item. The static askUser flag is set
 * only when no arguments are given, and both removers read it to decide whether to prompt. Last,
 * the parent data folder is deleted if nothing is left in it.
 */
using System;
using System.IO;
using System.Linq;

namespace CleanupTool
{
    public class Program
    {
        /// <summary>
        /// When true, each removal waits for the user to type exactly "yes"; it stays false in
        /// switch mode, so selected items are deleted without prompting.
        /// </summary>
        private static bool askUser;

        public static void Main(string[] args)
        {
            Console.WriteLine("Metatogger Cleanup Tool");
            Console.WriteLine();
            Console.WriteLine("Arguments:");
            Console.WriteLine(" /sf  --> Delete settings files");
            Console.WriteLine(" /rf  --> Delete recovery file");
            Console.WriteLine(" /md  --> Delete MusicBrainz local database");
            Console.WriteLine(" /cc  --> Delete cover cache");
            Console.WriteLine(" /fc  --> Delete fingerprints cache database");
            Console.WriteLine(" /sr  --> Delete scripts repository");
            Console.WriteLine(" /aeu --> Delete all traces except user settings and scripts");
            Console.WriteLine(" /all --> Delete ALL Metatogger traces!");
            Console.WriteLine();

            // Checks by process name only; if any such process exists, nothing is deleted and Main
            // returns before any path is built.
            if (System.Diagnostics.Process.GetProcessesByName("Metatogger").Length > 0)
            {
                Console.WriteLine("Metatogger must be closed before running this software to clean its traces.");
                return;
            }

            var mtAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Metatogger");
            string mbDb = Path.Combine(mtAppDataFolder, "MusicBrainz.db");
            string jmsDb = Path.Combine(mtAppDataFolder, "SessionRecovery.jms");
            string settings = Path.Combine(mtAppDataFolder, "SystemSettings.json");
            string advancedSettings = Path.Combine(mtAppDataFolder, "AdvancedSettings.json");
            string acoustidLite = Path.Combine(mtAppDataFolder, "Chromaprint.db");
            string cCache = Path.Combine(mtAppDataFolder, "CoverCache");
            string scriptsFolder = Path.Combine(mtAppDataFolder, "Scripts");

            // With no arguments every item is offered in turn, and each one needs its own
            // confirmation.
            if (args.Length == 0)
            {
                Console.WriteLine("No argument has been passed. Using interactive mode.");
                Console.WriteLine();
                askUser = true;
                RemoveFile("system settings", settings);
                RemoveFile("advanced settings", advancedSettings);
                RemoveFile("recovery", jmsDb);
                RemoveFile("MusicBrainz local database", mbDb);
                RemoveFolderTree("cover cache", cCache);
                RemoveFile("fingerprints cache database", acoustidLite);
                RemoveFolderTree("scripts repository", scriptsFolder);
            }
            else
            {
                // Switches are matched as whole, case-sensitive strings, so "/SF" or "-sf" select
                // nothing, and unknown switches are silently ignored. /all covers every item,
                // while /aeu covers the recovery file, both caches and the local database but
                // skips the two settings files and the scripts folder.
                if (args.Contains("/sf") || args.Contains("/all"))
                {
                    RemoveFile("system settings", settings);
                    RemoveFile("advanced settings", advancedSettings);
                }

                if (args.Contains("/rf") || args.Contains("/all") || args.Contains("/aeu"))
                {
                    RemoveFile("recovery", jmsDb);
                }

                if (args.Contains("/md") || args.Contains("/all") || args.Contains("/aeu"))
                {
                    RemoveFile("MusicBrainz local database", mbDb);
                }

                if (args.Contains("/cc") || args.Contains("/all") || args.Contains("/aeu"))
                {
                    RemoveFolderTree("cover cache", cCache);
                }

                if (args.Contains("/fc") || args.Contains("/all") || args.Contains("/aeu"))
                {
                    RemoveFile("fingerprints cache database", acoustidLite);
                }

                if (args.Contains("/sr") || args.Contains("/all"))
                {
                    RemoveFolderTree("scripts repository", scriptsFolder);
                }
            }


            // Runs in both modes; a declined or partial cleanup leaves entries behind, so the data
            // folder then stays in place.
            DeleteFolderIfEmpty(mtAppDataFolder);
        }

        /// <summary>
        /// A missing folder is reported and the method returns without prompting. Otherwise the
        /// delete is recursive, removing all subfolders and files. Any exception from it is caught
        /// and only its innermost message is printed, so one failure does not stop the remaining
        /// items. Every path ends with a blank line that separates items in the output.
        /// </summary>
        private static void RemoveFolderTree(string name, string path)
        {
            Console.WriteLine(string.Concat("Metatogger ", name, " folder removal:"));
            if (!Directory.Exists(path))
            {
                Console.WriteLine(string.Concat("There is no ", name, " folder to remove."));
                Console.WriteLine();
                return;
            }
            if (!askUser || AskUser(string.Concat("Do you really want to delete the ", name, " folder? [press 'yes' to delete]"), "yes"))
            {
                try
                {
                    Directory.Delete(path, true);
                    Console.WriteLine(string.Concat("The ", name, " folder has been deleted."));
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.GetBaseException().Message);
                }
            }
            else
            {
                Console.WriteLine(string.Concat("The ", name, " folder has not been deleted."));
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Same flow as RemoveFolderTree but for a single file; a failing File.Delete, for example
        /// on a locked file, is reported rather than thrown.
        /// </summary>
        private static void RemoveFile(string name, string path)
        {
            Console.WriteLine(string.Concat("Metatogger ", name, " file removal:"));
            if (!File.Exists(path))
            {
                Console.WriteLine(string.Concat("There is no ", name, " file to remove."));
                Console.WriteLine();
                return;
            }
            if (!askUser || AskUser(string.Concat("Do you really want to delete the ", name, " file? [press 'yes' to delete]"), "yes"))
            {
                try
                {
                    File.Delete(path);
                    Console.WriteLine(string.Concat("The ", name, " file has been deleted."));
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.GetBaseException().Message);
                }
            }
            else
            {
                Console.WriteLine(string.Concat("The ", name, " file has not been deleted."));
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Removes the folder only after confirming it exists and has no file or subfolder entries,
        /// so it never deletes content; for example, a folder still holding Scripts is left alone.
        /// </summary>
        private static void DeleteFolderIfEmpty(string path)
        {
            var dirName = path;
            if (dirName != null && Directory.Exists(dirName) && !Directory.EnumerateFileSystemEntries(dirName).Any())
            {
                // Passing false makes this a non-recursive delete, which does not remove a folder
                // that still has entries.
                Directory.Delete(dirName, false);
            }
        }

        /// <summary>
        /// Compares the whole typed line with expected, exactly and case-sensitively, so "Yes", "y"
        /// or " yes" count as a refusal; at end of input ReadLine returns null, which also never
        /// matches.
        /// </summary>
        private static bool AskUser(string question, string expected)
        {
            Console.WriteLine(question);
            return Console.ReadLine() == expected;
        }
    }
}
