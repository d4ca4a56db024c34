using System;
using Chaos.Data;
using TMPro;
using UnityEngine;

namespace Chaos.UI
{
    /// <summary>
    /// Dialog asking for the name of a new, empty custom loot profile.
    /// </summary>
    public class CreateCustomProfile : Singleton<CreateCustomProfile>
    {
        public GameObject panel;
        public TMP_InputField nameInput;

        private Action<string> onCreated;

        /// <summary>
        /// Shows the dialog over the blur with an empty name. onCreated gets the new profile's
        /// name once it is created.
        /// </summary>
        public void OpenPanel(Action<string> onCreated)
        {
            this.onCreated = onCreated;
            nameInput.text = string.Empty;

            BlurToggle.Toggle(true);
            panel.SetActive(true);
        }

        /// <summary>
        /// Wired to the confirm button. An empty name or one any profile of
        /// the table already has is refused with a message and the dialog stays open. Otherwise an
        /// advanced custom profile with no spawn slots is added, the dialog closes and onCreated
        /// runs.
        /// </summary>
        public void Create()
        {
            string profileName = nameInput.text;

            if (string.IsNullOrEmpty(profileName))
            {
                PopupHandler.CreatePopupMessage("Enter a name for the custom profile", 5);
                return;
            }

            if (DataTable.Current.Exists(profileName))
            {
                PopupHandler.CreatePopupMessage($"A profile named \"{profileName}\" already exists", 5);
                return;
            }

            DataTable.Current.custom_advanced[profileName] = new DataTable.AdvancedCustomLootProfile { LootSpawnSlots = new DataTable.LootSpawnSlot[0] };

            var callback = onCreated;
            Close();
            callback?.Invoke(profileName);
        }

        /// <summary>
        /// Wired to the cancel button: closes without creating anything.
        /// </summary>
        public void Close()
        {
            onCreated = null;

            BlurToggle.Toggle(false);
            panel.SetActive(false);
        }
    }
}
