// Stand-in for the game's code (Rust.FileSystem): the static holder of the loaded game-data
// backend.

namespace Rust.FileSystem
{
    /// <summary>
    /// Holds the backend the game data was loaded from; set by Bootstrap.Load.
    /// </summary>
    public static class FileSystem
    {
        public static AssetBundleBackend Backend;
    }
}
