using System.Collections.Generic;
using Chaos.Data;
using Chaos.Pool;
using Chaos.UI.Components;
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Window showing one sample roll of a loot profile: a tile per generated item.
    /// </summary>
    public class ItemPreviewWindow : Singleton<ItemPreviewWindow>
    {
        /// <summary>
        /// When set, every item is treated as stackable in the preview (amounts multiplied and
        /// repeated picks merged into one tile), not only stackable items without condition. Read
        /// by GenerateLootPreview and GetAmount in DataTable.
        /// </summary>
        public static bool ApplyUnstackable;

        public GameObject panel;
        public TextMeshProUGUI title;
        /// <summary>
        /// Inactive tile template; its parent holds the tiles.
        /// </summary>
        public ItemPreview previewTemplate;

        private readonly List<ItemPreview> previews = new List<ItemPreview>();
        private DataTable.BaseLootProfile profile;

        /// <summary>
        /// Opens the window over the blur, titled with the container name, and shows a fresh roll
        /// of the profile.
        /// </summary>
        public void LoadProfile(string containerName, DataTable.BaseLootProfile profile)
        {
            this.profile = profile;
            title.text = containerName;

            Rebuild();

            BlurToggle.Toggle(true);
            panel.SetActive(true);
        }

        /// <summary>
        /// Wired to the window's stacking toggle. Rolls the open profile again with the new
        /// setting; with the window closed it only stores the setting.
        /// </summary>
        public void OnApplyUnstackableChanged(bool isOn)
        {
            ApplyUnstackable = isOn;

            if (profile != null)
            {
                Rebuild();
            }
        }

        public void Close()
        {
            profile = null;

            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }

        /// <summary>
        /// Fills one tile per generated entry. Tiles are kept across rebuilds: new ones are made
        /// only when more are needed and the rest are hidden.
        /// </summary>
        private void Rebuild()
        {
            List<DataTable.BaseLootProfile.LootPreview> list = ListPool.Get<DataTable.BaseLootProfile.LootPreview>();

            try
            {
                profile.GenerateLootPreview(ref list, profile.LootMultiplier);

                for (int i = 0; i < list.Count; i++)
                {
                    if (i == previews.Count)
                    {
                        previews.Add(Instantiate(previewTemplate, previewTemplate.transform.parent));
                    }

                    var tile = previews[i];
                    tile.gameObject.SetActive(true);
                    tile.LoadItem(list[i]);
                }

                for (int i = list.Count; i < previews.Count; i++)
                {
                    previews[i].gameObject.SetActive(false);
                }
            }
            finally
            {
                ListPool.Free(ref list);
            }
        }
    }
}
