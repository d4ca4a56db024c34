using System;
using System.Collections.Generic;
using System.Globalization;
using Chaos.Data;
using Chaos.Pool;
using Chaos.Undo;
using Crosstales.FB;
using TMPro;
using UnityEngine;
using static Chaos.Data.DataTable;

namespace Chaos.UI.Nodes
{
	/// <summary>
	/// Root of a loot definition: one spawn slot of an advanced profile. It has no input, and its
	/// outputs hold either one item node or any number of sub-definition nodes.
	/// </summary>
	public class DefinitionNode : NodeBase, IPoolable
	{
		public TMP_InputField titleInput;
		public TMP_InputField probabilityInput;
		public TMP_InputField numberToSpawnInput;
		public bool IsPooled { get; set; }

		private static readonly ExtensionFilter[] Filter = new ExtensionFilter[1]
		{
			new ExtensionFilter()
			{
				Extensions = new string[]{ "defnode" },
				Name = "Definition Node"
			}
		};

		/// <summary>
		/// Uses the stored position when it is valid and not ignored, otherwise the grid slot.
		/// verticalIndex is passed by ref and is left one row past this definition's last row, so
		/// the next definition loaded with the same counter starts below this one.
		/// </summary>
		public void Load(LootSpawnSlot slot, int horizontalIndex, ref int verticalIndex, bool ignoreStoredPosition)
		{
			var editorNode = EditorNode.Deserialize(slot.LootDefinition.Node);
			if (editorNode != null && editorNode.NodeIsValid() && !ignoreStoredPosition)
			{
				tr.localPosition = editorNode.Position;
			}
			else
			{
				tr.localPosition = NodeManager.Instance.GetNodePosition(horizontalIndex, verticalIndex);
			}

			titleInput.text = editorNode?.NodeIsValid() == true ? editorNode.NodeName : String.Empty;
			// Same culture as the parse in ToSerializedData, so the text reads back to the same value.
			probabilityInput.text = slot.Probability.ToString(CultureInfo.CurrentCulture);
			numberToSpawnInput.text = slot.NumberToSpawn.ToString();

			// Items win: sub-spawns are loaded only when the definition has no items.
			if (slot.LootDefinition.Items.Length != 0)
			{
				var itemNode = NodeManager.Instance.CreateNode<ItemNode>(0);
				if (editorNode != null && editorNode.NodeIsValid() && !ignoreStoredPosition)
				{
					itemNode.Load(slot.LootDefinition.Items, GetOutputConnection(NodeManager.NodeType.Item), editorNode.ItemPosition, editorNode.ItemNodeName);
				}
				else
				{
					itemNode.Load(slot.LootDefinition.Items, GetOutputConnection(NodeManager.NodeType.Item), horizontalIndex + 1, verticalIndex);
				}
			}
			else if (slot.LootDefinition.SubSpawn.Length != 0)
			{
				var subConnection = GetOutputConnection(NodeManager.NodeType.SubDefinition);
				for (var i = 0; i < slot.LootDefinition.SubSpawn.Length; i++)
				{
					var node = NodeManager.Instance.CreateNode<SubSpawnNode>(0);
					node.Load(slot.LootDefinition.SubSpawn[i], subConnection, horizontalIndex + 1, ref verticalIndex, ignoreStoredPosition);
					// Steps only between siblings; the step after the whole group follows below.
					if (i < slot.LootDefinition.SubSpawn.Length - 1)
					{
						verticalIndex += 1;
					}
				}
			}

			// Definitions are laid out one after another with the same counter, so this one steps
			// past its own last row for the next.
			verticalIndex += 1;
		}

