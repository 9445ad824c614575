using System;
using System.Diagnostics;
using System.IO;

namespace eventDecoderApp.Tests
{
    /// <summary>
    /// Starts the built program as a user does (Program keeps its EventFormatter in a static
    /// field, so each run needs a process of its own), in a new working folder, with the sample
    /// logs copied beside the tests served through EVENT_LOG_DIR. Returns what it printed.
    /// </summary>
    public static class ProgramRunner
    {
        public static readonly string LogDir = Path.Combine(AppContext.BaseDirectory, "logs");

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eventDecoderTests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Run(params string[] args)
        {
            return RunIn(NewFolder(), args);
        }

        public static string RunIn(string folder, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.WorkingDirectory = folder;
            start.RedirectStandardOutput = true;
            start.Environment["EVENT_LOG_DIR"] = LogDir;
            start.Environment["TZ"] = "UTC";
            start.Environment["DOTNET_SYSTEM_GLOBALIZATION_INVARIANT"] = "1";

            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
