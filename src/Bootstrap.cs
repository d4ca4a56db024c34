using System.Collections;
using Rust.FileSystem;
using Rust.Items;

namespace Chaos.UI
{
    /// <summary>
    /// Loads the game data of a Rust install and fills the editor's item lists from it.
    /// </summary>
    public static class Bootstrap
    {
        /// <summary>
        /// Run as a coroutine by MenuControl. Loads the item definitions from the install's
        /// Bundles file into FileSystem.Backend and stops there if that reports an error (the
        /// caller shows Backend.loadingError). Otherwise fills the item manager, then the item
        /// selector, yielding a frame between steps so each loading text is shown.
        /// </summary>
        public static IEnumerator Load(string bundlesPath)
        {
            FileSystem.Backend = new AssetBundleBackend(bundlesPath);

            if (FileSystem.Backend.isError)
            {
                yield break;
            }

            MenuControl.UpdateLoadingText("Loading " + FileSystem.Backend.itemDefinitions.Count + " item definitions...");
            yield return null;

            ItemManager.Initialize();

            MenuControl.UpdateLoadingText("Building the item list...");
            yield return null;

            ItemSelector.Instance.Initialize();
        }
    }
}
