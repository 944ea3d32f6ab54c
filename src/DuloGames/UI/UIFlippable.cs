/*
 * Mirrors a UI graphic's vertices across the centre of its RectTransform rect, horizontally,
 * vertically or both, acting as a mesh modifier. Both ModifyMesh overloads read the vertices into
 * a triangle list, pass them to ModifyVertices, and rebuild the mesh from the changed list. A
 * disabled component returns early and leaves the mesh untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DuloGames.UI
{
	[AddComponentMenu("UI/Flippable")]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Graphic))]
	public class UIFlippable : MonoBehaviour, IMeshModifier
	{
		[SerializeField]
		private bool m_Horizontal = false;

		[SerializeField]
		private bool m_Veritical = false;

		public bool horizontal
		{
			get
			{
				return m_Horizontal;
			}
			set
			{
				m_Horizontal = value;
			}
		}

		public bool vertical
		{
			get
			{
				return m_Veritical;
			}
			set
			{
				m_Veritical = value;
			}
		}

		public void ModifyMesh(VertexHelper vertexHelper)
		{
			if (!enabled)
				return;

			List<UIVertex> vertices = new List<UIVertex>();
			vertexHelper.GetUIVertexStream(vertices);

			// Modify the vertices
			ModifyVertices(vertices);

			// Clearing before re-adding keeps the flipped triangles from being appended after the
			// original ones.
			vertexHelper.Clear();
			vertexHelper.AddUIVertexTriangleStream(vertices);
		}


		public void ModifyMesh(Mesh mesh)
		{
			if (!enabled)
				return;

			List<UIVertex> vertices = new List<UIVertex>();
			using (var vh = new VertexHelper(mesh))
			{
				vh.GetUIVertexStream(vertices);
			}

			// Modify the vertices
			ModifyVertices(vertices);

			using (var vh = new VertexHelper())
			{
				vh.AddUIVertexTriangleStream(vertices);
				vh.FillMesh(mesh);
			}
		}

		public void ModifyVertices(List<UIVertex> verts)
		{
			if (!enabled)
				return;

			var rt = transform as RectTransform;
			UIVertex vertex;
			for (int i = 0; i < verts.Count; i++)
			{
				vertex = verts[i];
				// This reflects about the rect centre c, because x + (c - x) * 2 = 2c - x. With c
				// = 5, a vertex at x 2 moves to 8, and z is kept.
				vertex.position = new Vector3((m_Horizontal ? vertex.position.x + (rt.rect.center.x - vertex.position.x) * 2f : vertex.position.x), (m_Veritical ? vertex.position.y + (rt.rect.center.y - vertex.position.y) * 2f : vertex.position.y), vertex.position.z);
				verts[i] = vertex;
			}
		}
	}
}
