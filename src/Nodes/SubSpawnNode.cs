/*
 * An editor node for one weighted loot spawn entry: it turns itself and its attached nodes into a
 * LootSpawn.Entry, and rebuilds a node tree from one. Serializing recurses through child
 * SubSpawnNodes on sub-definition connections and reads items from an attached ItemNode. Loading
 * creates ItemNodes or child SubSpawnNodes through NodeManager and places each by its stored
 * editor position or by grid index. The node can also export itself to a file, duplicate itself
 * and record a delete undo step, and it resets its fields when taken from or returned to the pool.
 */
using System;
using System.Collections.Generic;
using Chaos.Pool;
using TMPro;
using Chaos.Data;
using static Chaos.Data.DataTable;
using Chaos.Undo;
using Crosstales.FB;
using Random = UnityEngine.Random;

namespace Chaos.UI.Nodes
{
	/// <summary>
	/// Root of a sub-definition, should be the only node that has the ability to contain spawning categories.
	/// </summary>
	public class SubSpawnNode : NodeBase, IPoolable
	{
		public TMP_InputField titleInput;
		public TMP_InputField weightInput;
		public bool IsPooled { get; set; }

		public override T ToSerializedData<T>()
		{
			var output = new LootSpawn.Entry();
			// int.Parse throws if the weight field does not hold a whole number.
			output.Weight = int.Parse(weightInput.text);
			output.Category = new LootSpawn();
			// Items stays empty unless an item connection with children replaces it below.
			output.Category.Items = Array.Empty<ItemAmountRanged>();

			var current = new EditorNode();
			// This EditorNode records the node's position and title and is serialized into
			// Category.Node at the end.
			current.SetNode(tr, titleInput.text);
			var subEntries = ListPool.Get<LootSpawn.Entry>();

			for (var i = 0; i < nodeConnections.Length; i++)
			{
				var connection = nodeConnections[i];
				// Only female connections that have something attached are read.
				if (!connection.isFemale || !connection.HasChildConnections) continue;

				if (connection.nodeType == NodeManager.NodeType.Item)
				{
					// Only the first attached item node is read.
					var itemNode = (ItemNode)connection.connectedNodes[0].nodeBase;
					output.Category.Items = itemNode.ToSerializedData<ItemAmountRanged[]>();
					current.SetItemNode(itemNode.tr, itemNode.titleInput.text);
				}
				else if (connection.nodeType == NodeManager.NodeType.SubDefinition)
				{
					for (var idx = 0; idx < connection.connectedNodes.Count; idx++)
					{
						var subSpawnNode = (SubSpawnNode) connection.connectedNodes[idx].nodeBase;
						// Each child SubSpawnNode serializes its own subtree, so the whole tree
						// below this node ends up nested in SubSpawn.
						subEntries.Add(subSpawnNode.ToSerializedData<LootSpawn.Entry>());
					}
				}
			}

			output.Category.SubSpawn = subEntries.ToArray();
			output.Category.Node = EditorNode.Serialize(current);
			// The pooled list is freed only after ToArray has copied its contents.
			ListPool.Free(ref subEntries);
			
			return output as T;
		}

		/// <summary>
		/// verticalIndex is passed by ref so nested loads move later siblings down. For example,
		/// two children with two sub-children each fill rows v, v+1 and then v+2, v+3.
		/// </summary>
		public void Load(LootSpawn.Entry entry, NodeConnection parent, int horizontalIndex, ref int verticalIndex, bool ignoreStoredPosition = false)
		{
			var editorNode = Chaos.Data.EditorNode.Deserialize(entry.Category.Node);
			// The stored position is used only when the node data is valid and
			// ignoreStoredPosition is false; otherwise the position comes from the grid index.
			if (editorNode != null && editorNode.NodeIsValid() && !ignoreStoredPosition)
			{
				tr.localPosition = editorNode.Position;
			}
			else
			{
				tr.localPosition = NodeManager.Instance.GetNodePosition(horizontalIndex, verticalIndex);
			}
			
			titleInput.text = editorNode?.NodeIsValid() == true ? editorNode.NodeName : String.Empty;
			if (parent != null)
			{
				parent.TakeConnectionFromNode(GetInputConnection());
			}
			weightInput.text = entry.Weight.ToString();

			// Items take precedence: when an entry has both items and sub-spawns, the sub-spawns
			// are not loaded.
			if (entry.Category.Items.Length != 0)
			{
				var itemNode = NodeManager.Instance.CreateNode<ItemNode>(0);
				if (editorNode != null && editorNode.NodeIsValid() && !ignoreStoredPosition)
				{
					// With valid stored data, the item node takes its stored position and name;
					// otherwise it goes in the next column on the same row.
					itemNode.Load(entry.Category.Items, GetOutputConnection(NodeManager.NodeType.Item), editorNode.ItemPosition, editorNode.ItemNodeName);
				}
				else
				{
					itemNode.Load(entry.Category.Items, GetOutputConnection(NodeManager.NodeType.Item), horizontalIndex + 1, verticalIndex);

				}
			}
			else if (entry.Category.SubSpawn.Length != 0)
			{
				var subConnection = GetOutputConnection(NodeManager.NodeType.SubDefinition);
				for (var i = 0; i < entry.Category.SubSpawn.Length; i++)
				{
					var node = NodeManager.Instance.CreateNode<SubSpawnNode>(0);
					node.Load(entry.Category.SubSpawn[i], subConnection, horizontalIndex + 1, ref verticalIndex, ignoreStoredPosition);
					// The row only advances between children, and the parent's own loop adds the
					// step between this node and its next sibling.
					if (i < entry.Category.SubSpawn.Length - 1)
					{
						verticalIndex += 1;
					}
				}
			}
		}

