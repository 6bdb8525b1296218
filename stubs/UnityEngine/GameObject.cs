// Stand-in for the Unity engine (UnityEngine), not Unity itself: GameObject, a named holder of components in the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool pending;		// created during a scene build or a cloning: no life-cycle messages yet
		internal bool prefab;		// the root of an asset (Resources.MakePrefab)
		internal bool dontDestroy;
		internal bool dying;		// being destroyed: its OnDisable/OnDestroy are running
		readonly Transform ownTransform;

		public int layer;

		public GameObject( string name )
		{
			this.name = name;
			ownTransform = (Transform)AddRaw( typeof( Transform ) );
			FrameLoop.Register( this );
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && ( ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy ); } }

		internal GameObject Root
		{
			get
			{
				Transform t = ownTransform;
				while( t.parent != null ) t = t.parent;
				return t.gameObject;
			}
		}
		internal bool IsAsset { get { return Root.prefab; } }

		public void SetActive( bool value )
		{
			if( active == value || destroyed ) return;
			active = value;
			FrameLoop.SyncTree( this );
		}

		public T GetComponent<T>()
		{
			foreach( Component c in components ) if( c is T ) return (T)(object)c;
			return default( T );
		}

		public Component GetComponent( Type type )
		{
			foreach( Component c in components ) if( type.IsInstanceOfType( c ) ) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach( Component c in components ) if( c is T ) found.Add( (T)(object)c );
			return found.ToArray();
		}

		// Depth first, this object first; inactive objects only when asked for.
		public T GetComponentInChildren<T>( bool includeInactive = false )
		{
			if( includeInactive || activeInHierarchy )
			{
				T own = GetComponent<T>();
				if( own != null ) return own;
			}
			foreach( Transform child in ownTransform.children )
			{
				T found = child.gameObject.GetComponentInChildren<T>( includeInactive );
				if( found != null ) return found;
			}
			return default( T );
		}

		public T[] GetComponentsInChildren<T>( bool includeInactive = false )
		{
			var found = new List<T>();
			Collect( this, includeInactive, found );
			return found.ToArray();
		}

		static void Collect<T>( GameObject go, bool includeInactive, List<T> found )
		{
			if( !includeInactive && !go.activeInHierarchy ) return;
			foreach( Component c in go.components ) if( c is T ) found.Add( (T)(object)c );
			foreach( Transform child in go.ownTransform.children ) Collect( child.gameObject, includeInactive, found );
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

		// On an active object (outside a scene build) Awake and OnEnable are sent at once.
		public Component AddComponent( Type type )
		{
			foreach( RequireComponent r in type.GetCustomAttributes( typeof( RequireComponent ), true ) )
				if( GetComponent( r.m_Type0 ) == null ) AddComponent( r.m_Type0 );
			Component c = AddRaw( type );
			FrameLoop.SyncObject( this );
			return c;
		}

		internal Component AddRaw( Type type )
		{
			Component c = (Component)Activator.CreateInstance( type, true );
			c.owner = this;
			components.Add( c );
			return c;
		}

		// Calls the method of that name (public or private, no parameter or one) on every MonoBehaviour here.
		public void SendMessage( string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver )
		{
			if( destroyed || !activeInHierarchy ) return;
			foreach( Component c in components.ToArray() )
				if( c is MonoBehaviour && !c.destroyed ) FrameLoop.Call( (MonoBehaviour)c, methodName, value );
		}

		public void SendMessage( string methodName, SendMessageOptions options ) { SendMessage( methodName, null, options ); }
	}
}
