using System;
using System.IO;
using Chaos.Data;
using Example;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the program as the README does (the example's scene on the stand-ins) and drives its console.
    /// </summary>
    public static class App
    {
        public static readonly string Root = FindRoot();
        public static string Install => Path.Combine(Root, "stubs", "RustInstall");
        private static string SavedInstall => Path.Combine(DataTable.InstallPath, "rust_install_dir");

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Build.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }

            return dir;
        }

        /// <summary>
        /// A new scene with no saved install: the program asks for one.
        /// </summary>
        public static void StartFresh()
        {
            File.Delete(SavedInstall);
            SceneBuilder.Build();
        }

        /// <summary>
        /// A later start (the stand-in install saved), then the given table, or a copy of the sample table, loaded
        /// through the load button. Returns the table's path.
        /// </summary>
        public static string StartWithTable(string table = null)
        {
            File.WriteAllText(SavedInstall, JsonConvert.SerializeObject(Install));
            SceneBuilder.Build();
            table ??= Copy(Path.Combine(Root, "example", "sample_table.json"));
            Run("wait 1", "click LoadTable", table);
            return table;
        }

        /// <summary>
        /// A copy in a new temporary folder, so a test may write it.
        /// </summary>
        public static string Copy(string file)
        {
            var copy = Path.Combine(TempFolder(), Path.GetFileName(file));
            File.Copy(file, copy);
            return copy;
        }

        public static string TempFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "editor-tests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Runs console lines (commands, and answers to file dialogs) and returns what the program printed.
        /// </summary>
        public static string Run(params string[] lines)
        {
            var output = new StringWriter();
            var (oldOut, oldIn) = (Console.Out, Console.In);
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
            try
            {
                Player.Run(Console.In);
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }

            return output.ToString();
        }
    }
}
