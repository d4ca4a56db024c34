using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Nodes
{
	/// <summary>
	/// Draws each cell as a hollow square. Every cell adds 8 vertices and 8 triangles.
	/// </summary>
	public class UIGridRenderer : MaskableGraphic
	{
		// width of the translucent borders
		public float thickness = 10f;
		public Vector2Int gridSize = new Vector2Int(1, 1);
		
		float cellWidth, cellHeight;
		int cellsHorizontal, cellsVertical;
		float width, height;
		
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			// using the scaled rect to determine the row height and column width
			vh.Clear();
			width = rectTransform.rect.width * rectTransform.localScale.x;
			height = rectTransform.rect.height * rectTransform.localScale.y;
			// cells in each row/column
			cellsHorizontal = Mathf.CeilToInt(width / (gridSize.x * rectTransform.localScale.x));
			cellsVertical = Mathf.CeilToInt(height / (gridSize.y * rectTransform.localScale.y));
			// each cell has a unified width and height
			cellWidth = width / cellsHorizontal;
			cellHeight = height / cellsVertical;
			int index = 0;
			for (int y = 0; y < cellsVertical; y++)
			{
				for (int x = 0; x < cellsHorizontal; x++)
				{
					DrawCell(x, y, index, vh);
					index++;
				}
			}
		}
		
		// draws a single cell/square
		void DrawCell(int x, int y, int index, VertexHelper vh)
		{
			float xPos = cellWidth * x;
			float yPos = cellHeight * y;
			
			UIVertex vert = UIVertex.simpleVert;
			// use Graphic color: makes it adjustable via the Inspector
			vert.color = color;
			
			// bottom left
			vert.position = new Vector3(xPos, yPos);
			vh.AddVert(vert);
			// top left
			vert.position = new Vector3(xPos, yPos + cellHeight);
			vh.AddVert(vert);
			// top right
			vert.position = new Vector3(xPos + cellWidth, yPos + cellHeight);
			vh.AddVert(vert);
			// bottom right
			vert.position = new Vector3(xPos + cellWidth, yPos);
			vh.AddVert(vert);
			
			// inner area
			float diff = Mathf.Sqrt((thickness * thickness) / 2);
			
			// bottom left
			vert.position = new Vector3(xPos + diff, yPos + diff);
			vh.AddVert(vert);
			// top left
			vert.position = new Vector3(xPos + diff, yPos + (cellHeight - diff));
			vh.AddVert(vert);
			// top right
			vert.position = new Vector3(xPos + (cellWidth - diff), yPos + (cellHeight - diff));
			vh.AddVert(vert);
			// bottom right
			vert.position = new Vector3(xPos + (cellWidth - diff), yPos + diff);
			vh.AddVert(vert);
			
			// two triangles for each of the four borders of the cell
			int offset = index * 8;
			
			// bottom border
			vh.AddTriangle(offset + 0, offset + 1, offset + 5);
			vh.AddTriangle(offset + 5, offset + 4, offset + 0);
			// left border
			vh.AddTriangle(offset + 1, offset + 2, offset + 6);
			vh.AddTriangle(offset + 6, offset + 5, offset + 1);
			//  top border
			vh.AddTriangle(offset + 2, offset + 3, offset + 7);
			vh.AddTriangle(offset + 7, offset + 6, offset + 2);
			// right border
			vh.AddTriangle(offset + 3, offset + 0, offset + 4);
			vh.AddTriangle(offset + 4, offset + 7, offset + 3);
		}
	}
}
