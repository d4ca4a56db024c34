// Stand-in for the game's code (Rust.FileSystem): instead of the install's asset bundles, the
// file <install>/Bundles/Bundles is a plain-text list of item definitions, one per line:
// shortname|Display Name|stackable|condition, e.g. "scrap|Scrap|1000|false". Blank lines and
// lines starting with '#' are skipped.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Rust.FileSystem
{
    /// <summary>
    /// Loads the item definitions of a game install from its Bundles file. A missing or unreadable
    /// file, or a line that can't be parsed, sets isError and a loadingError naming the file and
    /// the fault, and leaves no definitions.
    /// </summary>
    public class AssetBundleBackend
    {
        public bool isError;
        public string loadingError = string.Empty;

        /// <summary>
        /// The definitions in file order; icons are left for ItemManager.Initialize.
        /// </summary>
        public readonly List<ItemDefinition> itemDefinitions = new List<ItemDefinition>();

        public AssetBundleBackend(string bundlesPath)
        {
            string[] lines;

            if (!File.Exists(bundlesPath))
            {
                SetError(bundlesPath, "the file does not exist");
                return;
            }

            try
            {
                lines = File.ReadAllLines(bundlesPath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException || e is ArgumentException)
            {
                SetError(bundlesPath, "the file could not be read: " + e.Message);
                return;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                string fault = ParseLine(line, out ItemDefinition definition);
                if (fault != null)
                {
                    SetError(bundlesPath, "line " + (i + 1) + ": " + fault);
                    itemDefinitions.Clear();
                    return;
                }

                itemDefinitions.Add(definition);
            }
        }

        /// <summary>
        /// Returns null and the definition for a good line, or a description of its fault.
        /// </summary>
        private static string ParseLine(string line, out ItemDefinition definition)
        {
            definition = null;
            string[] fields = line.Split('|');

            if (fields.Length != 4)
            {
                return "expected 4 fields (shortname|Display Name|stackable|condition) but found " + fields.Length + " in \"" + line + "\"";
            }

            string shortname = fields[0].Trim();
            string displayName = fields[1].Trim();

            if (shortname.Length == 0)
            {
                return "empty shortname in \"" + line + "\"";
            }

            if (!int.TryParse(fields[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int stackable))
            {
                return "stackable \"" + fields[2].Trim() + "\" of " + shortname + " is not an integer";
            }

            if (!bool.TryParse(fields[3].Trim(), out bool condition))
            {
                return "condition \"" + fields[3].Trim() + "\" of " + shortname + " is not true or false";
            }

            definition = new ItemDefinition();
            definition.shortname = shortname;
            definition.displayName.english = displayName;
            definition.stackable = stackable;
            definition.condition.enabled = condition;
            return null;
        }

        private void SetError(string bundlesPath, string fault)
        {
            isError = true;
            loadingError = "Failed to load the item definitions from " + bundlesPath + ": " + fault;
        }
    }
}
