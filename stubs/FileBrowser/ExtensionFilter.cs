// Stand-in for the file-browser asset (Crosstales.FB): the filter a file dialog offers, a name
// and the file extensions it lets through.

namespace Crosstales.FB
{
    /// <summary>
    /// One file type a dialog offers, e.g. Name "Loot Profile" with Extensions { "lootpro" }.
    /// Extensions are given without the leading dot.
    /// </summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
    }
}
