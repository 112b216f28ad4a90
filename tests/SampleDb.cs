using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
#if NETFRAMEWORK
using Microsoft.Win32;
#endif

namespace com.mivenia.core.Tests
{
    /// <summary>
    /// Fresh copies of the stand-ins' sample database, each in a new working directory.
    /// </summary>
    static class SampleDb
    {
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));

        static SampleDb()
        {
#if NETFRAMEWORK
            // Mono has a registry (.NET on Linux has none): record the stand-ins' folder as the classic application's installer would
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\mivenia"))
                key.SetValue("Programmverzeichnis", Path.Combine(Stubs, "bin"));
#endif
        }

        /// <summary>
        /// Connects to a fresh copy of the sample database, changed by edit where given.
        /// </summary>
        public static bool Connect(string user = "anna", string password = "geheim", Func<string, string> edit = null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "picdb-" + Guid.NewGuid().ToString("N"));
            var pictures = Path.Combine(Stubs, "sample", "pictures");
            Directory.CreateDirectory(Path.Combine(dir, "pictures"));
            foreach (var file in Directory.GetFiles(pictures))
                File.Copy(file, Path.Combine(dir, "pictures", Path.GetFileName(file)));
            var db = File.ReadAllText(Path.Combine(Stubs, "sample", "picdb.db"));
            File.WriteAllText(Path.Combine(dir, "picdb.db"), edit == null ? db : edit(db));
            Directory.SetCurrentDirectory(dir);
            Core.ConnectToDatabase("", ""); // fails, so that the next connect reads the new copy
            return Core.ConnectToDatabase(user, password);
        }

        /// <summary>
        /// The records of the database after a commit.
        /// </summary>
        public static string[] Committed()
        {
            Xunit.Assert.True(Core.Commit());
            return File.ReadAllLines("picdb.db");
        }

        /// <summary>
        /// Runs the query program as the classic application would, marking the pictures that match.
        /// </summary>
        public static void RunQueryProgram(string query)
        {
            var program = Path.Combine(Stubs, "bin", "pixquery", "miveniaQuery.exe");
            using (var process = Process.Start(new ProcessStartInfo(program, "/USER:anna /PASSWORD:geheim \"/QUERY:" + query + "\"") { UseShellExecute = false }))
                process.WaitForExit();
        }
    }

    /// <summary>
    /// Collects what the library logs.
    /// </summary>
    sealed class LogLines : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public LogLines() { Trace.Listeners.Add(this); }
        public override void Write(string message) { Lines.Add(message); }
        public override void WriteLine(string message) { Lines.Add(message); }
        protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
    }
}