		/// <summary>
		/// Builds the spawn slot for this node and, through recursion, for every sub-definition node
		/// below it. Only female connections that have children are read. float.Parse and int.Parse
		/// throw if the probability or number field is not a number.
		/// </summary>
		public override T ToSerializedData<T>()
		{
			var output = new LootSpawnSlot();
			output.Probability = float.Parse(probabilityInput.text, CultureInfo.CurrentCulture);
			output.NumberToSpawn = int.Parse(numberToSpawnInput.text);
			output.LootDefinition = new LootSpawn();
			output.LootDefinition.Items = Array.Empty<ItemAmountRanged>();

			var current = new EditorNode();
			current.SetNode(tr, titleInput.text);
			var subEntries = ListPool.Get<LootSpawn.Entry>();

			for (var i = 0; i < nodeConnections.Length; i++)
			{
				var connection = nodeConnections[i];
				if (!connection.isFemale || !connection.HasChildConnections) continue;

				if (connection.nodeType == NodeManager.NodeType.Item)
				{
					// Only the first item node on the connection is read.
					var itemNode = (ItemNode)connection.connectedNodes[0].nodeBase;
					output.LootDefinition.Items = itemNode.ToSerializedData<ItemAmountRanged[]>();
					current.SetItemNode(itemNode.tr, itemNode.titleInput.text);
				}
				else if (connection.nodeType == NodeManager.NodeType.SubDefinition)
				{
					for (var idx = 0; idx < connection.connectedNodes.Count; idx++)
					{
						var subSpawnNode = (SubSpawnNode)connection.connectedNodes[idx].nodeBase;
						subEntries.Add(subSpawnNode.ToSerializedData<LootSpawn.Entry>());
					}
				}
			}

			// Copy to an array before the pooled list goes back to the pool.
			output.LootDefinition.SubSpawn = subEntries.ToArray();
			output.LootDefinition.Node = EditorNode.Serialize(current);
			ListPool.Free(ref subEntries);

			return output as T;
		}

		/// <summary>
		/// Copies only title, probability and number to spawn; children are not duplicated. A
		/// definition node is a root, so there is no parent to take.
		/// </summary>
		internal override NodeBase DuplicateNode(Vector2 localPosition, NodeConnection parent)
		{
			var duplicatedNode = NodeManager.Instance.CreateNode<DefinitionNode>(0);
			duplicatedNode.titleInput.text = titleInput.text;
			duplicatedNode.probabilityInput.text = probabilityInput.text;
			duplicatedNode.numberToSpawnInput.text = numberToSpawnInput.text;
			duplicatedNode.tr.localPosition = localPosition;
			NodeManager.Instance.SelectNode(duplicatedNode, true);

			return duplicatedNode;
		}

		protected override void ExportNode()
		{
			var chosenPath = FileBrowser.SaveFile("Save Definition Node", "", "definition_node", Filter);
			// An empty path means the dialog was cancelled, so nothing is saved.
			if (String.IsNullOrEmpty(chosenPath)) return;

			var slot = ToSerializedData<LootSpawnSlot>();
			if (slot == null)
			{
				PopupHandler.CreatePopupMessage("Unable to export: This node has no contents", 5);
				return;
			}

			if (!DataTable.Save(slot, chosenPath, out var errorMessage))
			{
				PopupHandler.CreatePopupMessage(errorMessage, 5);
				return;
			}

			PopupHandler.CreatePopupMessage($"Saved definition node to : {chosenPath}", 5);
		}

		public override void LoadSerializedData<T>(T t, NodeConnection parent, bool restoreChildren)
		{
			var slot = (LootSpawnSlot)(object)t;
			if (restoreChildren)
			{
				// The grid slot comes from the node's current position. Stored positions still
				// take over where they are valid, because ignoreStoredPosition is false.
				NodeManager.Instance.GetNodeIndex(tr.localPosition, out var h, out var v);
				Load(slot, h, ref v, false);
			}
			else
			{
				var editorNode = EditorNode.Deserialize(slot.LootDefinition.Node);
				titleInput.text = editorNode?.NodeIsValid() == true ? editorNode.NodeName : String.Empty;
				probabilityInput.text = slot.Probability.ToString(CultureInfo.CurrentCulture);
				numberToSpawnInput.text = slot.NumberToSpawn.ToString();
			}
		}

		protected override void CreateDeleteUndo(ref List<IUndoStep> list, bool restoreChildren)
		{
			list.Add(new DeleteUndo<DefinitionNode, LootSpawnSlot>(this, restoreChildren));
		}

		public void OnEnterPool()
		{
			// Connections are cleared before pooling so a reused node starts unlinked.
			ClearConnections();
			OnPooled();
		}

		public void OnLeavePool()
		{
			titleInput.text = string.Empty;
			// A reused node starts with values ToSerializedData can parse before the user edits
			// them.
			probabilityInput.text = "1";
			numberToSpawnInput.text = "1";
		}
	}
}
