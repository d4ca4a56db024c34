/*
 * Runs the startup flow and the loot table file commands. On start it reads a stored Rust install
 * path and tries to load that install's asset bundles. If that fails it shows a panel where the
 * user picks the folder. A successful load stores the path for next time and moves on to the
 * profile panel. Load, Save and SaveInternal open, save and save-as loot table json files through
 * file dialogs, asking for confirmation when the current profile has unsaved changes. Instance is
 * set in Start, and the static UpdateLoadingText depends on it.
 */
using Chaos.Data;
using Rust.FileSystem;
using Crosstales.FB;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    public class MenuControl : MonoBehaviour
    {
        private static ExtensionFilter[] Filter = new ExtensionFilter[]
        {
                new ExtensionFilter() { Extensions = new string[] { "json" }, Name = "AlphaLoot Loot Table" }
        };

        /// <summary>
        /// Shared as a static value so that other code can read the chosen install folder after
        /// loading.
        /// </summary>
        public static string RustInstallPath = string.Empty;

        public static MenuControl Instance { get; private set; }
        public GameObject toolbar;
        public TextMeshProUGUI errorText;
        public GameObject selectBundlesPanel;
        public GameObject loadPanel;
        public GameObject loadProfilePanel;
        public TextMeshProUGUI loadingText;

        private string installConfigPath;

        private void Start()
        {
            Instance = this;
            // The chosen install folder is kept in a file named rust_install_dir under
            // DataTable.InstallPath.
            installConfigPath = Path.Combine(DataTable.InstallPath, "rust_install_dir");

            RustInstallPath = string.Empty;
            if (File.Exists(installConfigPath))
            {
                DataTable.Load(installConfigPath, out RustInstallPath);
            }

            // An empty or missing stored path sends the user to the folder picker, and no load is
            // attempted.
            if (!string.IsNullOrEmpty(RustInstallPath))
            {
                StartCoroutine(TryLoadBundles());
            }
            else
            {
                selectBundlesPanel.SetActive(true);
                loadPanel.SetActive(false);
                return;
            }
        }

        public void SelectAssetButton()
        {
            RustInstallPath = FileBrowser.OpenSingleFolder("Rust Install Directory", "Rust Install Directory");

            if (!string.IsNullOrEmpty(RustInstallPath))
            {
                StartCoroutine(TryLoadBundles());
            }
        }

        private IEnumerator TryLoadBundles()
        {
            // The check is on the Bundles file inside the Bundles folder of the install, so
            // picking any other folder shows the error text instead of loading.
            var assetPath = RustInstallPath + Path.DirectorySeparatorChar + "Bundles" + Path.DirectorySeparatorChar + "Bundles";

            if (File.Exists(assetPath))
            {
                loadingText.text = "Loading Bundles...";
                selectBundlesPanel.SetActive(false);
                loadPanel.SetActive(true);
                errorText.gameObject.SetActive(false);

                // The short wait gives the loading panel time to show before the load runs.
                // Bootstrap.Load is awaited as a nested coroutine, so the error check below runs
                // only after it ends.
                yield return new WaitForSeconds(0.25f);
                yield return StartCoroutine(Bootstrap.Load(assetPath));

                if (FileSystem.Backend.isError)
                {
                    errorText.text = FileSystem.Backend.loadingError;
                    errorText.gameObject.SetActive(true);
                    // An empty path is written on failure, so the next start shows the folder
                    // picker again and does not retry a broken install.
                    DataTable.Save(string.Empty, installConfigPath, out string error);
                }
                else
                {
                    DataTable.Save(RustInstallPath, installConfigPath, out string error);
                    loadPanel.SetActive(false);
                    loadProfilePanel.SetActive(true);
                }
            }
            else
            {
                errorText.text = "Invalid directory selected. Select your root Rust install directory";
                errorText.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Relies on Instance, which is set in Start, so it must not be called before this
        /// component has started.
        /// </summary>
        public static void UpdateLoadingText(string text)
        {
            Instance.loadingText.text = text;
        }

        public void Load()
        {
            System.Action load = delegate ()
            {
                string path = FileBrowser.OpenSingleFile("Select a AlphaLoot loot table file", string.Empty, Filter);
                if (!string.IsNullOrEmpty(path))
                {
                    // On success the open profile is reset and its panel hidden, the container
                    // list is rebuilt from the new table, and the toolbar is shown.
                    if (DataTable.Load(path))
                    {
                        LootProfile.Current?.Reset();
                        ProfilePopulator.Instance.Toggle(false);
                        ContainerListPopulator.Instance.LoadContainers();
                        ContainerListPopulator.Instance.Toggle(true);
                        loadProfilePanel.SetActive(false);
                        toolbar.SetActive(true);
                    }
                    else
                    {
                        errorText.text = "Failed to load loot table json. Is it invalid?";
                        errorText.gameObject.SetActive(true);
                    }
                }
            };

            // Loading another table drops the open profile, so its unsaved edits are confirmed
            // first, as Save does.
            if (LootProfile.Current?.HasUnsavedChanges ?? false)
            {
                ActionConfirmMenu.RegisterAction("The current loot profile has unsaved changes.\n\nDo you want to continue?", load);
            }
            else
            {
                load();
            }
        }

        public void Save(bool saveAs)
        {
            if (LootProfile.Current?.HasUnsavedChanges ?? false)
            {
                ActionConfirmMenu.RegisterAction("The current loot profile has unsaved changes.\n\nDo you want to continue?",
                delegate ()
                {
                    SaveInternal(saveAs);
                });
            }
            else
            {
                SaveInternal(saveAs);
            }
        }

        private void SaveInternal(bool saveAs)
        {
            // A plain save writes back to the path the table was loaded from. Save-as asks for a
            // path, and cancelling it returns without saving.
            string path = DataTable.CurrentPath;

            if (saveAs)
            {
                path = FileBrowser.SaveFile("Save AlphaLoot Loot Table", "", "alphaloot_loottable", Filter);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
            }

            // If the save fails, the returned message is shown for 10 seconds, which is twice as
            // long as the success message.
            if (DataTable.Save(path, out string message))
            {
                PopupHandler.CreatePopupMessage("Saved profile to " + path, 5);
            }
            else
            {
                PopupHandler.CreatePopupMessage(message, 10);
            }
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}
