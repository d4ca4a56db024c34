using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Chaos.Data
{
    /// <summary>
    /// Node editor layout of one loot spawn: where its node and item node sit on the grid and
    /// their titles. Stored as bytes in the table's Node fields.
    /// </summary>
    public class EditorNode
    {
        /// <summary>
        /// First byte of the serialized layout; bytes with any other version are not read.
        /// </summary>
        private const byte FORMAT_VERSION = 1;

        private bool isValid;

        public Vector2 Position { get; private set; }
        public Vector2 ItemPosition { get; private set; }
        public string NodeName { get; private set; }
        public string ItemNodeName { get; private set; }

        /// <summary>
        /// Stores the node's local position and title and marks the layout valid.
        /// </summary>
        public void SetNode(RectTransform tr, string name)
        {
            Position = tr.localPosition;
            NodeName = name;
            isValid = true;
        }

        /// <summary>
        /// Stores the local position and title of the node's item node.
        /// </summary>
        public void SetItemNode(RectTransform tr, string name)
        {
            ItemPosition = tr.localPosition;
            ItemNodeName = name;
        }

        /// <summary>
        /// True once SetNode was called, or when the layout was read from valid bytes.
        /// </summary>
        public bool NodeIsValid()
        {
            return isValid;
        }

        /// <summary>
        /// Layout: version byte, validity, position x/y, node name, item position x/y, item node
        /// name. Names are written with a presence flag so null survives the round trip. A null
        /// node gives an empty array.
        /// </summary>
        public static byte[] Serialize(EditorNode node)
        {
            if (node == null)
            {
                return new byte[0];
            }

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    writer.Write(FORMAT_VERSION);
                    writer.Write(node.isValid);
                    writer.Write(node.Position.x);
                    writer.Write(node.Position.y);
                    WriteString(writer, node.NodeName);
                    writer.Write(node.ItemPosition.x);
                    writer.Write(node.ItemPosition.y);
                    WriteString(writer, node.ItemNodeName);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a layout written by Serialize. Returns null for null, empty or unreadable bytes;
        /// never throws.
        /// </summary>
        public static EditorNode Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                using (MemoryStream stream = new MemoryStream(bytes, false))
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    if (reader.ReadByte() != FORMAT_VERSION)
                    {
                        return null;
                    }

                    EditorNode node = new EditorNode();
                    node.isValid = reader.ReadBoolean();
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();
                    node.Position = new Vector2(x, y);
                    node.NodeName = ReadString(reader);
                    x = reader.ReadSingle();
                    y = reader.ReadSingle();
                    node.ItemPosition = new Vector2(x, y);
                    node.ItemNodeName = ReadString(reader);

                    // Trailing bytes mean this is not a layout we wrote.
                    if (stream.Position != stream.Length)
                    {
                        return null;
                    }
                    return node;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
            {
                writer.Write(value);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }
    }
}