		internal override NodeBase DuplicateNode(UnityEngine.Vector2 localPosition, NodeConnection parent)
		{
			// Only the title, weight and position are copied; child nodes are not duplicated here.
			var duplicatedNode = NodeManager.Instance.CreateNode<SubSpawnNode>(0);
			duplicatedNode.weightInput.text = weightInput.text;
			duplicatedNode.titleInput.text = titleInput.text;
			duplicatedNode.tr.localPosition = localPosition;
			if (parent != null)
			{
				parent.TakeConnectionFromNode(duplicatedNode.GetInputConnection());
			}
			NodeManager.Instance.SelectNode(duplicatedNode, true);
			
			return duplicatedNode;
		}

		private ExtensionFilter[] Filter = new ExtensionFilter[1]
		{
			new ExtensionFilter()
			{
				Extensions = new string[]{ "subnode" },
				Name = "Sub-Defintion Node"
			}
		};

		protected override void ExportNode()
		{
			var chosenPath = FileBrowser.SaveFile("Save Sub-Definition Node", "", "subdef_node", Filter);
			// An empty or null path ends the export without a message.
			if (String.IsNullOrEmpty(chosenPath)) return;
			
			var spawn = ToSerializedData<LootSpawn.Entry>();
			if (spawn == null)
			{
				PopupHandler.CreatePopupMessage($"Unable to export: This node has no contents", 5);
				return;
			}

			// If saving fails, its error message is shown in a popup and the export stops.
			if (!DataTable.Save(spawn, chosenPath, out var errorMessage))
			{
				PopupHandler.CreatePopupMessage(errorMessage, 5);
				return;
			}
			
			PopupHandler.CreatePopupMessage($"Saved sub-definition node to : {chosenPath}", 5);
		}

		public override void LoadSerializedData<T>(T t, NodeConnection parent, bool restoreChildren)
		{
			// The cast through object turns the generic T into LootSpawn.Entry.
			var entry = (LootSpawn.Entry) (object)t;
			if (restoreChildren)
			{
				// With restoreChildren, the grid index is worked out from the node's current
				// position and a full Load rebuilds the subtree.
				NodeManager.Instance.GetNodeIndex(tr.localPosition, out var h, out var v);
				Load(entry, parent, h, ref v, false);
			}
			else
			{
				// Without children, only the title, weight and parent link are restored, and the
				// position stays as it is.
				var editorNode = Chaos.Data.EditorNode.Deserialize(entry.Category.Node);
				titleInput.text = editorNode?.NodeIsValid() == true ? editorNode.NodeName : String.Empty;
				weightInput.text = entry.Weight.ToString();
				
				if (parent != null)
				{
					parent.TakeConnectionFromNode(GetInputConnection());
				}
			}
		}

		protected override void CreateDeleteUndo(ref List<IUndoStep> list, bool restoreChildren)
		{
			// The undo step keeps this node and the flag for whether its children are restored
			// with it.
			list.Add(new DeleteUndo<SubSpawnNode, LootSpawn.Entry>(this, restoreChildren));
		}

		public void OnEnterPool()
		{
			// Connections are cleared before pooling, so a reused node starts with nothing
			// attached.
			ClearConnections();
			OnPooled();
		}

		public void OnLeavePool()
		{
			titleInput.text = string.Empty;
			// A node taken from the pool starts untitled with weight 1.
			weightInput.text = "1";
		}
	}
}
