// Stand-in for the Unity engine (UnityEngine), not Unity itself: Object, the base of everything the engine owns
// (null when destroyed, Destroy, Instantiate with the cloning of a hierarchy, FindObjectsOfType), and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Mimics Unity's Object: a destroyed object compares equal to null, Destroy is queued on the
	/// frame loop, and Instantiate clones a GameObject's hierarchy by reflection, differing from
	/// Unity where noted below.
	/// </summary>
	public class Object
	{
		static int nextId;
		internal readonly int id = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public override bool Equals( object o ) { return ReferenceEquals( this, o ) || ( o == null && destroyed ); }
		public override int GetHashCode() { return id; }

		internal static bool IsNull( Object o ) { return ReferenceEquals( o, null ) || o.destroyed; }
		public static bool operator ==( Object a, Object b )
		{
			bool an = IsNull( a ), bn = IsNull( b );
			return an || bn ? an && bn : ReferenceEquals( a, b );
		}
		public static bool operator !=( Object a, Object b ) { return !( a == b ); }
		public static implicit operator bool( Object o ) { return !IsNull( o ); }

		// Destroy happens at the end of the frame (or of the first frame t seconds later).
		public static void Destroy( Object obj ) { Destroy( obj, 0f ); }
		public static void Destroy( Object obj, float t )
		{
			if( !IsNull( obj ) ) FrameLoop.destroyQueue.Add( new KeyValuePair<Object, double>( obj, Time.now + t ) );
		}

		public static void DestroyImmediate( Object obj ) { FrameLoop.DestroyNow( obj ); }

		public static void DontDestroyOnLoad( Object target )
		{
			GameObject go = target as GameObject ?? ( target is Component ? ( (Component)target ).gameObject : null );
			if( go != null ) go.Root.dontDestroy = true;
		}

		public static T Instantiate<T>( T original ) where T : Object { return (T)Clone( original, null, null ); }
		public static Object Instantiate( Object original ) { return Clone( original, null, null ); }
		public static Object Instantiate( Object original, Vector3 position, Quaternion rotation ) { return Clone( original, position, rotation ); }

		// A GameObject (or a component's GameObject) is cloned with its hierarchy, components and their fields;
		// references into the cloned hierarchy point to the clones, other references are kept, arrays and lists are copied.
		// The clone gets Awake/OnEnable (outside a scene build) once it is complete and placed.
		static Object Clone( Object original, Vector3? position, Quaternion? rotation )
		{
			if( IsNull( original ) ) throw new ArgumentException( "The Object you want to instantiate is null." );
			GameObject source = original as GameObject ?? ( original as Component )?.gameObject;
			// Any other Object, such as a Material, throws here, unlike Unity, which can
			// instantiate any Object.
			if( source == null ) throw new ArgumentException( "This stand-in clones GameObjects and components only." );
			var map = new Dictionary<Object, Object>( ReferenceEqualityComparer.Instance );
			var made = new List<GameObject>();
			GameObject root = CloneTree( source, map, made );
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = rotation ?? source.transform.rotation;
			foreach( KeyValuePair<Object, Object> pair in map )
				if( pair.Key is Component && !( pair.Key is Transform ) ) CopyFields( (Component)pair.Key, (Component)pair.Value, map );
			if( !FrameLoop.building )
			{
				foreach( GameObject go in made ) go.pending = false;
				FrameLoop.SyncTree( root );
			}
			return map[original];
		}

		static GameObject CloneTree( GameObject src, Dictionary<Object, Object> map, List<GameObject> made )
		{
			GameObject dst = new GameObject( src.name );
			dst.pending = true;
			made.Add( dst );
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.layer = src.layer;
			dst.SetActive( src.activeSelf );
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach( Component c in src.components )
				if( !( c is Transform ) ) map[c] = dst.AddRaw( c.GetType() );
			foreach( Transform child in src.transform.children )
				CloneTree( child.gameObject, map, made ).transform.SetParent( dst.transform, false );
			return dst;
		}

		static void CopyFields( Component src, Component dst, Dictionary<Object, Object> map )
		{
			if( src is Behaviour ) ( (Behaviour)dst ).enabledState = ( (Behaviour)src ).enabledState;
			// Every instance field is copied, private ones without SerializeField included and
			// only delegates skipped, unlike Unity, which copies serialized fields only and leaves
			// the rest at their initial values.
			for( Type t = src.GetType(); t != typeof( MonoBehaviour ) && t != typeof( Behaviour ) && t != typeof( Component ); t = t.BaseType )
				foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
					if( !typeof( Delegate ).IsAssignableFrom( f.FieldType ) )
						f.SetValue( dst, MapValue( f.GetValue( src ), map ) );
		}

		static object MapValue( object v, Dictionary<Object, Object> map )
		{
			Object mapped;
			if( v is Object ) return map.TryGetValue( (Object)v, out mapped ) ? mapped : v;
			Array a = v as Array;
			if( a != null )
			{
				Array copy = (Array)a.Clone();
				if( a.Rank == 1 && !a.GetType().GetElementType().IsValueType )
					for( int i = 0; i < a.Length; i++ ) copy.SetValue( MapValue( a.GetValue( i ), map ), i );
				return copy;
			}
			if( v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof( List<> ) )
			{
				IList list = (IList)Activator.CreateInstance( v.GetType() );
				foreach( object item in (IList)v ) list.Add( MapValue( item, map ) );
				return list;
			}
			// Any other reference, such as an instance of a serializable class, is shared with the
			// clone, unlike Unity, which gives the clone its own copy.
			return v;
		}

		// Active scene objects (no assets) of type T, in creation order.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach( GameObject go in FrameLoop.objects )
			{
				if( go.destroyed || !go.activeInHierarchy || go.IsAsset ) continue;
				if( go is T ) found.Add( (T)(Object)go );
				foreach( Component c in go.components ) if( c is T ) found.Add( (T)(Object)c );
			}
			return found.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class SerializeField : Attribute { }

	// AddComponent adds the required component first when it is missing.
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent( Type requiredComponent ) { m_Type0 = requiredComponent; }
	}
}
