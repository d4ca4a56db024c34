/*
 * Removes the current table's empty advanced loot definitions after the user confirms.
 */
using Chaos.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI
{
    public class RemoveEmptyDefinitions : MonoBehaviour
    {
        public void PerformAction()
        {
            // DataTable.Current is read when the delegate is created, so the removal acts on the
            // table that was current at the click.
            ActionConfirmMenu.RegisterAction("All empty advanced loot definitions and sub-definitions will be removed.\n\nDo you want to continue?", DataTable.Current.RemoveEmptyProfiles);
        }
    }
}
