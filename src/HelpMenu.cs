/*
 * Shows a help panel with fixed rich-text instructions and blurs the background while it is open.
 * Awake fills the text and caches the panel's RectTransform. Pointer presses received by this
 * object close the panel when they land outside its rectangle. Open and Close each switch the blur
 * and the panel together, so the two stay in step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Chaos.UI
{
	public class HelpMenu : MonoBehaviour, IPointerDownHandler
	{
		public GameObject panel;
		public TextMeshProUGUI text;
		
		/// <summary>
		/// Cached panel RectTransform. The as cast yields null rather than throwing if the panel
		/// has no RectTransform.
		/// </summary>
		private RectTransform tr;
		
		/// <summary>
		/// The i and b tags are rich-text markup that TextMeshPro renders as italic and bold. The
		/// string is verbatim, so its line breaks appear in the panel as written.
		/// </summary>
		private string HelpText = @"This editor use's <i>Rust's bundle files</i> to load item definitions and item icons.
On first load you will be prompted to select your Rust client install folder, which is typically found in your Steam install folder /steamapps/common/Rust/

You can also locate your Rust client install folder by right clicking Rust in your Steam library, select 'Properties', 'Local Files', then 'Browse Local Files'

You can view <b>tooltips</b> with additional information for anything this is interactable by hovering over it with your mouse.

After making changes to a loot profile, you must store those changes to the loot table before saving or editing another profile.
The 'Store Changes' button is located on the far right hand side of the Loot Profile tool panel and will flash red when changes need to be stored.

You can preview loot generation for a loot profile by clicking the magnifying glass icon on the Loot Profile toolbar. Hover over the icons in the preview window for additional item information.

Advanced definition use a <i>node based system</i> and a custom set of controls are in place to work with it

<b>Grid Controls</b>
Middle click and drag on the grid to scroll around
Right click on the grid to open a menu to add new nodes or import previously saved node data
Left click and drag on the grid to use drag selection to select multiple nodes at once
Mouse scroll wheel zooms in and out of the grid

<b>Node Controls</b>
Left click on a node to select it. Selected nodes are highlighted in blue
Hold CTRL + click on a node adds it to your selection
Hold ALT + click on a node removes it from your selection
Left click and drag to move a node around the grid, supports multiple selected nodes
Left click and drag the input connection on nodes to make a connection
Right click on a node to open node menu

<b>Undo/Redo Hotkeys</b>
Hold CTRL + Z to undo
Hold CTRL + Y to redo
The undo system supports a bunch of node based actions including position, node selection, creation, deletion, duplication, node connections

You can export individual loot profiles to file which can then be loaded in to other loot containers by using the save and load buttons on the Loot Profile toolbar.
You can also import/export individual sub-definitions by pressing their save and load buttons.";

		protected void Awake()
		{
			tr = panel.transform as RectTransform;
			// The text is set once here and never changed afterwards.
			text.text = HelpText;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Presses while the panel is hidden are ignored.
			if (!panel.activeSelf)
			{
				return;
			}

			Vector2 localPosition;

			// Converts the press into the panel's local space using the camera that handled the
			// press. If the conversion fails, the panel stays as it is.
			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, eventData.position, eventData.pressEventCamera, out localPosition))
			{
				// A press inside the panel rectangle leaves it open, and only presses outside
				// close it.
				if (!tr.rect.Contains(localPosition))
				{
					Close();
				}
			}
		}
		
		public void Open()
		{
			// Blur is enabled before the panel is shown, and Close reverses both steps.
			BlurToggle.Toggle(true);
			panel.SetActive(true);
		}

		public void Close()
		{
			BlurToggle.Toggle(false);
			panel.SetActive(false);
		}
	}
}
