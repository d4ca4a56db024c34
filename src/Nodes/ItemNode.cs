using System;
using System.Collections.Generic;
using Chaos.Data;
using Chaos.Pool;
using Chaos.Undo;
using Crosstales.FB;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using static Chaos.Data.DataTable;

namespace Chaos.UI.Nodes
{
	/// <summary>
	/// Leaf node holding a list of items, one ItemButton each. The simple-profile list is a static
	/// instance of it: it has no connections and may have no title field, so the members it reaches
	/// (Load(items), AddItem, DeleteItem, OnItemEdited, RecycleCurrentItems, ToSerializedData)
	/// touch neither.
	/// </summary>
	public class ItemNode : NodeBase, IPoolable
	{
		public TMP_InputField titleInput;
		public RectTransform content;
		public bool IsPooled { get; set; }

		private readonly List<ItemButton> itemButtons = new List<ItemButton>();

		private static readonly ExtensionFilter[] Filter = new ExtensionFilter[1]
		{
			new ExtensionFilter()
			{
				Extensions = new string[]{ "itemnode" },
				Name = "Item Node"
			}
		};

		/// <summary>
		/// Replaces the shown buttons with one per item. A null array shows none: a simple profile
		/// made by switching the profile type has no item array yet.
		/// </summary>
		public void Load(ItemAmountRanged[] items)
		{
			RecycleCurrentItems();
			if (items == null) return;

			for (var i = 0; i < items.Length; i++)
			{
				CreateItemButton(items[i]);
			}
		}

		/// <summary>
		/// Places the node at a stored position with a stored title, links it under parent when
		/// given, then shows the items.
		/// </summary>
		public void Load(ItemAmountRanged[] items, NodeConnection parent, Vector2 position, string name)
		{
			tr.localPosition = position;
			titleInput.text = name;
			if (parent != null)
			{
				parent.TakeConnectionFromNode(GetInputConnection());
			}
			Load(items);
		}

		/// <summary>
		/// Places the node in the given grid slot with an empty title, links it under parent when
		/// given, then shows the items.
		/// </summary>
		public void Load(ItemAmountRanged[] items, NodeConnection parent, int horizontalIndex, int verticalIndex)
		{
			Load(items, parent, NodeManager.Instance.GetNodePosition(horizontalIndex, verticalIndex), String.Empty);
		}

		public void AddItem(ItemAmountRanged item)
		{
			CreateItemButton(item);
			LootProfile.Current.OnOptionChanged();
		}

		public void DeleteItem(ItemButton button)
		{
			itemButtons.Remove(button);
			InstantiatePool.Free(ref button);
		}

		/// <summary>
		/// The editor writes straight into the button's item, so only the profile needs to know.
		/// </summary>
		public void OnItemEdited(ItemButton button)
		{
			LootProfile.Current.OnOptionChanged();
		}

		/// <summary>
		/// Frees every button back to the pool.
		/// </summary>
		public void RecycleCurrentItems()
		{
			for (var i = itemButtons.Count - 1; i >= 0; i--)
			{
				var button = itemButtons[i];
				InstantiatePool.Free(ref button);
			}
			itemButtons.Clear();
		}

		private void CreateItemButton(ItemAmountRanged item)
		{
			var button = InstantiatePool.Get<ItemButton>();
			button.transform.SetParent(content, false);
			button.transform.SetAsLastSibling();
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(true);
			button.Setup(item, this);
			itemButtons.Add(button);
		}

		/// <summary>
		/// ItemAmountWeighted[] for the simple forms, whose items are all weighted;
		/// ItemAmountRanged[] for the graph. The arrays share the buttons' item objects.
		/// </summary>
		public override T ToSerializedData<T>()
		{
			if (typeof(T) == typeof(ItemAmountWeighted[]))
			{
				var weighted = new ItemAmountWeighted[itemButtons.Count];
				for (var i = 0; i < itemButtons.Count; i++)
				{
					weighted[i] = (ItemAmountWeighted)itemButtons[i].item;
				}
				return weighted as T;
			}

			var ranged = new ItemAmountRanged[itemButtons.Count];
			for (var i = 0; i < itemButtons.Count; i++)
			{
				ranged[i] = itemButtons[i].item;
			}
			return ranged as T;
		}

		/// <summary>
		/// Copies the title and the items; the items go through JSON so the copy can be edited
		/// without changing the source.
		/// </summary>
		internal override NodeBase DuplicateNode(Vector2 localPosition, NodeConnection parent)
		{
			var duplicatedNode = NodeManager.Instance.CreateNode<ItemNode>(0);
			var items = JsonConvert.DeserializeObject<ItemAmountRanged[]>(JsonConvert.SerializeObject(ToSerializedData<ItemAmountRanged[]>()));
			duplicatedNode.Load(items, parent, localPosition, titleInput.text);
			NodeManager.Instance.SelectNode(duplicatedNode, true);

			return duplicatedNode;
		}

		protected override void ExportNode()
		{
			var chosenPath = FileBrowser.SaveFile("Save Item Node", "", "item_node", Filter);
			// An empty path means the dialog was cancelled, so nothing is saved.
			if (String.IsNullOrEmpty(chosenPath)) return;

			var items = ToSerializedData<ItemAmountRanged[]>();
			if (items.Length == 0)
			{
				PopupHandler.CreatePopupMessage("Unable to export: This node has no contents", 5);
				return;
			}

			if (!DataTable.Save(items, chosenPath, out var errorMessage))
			{
				PopupHandler.CreatePopupMessage(errorMessage, 5);
				return;
			}

			PopupHandler.CreatePopupMessage($"Saved item node to : {chosenPath}", 5);
		}

		/// <summary>
		/// An item node has no children, so restoreChildren changes nothing. The title is not part
		/// of the data and stays empty.
		/// </summary>
		public override void LoadSerializedData<T>(T t, NodeConnection parent, bool restoreChildren)
		{
			var items = (ItemAmountRanged[])(object)t;
			Load(items);

			if (parent != null)
			{
				parent.TakeConnectionFromNode(GetInputConnection());
			}
		}

		protected override void CreateDeleteUndo(ref List<IUndoStep> list, bool restoreChildren)
		{
			list.Add(new DeleteUndo<ItemNode, ItemAmountRanged[]>(this, restoreChildren));
		}

		public void OnEnterPool()
		{
			// Connections are cleared before pooling so a reused node starts unlinked and empty.
			ClearConnections();
			OnPooled();
			RecycleCurrentItems();
		}

		public void OnLeavePool()
		{
			titleInput.text = string.Empty;
		}
	}
}
