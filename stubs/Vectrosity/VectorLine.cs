// Stand-in for Vectrosity (Starscene Software): VectorLine holds its points and its GameObject; lines are not drawn.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Discrete }

	public class VectorLine
	{
		public Vector3[] points3;
		public GameObject vectorObject;

		public VectorLine(string name, Vector3[] points, Material material, float width) : this(name, points, material, width, LineType.Discrete) { }

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
		{
			points3 = points;
			vectorObject = new GameObject(name);
		}

		public bool active
		{
			set { vectorObject.SetActive(value); }
		}

		/// <summary>The four sides of the rectangle with these opposite corners, as segments from the first point on.</summary>
		public void MakeRect(Vector3 topLeft, Vector3 bottomRight)
		{
			Vector3 topRight = new Vector3(bottomRight.x, topLeft.y, topLeft.z), bottomLeft = new Vector3(topLeft.x, bottomRight.y, bottomRight.z);
			Vector3[] sides = { topLeft, topRight, topRight, bottomRight, bottomRight, bottomLeft, bottomLeft, topLeft };
			sides.CopyTo(points3, 0);
		}

		/// <summary>Drawing is not rebuilt: the points stay as they are.</summary>
		public void Draw3D() { }

		public static void Destroy(ref VectorLine line)
		{
			if (line == null) return;
			Object.Destroy(line.vectorObject);
			line = null;
		}
	}
}
