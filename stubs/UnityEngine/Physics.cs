// Stand-in for the Unity engine (UnityEngine), not Unity itself: colliders as boxes, raycasts, trigger contacts,
// layers, and the camera's projection with the screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// The collider's box in its own transform's space.
		internal virtual Bounds LocalBox { get { return new Bounds( Vector3.zero, Vector3.one ); } }

		internal bool Usable { get { return enabled && !destroyed && owner.activeInHierarchy && !owner.IsAsset; } }

		// The ray against the local box (a ray starting inside does not hit it, as in Unity).
		internal bool Raycast( Ray ray, float maxDistance, out float distance )
		{
			distance = 0;
			Vector3 o = transform.InverseTransformPoint( ray.origin );
			Vector3 d = transform.InverseTransformPoint( ray.origin + ray.direction ) - o;
			Bounds b = LocalBox;
			double near = double.NegativeInfinity, far = double.PositiveInfinity;
			for( int i = 0; i < 3; i++ )
			{
				double oi = At( o, i ), di = At( d, i ), lo = At( b.min, i ), hi = At( b.max, i );
				if( Math.Abs( di ) < 1e-12 )
				{
					if( oi < lo || oi > hi ) return false;
					continue;
				}
				double t1 = ( lo - oi ) / di, t2 = ( hi - oi ) / di;
				near = Math.Max( near, Math.Min( t1, t2 ) );
				far = Math.Min( far, Math.Max( t1, t2 ) );
			}
			if( near > far || near < 0 || near > maxDistance ) return false;
			distance = (float)near;
			return true;
		}

		static float At( Vector3 v, int i ) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBox { get { return new Bounds( center, size ); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override Bounds LocalBox { get { return sharedMesh != null ? sharedMesh.bounds : base.LocalBox; } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		internal static HashSet<long> contacts = new HashSet<long>();

		// The nearest hit among the enabled colliders of active objects on the layers of the mask.
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5 )
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach( Collider c in Colliders() )
			{
				float d;
				if( ( ( 1 << c.gameObject.layer ) & layerMask ) == 0 || !c.Raycast( ray, maxDistance, out d ) ) continue;
				maxDistance = d;
				hitInfo = new RaycastHit { collider = c, point = ray.GetPoint( d ) };
				hit = true;
			}
			return hit;
		}

		// The enabled colliders of active scene objects, found from the roots down.
		static List<Collider> Colliders()
		{
			var list = new List<Collider>();
			foreach( GameObject go in FrameLoop.objects )
				if( go.transform.parent == null && !go.prefab && !go.destroyed ) Collect( go, list );
			return list;
		}

		static void Collect( GameObject go, List<Collider> list )
		{
			if( !go.active ) return;
			foreach( Component c in go.components ) if( c is Collider && ( (Collider)c ).enabled ) list.Add( (Collider)c );
			foreach( Transform child in go.transform.children ) Collect( child.gameObject, list );
		}

		// Once a frame: pairs of colliders (of different objects, one of them with an OnTriggerEnter) whose world
		// boxes begin to overlap send OnTriggerEnter(other) to both objects. A sweep along x keeps it cheap.
		internal static void TriggerPass()
		{
			Collider[] all = Colliders().ToArray();
			int n = all.Length;
			var receives = new bool[n];
			bool any = false;
			for( int i = 0; i < n; i++ ) any |= receives[i] = FrameLoop.ReceivesTrigger( all[i].owner );
			var touching = new HashSet<long>();
			var entering = new List<Collider[]>();
			if( any )
			{
				var lo = new Vector3[n];
				var hi = new Vector3[n];
				var order = new int[n];
				var left = new float[n];
				var memo = new Dictionary<Transform, Transform.Affine>();
				for( int i = 0; i < n; i++ )
				{
					Bounds b = all[i].transform.WorldBox( all[i].LocalBox, memo );
					lo[i] = b.min;
					hi[i] = b.max;
					left[i] = lo[i].x;
					order[i] = i;
				}
				Array.Sort( left, order );
				for( int s = 0; s < n; s++ )
					for( int u = s + 1; u < n && left[u] <= hi[order[s]].x; u++ )
					{
						int i = order[s], j = order[u];
						Collider a = all[i], b = all[j];
						if( !receives[i] && !receives[j] || ReferenceEquals( a.owner, b.owner ) ) continue;
						if( lo[i].y > hi[j].y || lo[j].y > hi[i].y || lo[i].z > hi[j].z || lo[j].z > hi[i].z ) continue;
						long key = a.id < b.id ? ( (long)a.id << 32 ) | (uint)b.id : ( (long)b.id << 32 ) | (uint)a.id;
						touching.Add( key );
						if( !contacts.Contains( key ) ) entering.Add( new[] { a, b } );
					}
			}
			contacts = touching;
			foreach( Collider[] pair in entering )
			{
				if( pair[0].Usable && pair[1].Usable ) pair[0].gameObject.SendMessage( "OnTriggerEnter", pair[1] );
				if( pair[0].Usable && pair[1].Usable ) pair[1].gameObject.SendMessage( "OnTriggerEnter", pair[0] );
			}
		}
	}

	public struct LayerMask
	{
		// Unity's built-in layers and the named layers of this game.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Ship", "Defense", "ObstacleAsteroid", "ObstacleGasCloud", "ObstacleNebula", "3d NGUI" };

		int mask;

		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int( LayerMask m ) { return m.mask; }
		public static implicit operator LayerMask( int i ) { return new LayerMask { mask = i }; }
		public static int NameToLayer( string layerName ) { return Array.IndexOf( names, layerName ); }
	}

	// A plain projection (perspective or orthographic) from the transform's position and rotation over the whole screen.
	public class Camera : Behaviour
	{
		public float fieldOfView { get; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; } = 5f;
		public float nearClipPlane { get; } = 0.3f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The enabled cameras of active objects.
		public static Camera[] allCameras { get { return Array.FindAll( FindObjectsOfType<Camera>(), c => c.enabled ); } }

		// Half the view's height at distance z.
		float HalfHeight( float z ) { return orthographic ? orthographicSize : z * Mathf.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad ); }

		public Vector3 WorldToViewportPoint( Vector3 position )
		{
			Vector3 v = Quaternion.Inverse( transform.rotation ) * ( position - transform.position );
			float h = HalfHeight( v.z );
			return new Vector3( v.x / ( 2 * h * aspect ) + 0.5f, v.y / ( 2 * h ) + 0.5f, v.z );
		}

		public Vector3 ViewportToWorldPoint( Vector3 position )
		{
			float h = HalfHeight( position.z );
			Vector3 v = new Vector3( ( position.x - 0.5f ) * 2 * h * aspect, ( position.y - 0.5f ) * 2 * h, position.z );
			return transform.position + transform.rotation * v;
		}

		public Vector3 ViewportToScreenPoint( Vector3 position ) { return new Vector3( position.x * Screen.width, position.y * Screen.height, position.z ); }

		public Ray ScreenPointToRay( Vector3 position )
		{
			Vector3 origin = ViewportToWorldPoint( new Vector3( position.x / Screen.width, position.y / Screen.height, nearClipPlane ) );
			return new Ray( origin, orthographic ? transform.forward : origin - transform.position );
		}
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
