// Stand-in for the file-browser asset (Crosstales.FB): the native open/save dialogs become a
// dialog on the console, one prompt line on Console.Out and the chosen path read from Console.In.

using System;
using System.IO;
using System.Text;

namespace Crosstales.FB
{
    /// <summary>
    /// File dialogs on the console. Each call prints one line naming the dialog, its folder,
    /// default name and filter, then takes the next line of Console.In as the chosen path (the
    /// console player loop reads the same input). An empty line, or the end of input, is a cancel
    /// and returns string.Empty. A relative path is taken from the working directory.
    /// </summary>
    public static class FileBrowser
    {
        /// <summary>
        /// Returns the full path of an existing file, or string.Empty when cancelled or when the
        /// file does not exist.
        /// </summary>
        public static string OpenSingleFile(string title, string directory, ExtensionFilter[] extensions)
        {
            string path = Ask("Open file", title, directory, null, extensions);

            if (path.Length == 0 || !File.Exists(path))
            {
                return string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Returns the full path of an existing folder, or string.Empty when cancelled or when the
        /// folder does not exist.
        /// </summary>
        public static string OpenSingleFolder(string title, string directory)
        {
            string path = Ask("Open folder", title, directory, null, null);

            if (path.Length == 0 || !Directory.Exists(path))
            {
                return string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Returns the full path to save to, or string.Empty when cancelled. A file name without an
        /// extension gets the first extension of the first filter.
        /// </summary>
        public static string SaveFile(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string path = Ask("Save file", title, directory, defaultName, extensions);

            if (path.Length > 0 && !Path.HasExtension(path))
            {
                string extension = FirstExtension(extensions);
                if (!string.IsNullOrEmpty(extension))
                {
                    path = path + "." + extension;
                }
            }

            return path;
        }

        /// <summary>
        /// Prints the prompt line and reads the answer. Returns the answer as a full path, or
        /// string.Empty for a cancel or a path the system can't take.
        /// </summary>
        private static string Ask(string kind, string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var prompt = new StringBuilder();
            prompt.Append("[FileBrowser] ").Append(kind).Append(": \"").Append(title).Append('"');
            prompt.Append(" | folder: ").Append(string.IsNullOrEmpty(directory) ? "(working directory)" : directory);

            if (defaultName != null)
            {
                prompt.Append(" | name: ").Append(defaultName);
            }

            if (extensions != null && extensions.Length > 0)
            {
                prompt.Append(" | filter:");
                foreach (var filter in extensions)
                {
                    prompt.Append(' ').Append(filter.Name).Append(" (");
                    if (filter.Extensions != null)
                    {
                        for (int i = 0; i < filter.Extensions.Length; i++)
                        {
                            if (i > 0)
                            {
                                prompt.Append(", ");
                            }
                            prompt.Append("*.").Append(filter.Extensions[i].TrimStart('.'));
                        }
                    }
                    prompt.Append(')');
                }
            }

            prompt.Append(" | enter a path, or an empty line to cancel");
            Console.Out.WriteLine(prompt.ToString());
            Console.Out.Flush();

            string answer = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(answer))
            {
                return string.Empty;
            }

            try
            {
                return Path.GetFullPath(answer.Trim());
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                Console.Out.WriteLine("[FileBrowser] Not a usable path: " + answer.Trim());
                return string.Empty;
            }
        }

        private static string FirstExtension(ExtensionFilter[] extensions)
        {
            if (extensions == null || extensions.Length == 0)
            {
                return null;
            }

            string[] first = extensions[0].Extensions;
            if (first == null || first.Length == 0 || string.IsNullOrEmpty(first[0]))
            {
                return null;
            }

            return first[0].TrimStart('.');
        }
    }
}
