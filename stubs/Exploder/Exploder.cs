// Stand-in for Exploder (mesh explosion asset of the Unity Asset Store): the exploder object and its helpers.
// The shattering of meshes is not rebuilt.
using UnityEngine;

namespace Exploder
{
	public class ExploderObject : MonoBehaviour
	{
		public float Radius = 10f;

		/// <summary>Counts the explosions; objects tagged "Exploder" within Radius stay as they are.</summary>
		public int explosions;

		/// <summary>
		/// This stub only counts calls; the Exploder asset's Explode shatters nearby meshes.
		/// </summary>
		public void Explode() { explosions++; }
	}

	public static class ExploderUtils
	{
		/// <summary>The centre of the object's renderer, or its position when it has none.</summary>
		public static Vector3 GetCentroid(GameObject obj)
		{
			Renderer renderer = obj.GetComponent<Renderer>();
			return renderer != null ? renderer.bounds.center : obj.transform.position;
		}
	}
}

namespace Exploder.Utils
{
	public static class ExploderSingleton
	{
		static ExploderObject instance;

		/// <summary>The scene's exploder, made on first use.</summary>
		public static ExploderObject ExploderInstance
		{
			get
			{
				if (instance == null)
					instance = new GameObject("Exploder").AddComponent<ExploderObject>();
				return instance;
			}
		}
	}
}
