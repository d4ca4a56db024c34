/*
 * Builds the canvas and canvas-wide components, then puts every modal component on one Modals
 * object before any part is built, because later builders fetch those components with GetComponent
 * to wire buttons to them. Each part builder places objects with the rect helpers below, which
 * take screen coordinates and add persistent listeners. Fields the components keep private are
 * filled through Set. Template objects are built like live ones, handed to their owner and then
 * deactivated. Build calls the builders in a fixed order that sets both the lookups and the draw
 * order, and returns the canvas.
 */
using System;
using System.Linq;
using System.Reflection;
using Chaos.UI;
using Chaos.UI.Components;
using Chaos.UI.Nodes;
using Facepunch.VirtualScroll;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Builds the editor's scene in code, as a Unity scene holds it: the objects and their rects (screen
    /// 1920x1080, origin bottom-left), every component with its serialized fields, inactive templates, and the UI
    /// events wired as persistent calls. The scene is built under an inactive root that is activated last, so
    /// Awake and OnEnable run once everything is set, as when Unity loads a scene.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>
        /// Shared fill for panels, node bodies and the popup menu: dark grey at 95% opacity.
        /// </summary>
        private static readonly Color PanelColor = new Color(0.15f, 0.15f, 0.15f, 0.95f);

        public static GameObject Build()
        {
            // Runs before any object is created, so every object made below belongs to the new
            // scene.
            Player.NewScene();
            var canvas = Obj("Canvas", null, 0, 0, 1920, 1080);
            canvas.SetActive(false);
            canvas.AddComponent<SetScreenSize>();
            var removeEmpty = canvas.AddComponent<RemoveEmptyDefinitions>();
            // Two named placeholder textures, in this order, stand in for the container images.
            canvas.AddComponent<ContainerImageList>().images = new[] { Placeholder("crate_normal"), Placeholder("crate_basic") };

            // The modal panels' components sit on one object that is a parent of the blur, so a press outside
            // a panel reaches them; it is drawn over the rest.
            var modals = Obj("Modals", canvas, 0, 0, 1920, 1080);
            // Eleven types, each added once, because every lookup later uses GetComponent and
            // would only find the first of a type.
            foreach (var type in new[] { typeof(BlurToggle), typeof(ItemSelector), typeof(ItemEditor), typeof(ItemPreviewWindow), typeof(CreateCustomProfile), typeof(HelpMenu), typeof(ItemMultiplier), typeof(ItemRemover), typeof(ItemSetAmount), typeof(ItemSetWeight), typeof(ActionConfirmMenu) })
            {
                modals.AddComponent(type);
            }

            BuildContainerList(canvas);
            // Needs the ItemSelector added above, since the Add Item and "+" buttons target it.
            BuildProfileEditor(canvas, modals.GetComponent<ItemSelector>());
            BuildMenu(canvas, removeEmpty, modals);
            BuildPopupMenu(canvas);
            // Moved after the container list, profile editor, menu and popup menu exist, so it is
            // drawn over them. Popups is created afterwards and becomes the last sibling, drawn
            // over the modals.
            modals.transform.SetAsLastSibling();
            BuildModals(modals);
            BuildPopups(Obj("Popups", canvas, 0, 0, 1920, 1080));

            canvas.SetActive(true);
            return canvas;
        }

        #region Parts
        private static void BuildContainerList(GameObject canvas)
        {
            // 300 wide by 1040 high from the bottom-left corner, leaving the top 40 pixels for the
            // toolbar built in BuildMenu.
            var panel = Panel(canvas, "ContainerList", 0, 0, 300, 1040, true);
            var populator = panel.AddComponent<ContainerListPopulator>();
            populator.title = Text(panel, "Title", "", 10, 1000, 280, 30);
            populator.addButtonProfile = Btn(panel, "AddProfile", "Add Profile", 10, 965, 280, 28, populator, nameof(ContainerListPopulator.AddProfile)).gameObject;

            var list = Obj("List", panel, 0, 0, 300, 960);
            list.AddComponent<VerticalLayoutGroup>().spacing = 2;
            populator.labelTemplate = Text(list, "LabelTemplate", "", 10, 930, 280, 24).gameObject.AddComponent<ContainerSelectionButton>();
            populator.labelTemplate.text = populator.labelTemplate.GetComponent<TextMeshProUGUI>();
            // Built with no method so Btn adds no listener. The listener is added next, once the
            // ContainerSelectionButton exists on the same object.
            var button = Btn(list, "ButtonTemplate", "", 10, 900, 280, 24, null, null);
            populator.template = button.gameObject.AddComponent<ContainerSelectionButton>();
            populator.template.text = button.GetComponent<TextMeshProUGUI>();
            // The persistent call targets the template's own ContainerSelectionButton, not the
            // populator.
            button.onClick.AddPersistentListener(populator.template, nameof(ContainerSelectionButton.OnButtonPressed));
            foreach (var template in new Component[] { populator.labelTemplate, populator.template })
            {
                template.gameObject.AddComponent<HorizontalScaleToParent>();
                // Both templates end inactive; only the populator holds references to them.
                template.gameObject.SetActive(false);
            }

            populator.customProfileLabel = Text(list, "CustomLabel", "Custom Loot Profiles", 10, 870, 280, 24).gameObject;
            // A child of the label, so hiding the label on the next line hides this button too.
            Btn(populator.customProfileLabel, "AddCustom", "Add Custom Profile", 150, 870, 140, 24, populator, nameof(ContainerListPopulator.AddCustomProfile));
            populator.customProfileLabel.SetActive(false);
        }

        private static void BuildProfileEditor(GameObject canvas, ItemSelector selector)
        {
            // Starts at x 300, where the container list ends, and is 1620 wide, reaching the right
            // edge at 1920.
            var editor = Obj("ProfileEditor", canvas, 300, 0, 1620, 1040);
            var profile = editor.AddComponent<LootProfile>();
            var panel = Panel(editor, "ProfilePanel", 300, 0, 1620, 1040, true);
            panel.AddComponent<ProfilePopulator>().lootProfile = profile;

            profile.title = Text(panel, "Title", "", 310, 1005, 700, 30);
            profile.saveChanges = Btn(panel, "StoreChanges", "Store Changes", 1760, 1005, 150, 28, profile, nameof(LootProfile.OnSaveChanges), tooltip: "Stores the profile's changes in the loot table");
            // Starts disabled and has a component that follows its interactable state.
            profile.saveChanges.interactable = false;
            profile.saveChanges.gameObject.AddComponent<ModulateButtonColorMultiplierWhenInteractable>();
            // The six buttons step 105 apart: 1020, 1125, 1230, 1335, 1440, 1545. The last ends at
            // 1645, short of Store Changes at 1760.
            var x = 1020f;
            foreach (var (name, label, method, tooltip) in new[]
            {
                ("ExportProfile", "Export", nameof(LootProfile.SaveProfile), "Exports this profile to a file"),
                ("ImportProfile", "Import", nameof(LootProfile.LoadProfile), "Imports a profile file into this profile"),
                ("PreviewLoot", "Preview", nameof(LootProfile.PreviewGeneratedLoot), "Previews a roll of this profile"),
                ("ResetLayout", "Reset Layout", nameof(LootProfile.ResetGridLayout), "Lays the nodes out from the stored data"),
                ("Undo", "Undo", nameof(LootProfile.Undo), "Undo (Ctrl+Z)"),
                ("Redo", "Redo", nameof(LootProfile.Redo), "Redo (Ctrl+Y)"),
            })
            {
                Btn(panel, name, label, x, 1005, 100, 28, profile, method, tooltip: tooltip);
                x += 105;
            }

            profile.enabledToggle = Tog(panel, "Enabled", "Enabled", 310, 965, 120, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.allowSkinnedItemsToggle = Tog(panel, "AllowSkinnedItems", "Allow Skins", 440, 965, 130, 26, profile, nameof(LootProfile.OnOptionChanged));
            var containerOptions = Obj("ContainerOptions", panel, 580, 965, 160, 26);
            profile.destroyWhenEmptyToggle = Tog(containerOptions, "DestroyOnEmpty", "Destroy On Empty", 580, 965, 160, 26, profile, nameof(LootProfile.OnOptionChanged));
            var refreshOptions = Obj("RefreshOptions", panel, 750, 965, 500, 26);
            profile.refreshContentsToggle = Tog(refreshOptions, "RefreshContents", "Refresh Contents", 750, 965, 160, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.refreshSecondsMin = Field(refreshOptions, "RefreshMin", 920, 965, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.refreshSecondsMax = Field(refreshOptions, "RefreshMax", 1030, 965, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            // Two groups of controls the profile holds together. The first array has both the
            // container and refresh groups, the second only the refresh group.
            profile.disableForNpcs = new[] { containerOptions, refreshOptions };
            profile.disableForItems = new[] { refreshOptions };

            profile.scrapToSpawnMin = Field(panel, "ScrapMin", 310, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.scrapToSpawnMax = Field(panel, "ScrapMax", 420, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.lootMultiplier = Field(panel, "LootMultiplier", 530, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.profileTypeDropdown = Obj("ProfileType", panel, 640, 930, 120, 26).AddComponent<TMP_Dropdown>();
            profile.profileTypeDropdown.gameObject.AddComponent<RawImage>();
            // Option index 0 is "Advanced" and 1 is "Simple". The listener receives the dropdown
            // itself as its argument.
            profile.profileTypeDropdown.options.AddRange(new[] { "Advanced", "Simple" });
            profile.profileTypeDropdown.onValueChanged.AddPersistentListener(profile, nameof(LootProfile.OnProfileTypeChanged), profile.profileTypeDropdown);
            // The min and max item fields live under one object. The advanced group below has only
            // a max field.
            profile.itemsToSpawn = Obj("ItemsToSpawn", panel, 770, 930, 210, 26);
            profile.itemsToSpawnMin = Field(profile.itemsToSpawn, "ItemsMin", 770, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.itemsToSpawnMax = Field(profile.itemsToSpawn, "ItemsMax", 880, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.advItemsToSpawn = Obj("AdvItemsToSpawn", panel, 990, 930, 100, 26);
            profile.advItemsToSpawnMax = Field(profile.advItemsToSpawn, "AdvItemsMax", 990, 930, 100, 26, profile, nameof(LootProfile.OnOptionChanged));
            profile.containerImage = Obj("ContainerImage", panel, 1790, 880, 120, 80).AddComponent<RawImage>();

            profile.simpleLootDefinitions = Obj("SimpleLootDefinitions", panel, 300, 0, 1620, 870);
            var items = Obj("SimpleItems", profile.simpleLootDefinitions, 310, 0, 400, 830);
            items.AddComponent<VerticalLayoutGroup>().spacing = 2;
            profile.simpleLootItemSlots = (RectTransform)items.transform;
            // The list object holds both the layout and a static ItemNode whose content is that
            // same list, so the simple profile reuses the item node logic without a graph.
            profile.simpleItemNode = items.AddComponent<ItemNode>();
            profile.simpleItemNode.isStatic = true;
            profile.simpleItemNode.content = profile.simpleLootItemSlots;
            // Passes the simple list's node to OpenPanel, so the selector knows which node to add
            // the picked item to.
            Btn(profile.simpleLootDefinitions, "AddItem", "Add Item", 310, 840, 120, 26, selector, nameof(ItemSelector.OpenPanel), profile.simpleItemNode, "Adds an item to the list");

            profile.advancedLootDefinitions = Obj("AdvancedLootDefinitions", panel, 300, 0, 1620, 870);
            var view = Panel(profile.advancedLootDefinitions, "GridView", 300, 0, 1620, 870, true);
            view.AddComponent<RectMask2D>();
            var scroll = view.AddComponent<MiddleScrollRect>();
            // The occlusion margin is a private field, so it is set by reflection.
            Set(view.AddComponent<ScrollRectOcclusion>(), "disableMargin", new Vector2Int(300, 300));
            // y = 870 - 3000 = -2130 with height 3000, so the grid's top edge meets the view's top
            // at 870. It is 4000 wide from x 300.
            var grid = Obj("Grid", view, 300, 870 - 3000, 4000, 3000);
            scroll.content = (RectTransform)grid.transform;
            profile.spawnSlots = scroll.content;
            grid.AddComponent<UIGridRenderer>().gridSize = new Vector2Int(100, 100);
            grid.GetComponent<UIGridRenderer>().color = new Color(1, 1, 1, 0.05f);
            grid.AddComponent<GraphicRaycaster>();
            grid.AddComponent<GridClickDetector>().dragBoxColor = new Color(0.3f, 0.5f, 1f, 0.3f);
            grid.AddComponent<GridZoom>();
            var manager = grid.AddComponent<NodeManager>();
            // The three node templates are built as children of the grid and given to the
            // NodeManager through private fields.
            Set(manager, "definitionTemplate", BuildDefinitionTemplate(grid, profile));
            Set(manager, "subspawnTemplate", BuildSubSpawnTemplate(grid, profile));
            Set(manager, "itemsTemplate", BuildItemTemplate(grid, profile, selector));

            // Lives under the editor object, not the panel. The template is deactivated at the
            // end.
            var itemButton = Obj("ItemButton", editor, 310, 0, 300, 24);
            profile.itemButtonTemplate = itemButton.AddComponent<ItemButton>();
            profile.itemButtonTemplate.icon = itemButton.AddComponent<RawImage>();
            profile.itemButtonTemplate.amount = Text(itemButton, "Amount", "", 520, 0, 60, 24);
            // A click loads this item button into the ItemEditor modal, passing the button as the
            // argument.
            itemButton.AddComponent<Button>().onClick.AddPersistentListener(selector.GetComponent<ItemEditor>(), nameof(ItemEditor.LoadItem), profile.itemButtonTemplate);
            Btn(itemButton, "Delete", "X", 585, 0, 24, 24, profile.itemButtonTemplate, nameof(ItemButton.OnDelete));
            itemButton.SetActive(false);
        }

        private static DefinitionNode BuildDefinitionTemplate(GameObject grid, LootProfile profile)
        {
            var node = NodeObject(grid, "DefinitionNode").AddComponent<DefinitionNode>();
            // The title takes the top row. Probability and count share the second row at 85 pixels
            // each. Field gets no target, because Template wires every input field afterwards.
            node.titleInput = Field(node.gameObject, "Title", 1010, 1520, 180, 18, null, null);
            node.probabilityInput = Field(node.gameObject, "Probability", 1010, 1500, 85, 18, null, null);
            node.numberToSpawnInput = Field(node.gameObject, "NumberToSpawn", 1105, 1500, 85, 18, null, null);
            Outputs(node.gameObject, grid);
            return Template(node, profile);
        }

        private static SubSpawnNode BuildSubSpawnTemplate(GameObject grid, LootProfile profile)
        {
            // Has an input of type SubDefinition and both outputs. The definition node has outputs
            // only, and the item node an input only.
            var node = NodeObject(grid, "SubSpawnNode").AddComponent<SubSpawnNode>();
            node.titleInput = Field(node.gameObject, "Title", 1010, 1520, 180, 18, null, null);
            node.weightInput = Field(node.gameObject, "Weight", 1010, 1500, 85, 18, null, null);
            Connector(node.gameObject, grid, "Input", 992, 1492, false, NodeManager.NodeType.SubDefinition);
            Outputs(node.gameObject, grid);
            return Template(node, profile);
        }

        private static ItemNode BuildItemTemplate(GameObject grid, LootProfile profile, ItemSelector selector)
        {
            var node = NodeObject(grid, "ItemNode").AddComponent<ItemNode>();
            // 150 wide, leaving room for the 24-wide "+" button at 1166, which ends at 1190,
            // inside the node's right edge at 1200.
            node.titleInput = Field(node.gameObject, "Title", 1010, 1520, 150, 18, null, null);
            // The node itself is the argument, so the selector adds the chosen item to this node.
            Btn(node.gameObject, "AddNodeItem", "+", 1166, 1520, 24, 18, selector, nameof(ItemSelector.OpenPanel), node);
            // The vertical list that holds the node's items, spanning x 1000 to 1200 and y 1250 to
            // 1495.
            var items = Obj("Items", node.gameObject, 1000, 1250, 200, 245);
            items.AddComponent<VerticalLayoutGroup>().spacing = 1;
            node.content = (RectTransform)items.transform;
            Connector(node.gameObject, grid, "Input", 992, 1492, false, NodeManager.NodeType.Item);
            return Template(node, profile);
        }

        /// <summary>
        /// A node template: 200x70 around its centre (1100, 1500) in grid space, with its outline.
        /// </summary>
        private static GameObject NodeObject(GameObject grid, string name)
        {
            // Pivot 0.5 turns the corner (1000, 1465) into position (1000 + 200 × 0.5, 1465 + 70 ×
            // 0.5) = (1100, 1500).
            var node = Obj(name, grid, 1000, 1465, 200, 70, 0.5f, 0.5f);
            node.AddComponent<RawImage>().color = PanelColor;
            node.AddComponent<Outline>().effectColor = Color.black;
            return node;
        }

        /// <summary>
        /// Every field of a node marks the profile unsaved; the template stays inactive.
        /// </summary>
        private static T Template<T>(T node, LootProfile profile) where T : NodeBase
        {
            Set(node, "selectedColor", new Color(0.2f, 0.5f, 1f));
            // Passing true includes inputs on inactive children.
            foreach (var input in node.GetComponentsInChildren<TMP_InputField>(true))
            {
                input.onValueChanged.AddPersistentListener(profile, nameof(LootProfile.OnOptionChanged));
            }

            node.gameObject.SetActive(false);
            return node;
        }

        private static void Outputs(GameObject node, GameObject grid)
        {
            // Outputs sit on the node's right edge: x 1192 with 16 width and pivot 0.5 gives a
            // centre at 1200. Inputs at 992 are centred on the left edge at 1000.
            Connector(node, grid, "ItemOutput", 1192, 1507, true, NodeManager.NodeType.Item);
            // Only the sub-definition output is marked for unlimited nodes; the item output keeps
            // the default.
            Connector(node, grid, "SubOutput", 1192, 1477, true, NodeManager.NodeType.SubDefinition).useUnlimitedNodes = true;
        }

        /// <summary>
        /// A connector with the curve it draws and the handle that passes it pointer events.
        /// </summary>
        private static NodeConnection Connector(GameObject node, GameObject grid, string name, float x, float y, bool isFemale, NodeManager.NodeType type)
        {
            var go = Obj(name, node, x, y, 16, 16, 0.5f, 0.5f);
            go.AddComponent<UILineRenderer>().gridTransform = (RectTransform)grid.transform;
            var connection = go.AddComponent<NodeConnection>();
            connection.gridTransform = (RectTransform)grid.transform;
            connection.isFemale = isFemale;
            connection.nodeType = type;
            var handle = Obj("Handle", go, x, y, 16, 16, 0.5f, 0.5f);
            // Outputs (isFemale true) get an orange handle and inputs a green one.
            handle.AddComponent<RawImage>().color = isFemale ? new Color(0.9f, 0.6f, 0.2f) : new Color(0.2f, 0.8f, 0.4f);
            // The handle's event component reaches its connection only through this private field.
            Set(handle.AddComponent<NodeConnectionEvent>(), "nodeConnection", connection);
            return connection;
        }

        private static void BuildMenu(GameObject canvas, RemoveEmptyDefinitions removeEmpty, GameObject modals)
        {
            var menuObject = Obj("Menu", canvas, 0, 0, 1920, 1080);
            var menu = menuObject.AddComponent<MenuControl>();
            // Covers the top strip from y 1040 to 1080 and starts hidden.
            menu.toolbar = Panel(menuObject, "Toolbar", 0, 1040, 1920, 40, false);
            Btn(menu.toolbar, "Load", "Load", 10, 1046, 80, 28, menu, nameof(MenuControl.Load), tooltip: "Loads a loot table");
            // Save and Save As call the same method, told apart by the false or true argument.
            Btn(menu.toolbar, "Save", "Save", 95, 1046, 80, 28, menu, nameof(MenuControl.Save), false, "Saves the loot table");
            Btn(menu.toolbar, "SaveAs", "Save As", 180, 1046, 80, 28, menu, nameof(MenuControl.Save), true, "Saves the loot table to a chosen file");
            Btn(menu.toolbar, "Help", "Help", 400, 1046, 80, 28, modals.GetComponent<HelpMenu>(), nameof(HelpMenu.Open), tooltip: "Shows how to use the editor");
            Btn(menu.toolbar, "Quit", "Quit", 1830, 1046, 80, 28, menu, nameof(MenuControl.Quit), tooltip: "Quits the editor");

            // The Tools object's rect spans x 265 to 485 and y 885 to 1074, so it holds both the
            // Tools button and its drop-down panel.
            var tools = Obj("Tools", menu.toolbar, 265, 885, 220, 189);
            var hover = tools.AddComponent<HoverPanel>();
            Btn(tools, "ToolsButton", "Tools", 270, 1046, 120, 28, hover, nameof(HoverPanel.Show), tooltip: "Bulk tools for the whole table");
            hover.panel = Panel(tools, "ToolsPanel", 265, 885, 220, 150, false);
            var y = 1005f;
            // The tuple's third element is typed Component, so the method is named by the string
            // "OpenPanel". Each of the four tool types is expected to have a method by that name.
            foreach (var (name, label, tool) in new (string, string, Component)[] { ("MultiplyItems", "Multiply Items", modals.GetComponent<ItemMultiplier>()), ("RemoveItems", "Remove Items", modals.GetComponent<ItemRemover>()), ("SetItemAmounts", "Set Item Amounts", modals.GetComponent<ItemSetAmount>()), ("SetItemWeights", "Set Item Weights", modals.GetComponent<ItemSetWeight>()) })
            {
                Btn(hover.panel, name, label, 270, y, 210, 26, tool, "OpenPanel");
                // Buttons land at y 1005, 977, 949 and 921. After four steps y is 893, where
                // Remove Empty goes, still inside the panel's 885 to 1035.
                y -= 28;
            }
            Btn(hover.panel, "RemoveEmpty", "Remove Empty Definitions", 270, y, 210, 26, removeEmpty, nameof(RemoveEmptyDefinitions.PerformAction));

            menu.errorText = Text(menuObject, "ErrorText", "", 560, 660, 800, 40);
            menu.errorText.gameObject.SetActive(false);
            // This panel, the loading panel and the load table panel share one rect: 600x200 at
            // (660, 440), centred on (960, 540). Only the loading panel starts active.
            menu.selectBundlesPanel = Panel(menuObject, "SelectInstallPanel", 660, 440, 600, 200, false);
            Text(menu.selectBundlesPanel, "Prompt", "Select your game install folder", 680, 580, 560, 40);
            Btn(menu.selectBundlesPanel, "SelectInstall", "Select Install", 860, 480, 200, 36, menu, nameof(MenuControl.SelectAssetButton));
            menu.loadPanel = Panel(menuObject, "LoadingPanel", 660, 440, 600, 200, true);
            menu.loadingText = Text(menu.loadPanel, "LoadingText", "", 680, 520, 560, 40);
            menu.loadProfilePanel = Panel(menuObject, "LoadTablePanel", 660, 440, 600, 200, false);
            Text(menu.loadProfilePanel, "Prompt", "Load a loot table to edit", 680, 580, 560, 40);
            Btn(menu.loadProfilePanel, "LoadTable", "Load Loot Table", 860, 480, 200, 36, menu, nameof(MenuControl.Load));
        }

        private static void BuildPopupMenu(GameObject canvas)
        {
            // With pivot (0, 1) the position becomes (0, 0 + 1080), the screen's top-left corner.
            var viewport = Obj("MenuViewport", canvas, 0, 0, 1920, 1080, 0, 1);
            var menuObject = Panel(canvas, "PopupMenu", 0, 840, 230, 240, true);
            ((RectTransform)menuObject.transform).pivot = new Vector2(0, 1);
            // Changing the pivot to the top-left would move the rect. Resetting the position to
            // (0, 1080) keeps it on x 0 to 230, y 840 to 1080, with the menu now anchored by its
            // top-left corner.
            menuObject.transform.position = new Vector3(0, 1080);
            var menu = menuObject.AddComponent<PopupMenu>();
            var content = Obj("Content", menuObject, 0, 840, 230, 240);
            content.AddComponent<VerticalLayoutGroup>().spacing = 1;
            Set(menu, "viewportTransform", viewport.transform);
            Set(menu, "contentTransform", content.transform);

            var label = Text(content, "LabelTemplate", "", 5, 1000, 220, 22).gameObject.AddComponent<PopupMenuLabel>();
            Set(label, "text", label.GetComponent<TextMeshProUGUI>());
            var divider = Panel(content, "DividerTemplate", 5, 990, 220, 4, true).AddComponent<PopupMenuElement>();
            var button = Btn(content, "ButtonTemplate", "", 5, 960, 220, 22, null, null);
            var menuButton = button.gameObject.AddComponent<PopupMenuButton>();
            Set(menuButton, "button", button);
            Set(menuButton, "text", button.GetComponent<TextMeshProUGUI>());
            // Btn adds a Tooltip only when given tooltip text, and none is given here, so one is
            // added.
            Set(menuButton, "tooltip", button.GetComponent<Tooltip>() ?? button.gameObject.AddComponent<Tooltip>());
            Set(menu, "labelTemplate", label);
            Set(menu, "dividerTemplate", divider);
            Set(menu, "buttonTemplate", menuButton);
            foreach (var template in new Component[] { label, divider, menuButton })
            {
                template.gameObject.SetActive(false);
            }
        }

        private static void BuildModals(GameObject modals)
        {
            // The blur fills the screen with black at half opacity and starts hidden. Every modal
            // panel below also starts hidden.
            modals.GetComponent<BlurToggle>().blur = Panel(modals, "Blur", 0, 0, 1920, 1080, false);
            modals.GetComponent<BlurToggle>().blur.GetComponent<RawImage>().color = new Color(0, 0, 0, 0.5f);

            var selector = modals.GetComponent<ItemSelector>();
            selector.panel = Panel(modals, "ItemSelectorPanel", 660, 140, 600, 800, false);
            selector.searchText = Field(selector.panel, "Search", 670, 900, 580, 28, selector, nameof(ItemSelector.OnSearchTextChanged));
            selector.virtualScroll = Rows(selector.panel);
            var row = Btn(selector.virtualScroll.gameObject, "RowTemplate", "", 670, 0, 560, 22, null, null);
            // The row's click calls its own ItemSelectorButton, added in the same expression.
            row.onClick.AddPersistentListener(row.gameObject.AddComponent<ItemSelectorButton>(), nameof(ItemSelectorButton.OnButtonPressed));
            row.GetComponent<ItemSelectorButton>().buttonText = row.GetComponent<TextMeshProUGUI>();
            RowTemplate(selector.virtualScroll, row.gameObject);

            var editor = modals.GetComponent<ItemEditor>();
            editor.panel = Panel(modals, "ItemEditorPanel", 660, 240, 600, 600, false);
            editor.icon = Obj("ItemIcon", editor.panel, 670, 760, 64, 64).AddComponent<RawImage>();
            editor.itemName = Text(editor.panel, "ItemTitle", "", 740, 790, 500, 30);
            // Fields stack 34 pixels apart, from 720 down to the blueprint slider at 448.
            editor.amountMin = Field(editor.panel, "AmountMin", 680, 720, 200, 26, editor, nameof(ItemEditor.OnAmountMinChanged));
            editor.amountMax = Field(editor.panel, "AmountMax", 680, 686, 200, 26, editor, nameof(ItemEditor.OnAmountMaxChanged));
            editor.conditionMin = Field(editor.panel, "ConditionMin", 680, 652, 200, 26, editor, nameof(ItemEditor.OnConditionMinChanged));
            editor.conditionMax = Field(editor.panel, "ConditionMax", 680, 618, 200, 26, editor, nameof(ItemEditor.OnConditionMaxChanged));
            // The weight field is wrapped in a WeightRow object with the same rect rather than
            // placed on the panel directly.
            editor.weight = Field(Obj("WeightRow", editor.panel, 680, 584, 200, 26), "Weight", 680, 584, 200, 26, editor, nameof(ItemEditor.OnItemWeightChanged));
            editor.name = Field(editor.panel, "CustomName", 680, 550, 300, 26, editor, nameof(ItemEditor.OnItemNameChanged));
            editor.skin = Field(editor.panel, "Skin", 680, 516, 300, 26, editor, nameof(ItemEditor.OnItemSkinChanged));
            editor.dontMultiply = Tog(editor.panel, "DontMultiply", "Don't Multiply", 680, 482, 200, 26, editor, nameof(ItemEditor.OnDontMultiplyChanged));
            editor.bpChance = Obj("BlueprintChance", editor.panel, 680, 448, 300, 26).AddComponent<Slider>();
            editor.bpChance.gameObject.AddComponent<RawImage>();
            editor.bpChance.onValueChanged.AddPersistentListener(editor, nameof(ItemEditor.OnBlueprintChanceChanged));
            editor.bpChangeText = Text(editor.panel, "BlueprintChanceText", "", 990, 448, 80, 26);

            var preview = modals.GetComponent<ItemPreviewWindow>();
            // 800x800 at (560, 140), centred on the screen at (960, 540) like the other modals.
            preview.panel = Panel(modals, "ItemPreviewPanel", 560, 140, 800, 800, false);
            preview.title = Text(preview.panel, "PreviewTitle", "", 570, 900, 500, 30);
            Tog(preview.panel, "StackAll", "Stack All", 1080, 900, 130, 28, preview, nameof(ItemPreviewWindow.OnApplyUnstackableChanged));
            Btn(preview.panel, "ClosePreview", "Close", 1220, 900, 130, 28, preview, nameof(ItemPreviewWindow.Close));
            var tiles = Obj("Tiles", preview.panel, 570, 150, 780, 740);
            tiles.AddComponent<VerticalLayoutGroup>().spacing = 2;
            var tile = Obj("TileTemplate", tiles, 570, 0, 400, 24).AddComponent<ItemPreview>();
            tile.icon = tile.gameObject.AddComponent<RawImage>();
            tile.text = Text(tile.gameObject, "Amount", "", 900, 0, 60, 24);
            tile.tooltip = tile.gameObject.AddComponent<Tooltip>();
            tile.gameObject.SetActive(false);
            // The tile template is inactive and held only by the preview window.
            preview.previewTemplate = tile;

            var custom = modals.GetComponent<CreateCustomProfile>();
            custom.panel = Panel(modals, "CreateCustomPanel", 660, 440, 600, 200, false);
            Text(custom.panel, "Prompt", "Name of the custom profile", 680, 580, 560, 40);
            // No listener, so the name is only read when Create is pressed.
            custom.nameInput = Field(custom.panel, "ProfileName", 680, 530, 560, 30, null, null);
            Btn(custom.panel, "Create", "Create", 760, 460, 160, 36, custom, nameof(CreateCustomProfile.Create));
            Btn(custom.panel, "CancelCreate", "Cancel", 1000, 460, 160, 36, custom, nameof(CreateCustomProfile.Close));

            var help = modals.GetComponent<HelpMenu>();
            // 1200x900 at (360, 90), also centred on (960, 540).
            help.panel = Panel(modals, "HelpPanel", 360, 90, 1200, 900, false);
            help.text = Text(help.panel, "HelpText", "", 380, 110, 1160, 860);

            var multiplier = modals.GetComponent<ItemMultiplier>();
            // The out parameters write the search field and scroll straight into the tool's
            // fields.
            multiplier.panel = ToolPanel(modals, "MultiplyPanel", "Multiply", multiplier, nameof(ItemMultiplier.PerformMultiplication), out multiplier.searchText, out multiplier.virtualScroll);
            // Extra inputs sit on the y 860 row, between the All toggle (x 670 to 770) and the
            // Perform button at 1120.
            multiplier.multiplierInput = Field(multiplier.panel, "Multiplier", 900, 860, 100, 28, null, null);
            var remover = modals.GetComponent<ItemRemover>();
            remover.panel = ToolPanel(modals, "RemovePanel", "Remove", remover, nameof(ItemRemover.PerformRemoves), out remover.searchText, out remover.virtualScroll);
            var amount = modals.GetComponent<ItemSetAmount>();
            amount.panel = ToolPanel(modals, "SetAmountPanel", "Set Amount", amount, nameof(ItemSetAmount.PerformAmountSet), out amount.searchText, out amount.virtualScroll);
            amount.minInput = Field(amount.panel, "Min", 900, 860, 100, 28, null, null);
            amount.maxInput = Field(amount.panel, "Max", 1010, 860, 100, 28, null, null);
            var weight = modals.GetComponent<ItemSetWeight>();
            weight.panel = ToolPanel(modals, "SetWeightPanel", "Set Weight", weight, nameof(ItemSetWeight.PerformSetWeight), out weight.searchText, out weight.virtualScroll);
            weight.weightInput = Field(weight.panel, "Weight", 900, 860, 100, 28, null, null);

            var confirm = modals.GetComponent<ActionConfirmMenu>();
            confirm.panel = Panel(modals, "ConfirmPanel", 660, 440, 600, 200, false);
            confirm.text = Text(confirm.panel, "Message", "", 680, 520, 560, 110);
            Btn(confirm.panel, "Confirm", "Confirm", 760, 460, 160, 36, confirm, nameof(ActionConfirmMenu.Confirm));
            Btn(confirm.panel, "CancelConfirm", "Cancel", 1000, 460, 160, 36, confirm, nameof(ActionConfirmMenu.Cancel));
        }

        /// <summary>
        /// A bulk tool's panel: search field, toggle-all, its perform button and the scroll of item toggles.
        /// </summary>
        private static GameObject ToolPanel(GameObject modals, string name, string label, Component tool, string perform, out TMP_InputField search, out VirtualScroll scroll)
        {
            var panel = Panel(modals, name, 660, 140, 600, 800, false);
            // Method names are strings because tool is typed Component. Every tool passed in must
            // have OnSearchTextChanged and ToggleAll methods.
            search = Field(panel, "Search", 670, 900, 580, 28, tool, "OnSearchTextChanged");
            Tog(panel, "All", "All", 670, 860, 100, 28, tool, "ToggleAll");
            Btn(panel, "Perform", label, 1120, 860, 130, 28, tool, perform);
            scroll = Rows(panel);
            var toggle = Tog(scroll.gameObject, "RowTemplate", "", 670, 0, 560, 22, null, null);
            var itemToggle = toggle.gameObject.AddComponent<ItemToggle>();
            itemToggle.toggle = toggle;
            itemToggle.text = toggle.GetComponent<TextMeshProUGUI>();
            // The toggle reports to its own ItemToggle, which holds the toggle and its text.
            toggle.onValueChanged.AddPersistentListener(itemToggle, nameof(ItemToggle.OnToggled));
            RowTemplate(scroll, toggle.gameObject);
            return panel;
        }

        /// <summary>
        /// Rows span y 150 to 850 inside the 140 to 940 panel, below the toolbar row at 860.
        /// </summary>
        private static VirtualScroll Rows(GameObject panel) => Obj("Rows", panel, 670, 150, 580, 700).AddComponent<VirtualScroll>();

        private static void RowTemplate(VirtualScroll scroll, GameObject row)
        {
            // The scroll keeps the row as its template, and the row is hidden.
            scroll.itemTemplate = row;
            row.SetActive(false);
        }

        private static void BuildPopups(GameObject popups)
        {
            var handler = popups.AddComponent<PopupHandler>();
            var messages = Obj("Messages", popups, 660, 900, 600, 170);
            messages.AddComponent<VerticalLayoutGroup>().spacing = 2;
            // The popup template sits under a vertical layout and starts hidden. The handler
            // receives it through a private field.
            var popup = Panel(messages, "Popup", 660, 1040, 600, 30, false);
            Set(popup.AddComponent<PopupElement>(), "text", Text(popup, "Text", "", 670, 1040, 580, 30));
            Set(handler, "popupObject", popup);
            var tooltip = Panel(popups, "Tooltip", 0, 0, 320, 40, false);
            Text(tooltip, "Text", "", 5, 0, 310, 40);
            // Every Graphic of the popup and tooltip, inactive ones included, is left out of
            // raycasts, so they never catch a press meant for what lies beneath.
            foreach (var graphic in new[] { popup, tooltip }.SelectMany(g => g.GetComponentsInChildren<Graphic>(true)))
            {
                graphic.raycastTarget = false;
            }
            Set(handler, "tooltipObject", tooltip);
        }
        #endregion

        #region Shapes
        /// <summary>
        /// An object whose rect lies at (x, y, w, h) on the screen, origin bottom-left, with the given pivot.
        /// </summary>
        public static GameObject Obj(string name, GameObject parent, float x, float y, float w, float h, float pivotX = 0, float pivotY = 0)
        {
            var go = new GameObject(name);
            var t = (RectTransform)go.transform;
            if (parent != null)
            {
                // Parented first, so the position set below is the object's place on the screen,
                // whatever its parent.
                t.SetParent(parent.transform, false);
            }

            t.sizeDelta = new Vector2(w, h);
            t.pivot = new Vector2(pivotX, pivotY);
            // The position is the pivot's point. For example, x 1192, w 16 and pivot 0.5 give
            // 1200, the rect's centre.
            t.position = new Vector3(x + w * pivotX, y + h * pivotY);
            return go;
        }

        private static GameObject Panel(GameObject parent, string name, float x, float y, float w, float h, bool active)
        {
            var go = Obj(name, parent, x, y, w, h);
            go.AddComponent<RawImage>().color = PanelColor;
            // Sets only the panel's own active flag. Everything below the canvas stays inactive
            // until Build activates the canvas.
            go.SetActive(active);
            return go;
        }

        private static TextMeshProUGUI Text(GameObject parent, string name, string text, float x, float y, float w, float h)
        {
            var label = Obj(name, parent, x, y, w, h).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// A button showing its label; a click calls method on target, with the argument when one is given.
        /// </summary>
        private static Button Btn(GameObject parent, string name, string label, float x, float y, float w, float h, Object target, string method, object argument = null, string tooltip = null)
        {
            // The Button is added to the label's object, so label and button are one object with
            // one rect.
            var button = Text(parent, name, label, x, y, w, h).gameObject.AddComponent<Button>();
            // A null method adds no listener. Templates use this and are wired afterwards to their
            // own components.
            if (method != null)
            {
                button.onClick.AddPersistentListener(target, method, argument);
            }

            if (tooltip != null)
            {
                button.gameObject.AddComponent<Tooltip>().tooltip = tooltip;
            }

            return button;
        }

        private static TMP_InputField Field(GameObject parent, string name, float x, float y, float w, float h, Object target, string method)
        {
            var go = Obj(name, parent, x, y, w, h);
            // A RawImage gives the input field a background.
            go.AddComponent<RawImage>();
            var field = go.AddComponent<TMP_InputField>();
            if (method != null)
            {
                field.onValueChanged.AddPersistentListener(target, method);
            }

            return field;
        }

        private static Toggle Tog(GameObject parent, string name, string label, float x, float y, float w, float h, Object target, string method)
        {
            // Like Btn, the Toggle shares its object with the label text.
            var toggle = Text(parent, name, label, x, y, w, h).gameObject.AddComponent<Toggle>();
            if (method != null)
            {
                toggle.onValueChanged.AddPersistentListener(target, method);
            }

            return toggle;
        }

        private static Texture2D Placeholder(string name) => new Texture2D(64, 64) { name = name };

        /// <summary>
        /// Sets a private serialized field, as the scene file does.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            // Walks from the runtime type up through each base type with DeclaredOnly. GetField on
            // a derived type does not return a base class's private fields. The nearest
            // declaration wins.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            // When no type in the chain declares the field, the exception names the runtime type.
            // A value of the wrong type makes SetValue throw instead.
            throw new MissingFieldException(target.GetType().Name, field);
        }
        #endregion
    }
}
