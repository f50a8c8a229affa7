// Stand-in helper: runs the Debian ffmpeg tools (ffprobe, ffmpeg) that the Windows Media Foundation
// stand-ins of this folder hand their work on to.
using System;
using System.Diagnostics;
using System.IO;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    internal static class ExternalTool
    {
        /// <summary>
        /// Runs a program with the given arguments and returns its standard output; a non-zero exit
        /// throws with the program's error output.
        /// </summary>
        internal static string Run(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidDataException(program + " failed: " + error.Result);
                }
                return output;
            }
        }

        /// <summary>
        /// Quotes a path or value for a command line.
        /// </summary>
        internal static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "/").Replace("\"", "\\\"") + "\"";
        }
    }
}
