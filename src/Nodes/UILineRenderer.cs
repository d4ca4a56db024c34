/*
 * Draws a connection's curve as a thick UI strip: each point in the NodeConnection's nodePoints
 * gets two vertices offset across the line, and each pair of consecutive points is joined by two
 * triangles. A dirty curve is regenerated first, and nothing is drawn outside play mode or when
 * there are fewer than two points.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Nodes
{
	public class UILineRenderer : MaskableGraphic
	{
		public float thickness = 5f;
		public RectTransform gridTransform;

		private NodeConnection nodeConnection;
		
		protected override void Awake()
		{
			base.Awake();
			nodeConnection = GetComponent<NodeConnection>();
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();

			if (!Application.isPlaying) return;
			
			if (nodeConnection.IsDirty)
			{
				nodeConnection.RegenerateCurve();
			}

			if (nodeConnection.nodePoints.Count < 2) return;

			var angle = 0f;
			for (var i = 0; i < nodeConnection.nodePoints.Count; i++)
			{
				if (i < nodeConnection.nodePoints.Count - 1)
				{
					// x: 0 | y: 0
					// x: 1 | y: 1
					// delta = (x: 1, y: 1)
					// atan2 -> rad to deg = 45
					angle = GetAngle(nodeConnection.nodePoints[i], nodeConnection.nodePoints[i + 1]) + 45.0f;
				}

				// The last point has no next point, so it reuses the previous segment's angle.
				DrawVerticesForPoint(nodeConnection.nodePoints[i], vh, angle);
			}

			for (var i = 0; i < nodeConnection.nodePoints.Count - 1; i++)
			{
				// Each point adds a pair of vertices, so point i uses 2i and 2i+1, and its quad to
				// point i+1 also uses 2i+2 and 2i+3.
				var index = i * 2;
				vh.AddTriangle(index, index + 1, index + 3);
				vh.AddTriangle(index + 3, index + 2, index);
			}
		}

		private void DrawVerticesForPoint(Vector2 point, VertexHelper vh, float angle)
		{
			var vert = UIVertex.simpleVert;
			vert.color = color;
			
			// Calculate them for each point
			vert.position = Quaternion.Euler(0, 0, angle) * new Vector3(-thickness / 2, 0);
			vert.position += new Vector3(point.x, point.y);
			vh.AddVert(vert);

			vert.position = Quaternion.Euler(0, 0, angle) * new Vector3(thickness / 2, 0);
			vert.position += new Vector3(point.x, point.y);
			vh.AddVert(vert);
		}
		
		private float GetAngle(Vector2 a, Vector2 b)
		{
			return Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
		}
	}
}
