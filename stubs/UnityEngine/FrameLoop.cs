// Stand-in for the Unity engine (UnityEngine), not Unity itself: the frame loop (driven from outside), the life cycle
// by reflection, coroutines, scene loading, and the static services Time, Application, Resources, Debug, RenderSettings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class FrameLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();	// in creation order
		internal static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string pendingLevel;
		internal static bool building;
		static readonly List<GameObject> built = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static bool atEndOfFrame;

		// One frame: level load, Start, trigger contacts, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys.
		public static void Step( float deltaTime )
		{
			Time.Advance( deltaTime );
			if( pendingLevel != null ) LoadLevelNow();
			List<MonoBehaviour> live = LiveBehaviours();	// those made live during this frame start with the next one
			foreach( MonoBehaviour b in live )
			{
				if( !b.live || b.started ) continue;
				b.started = true;
				IEnumerator routine = Call( b, "Start" ) as IEnumerator;
				if( routine != null ) b.StartCoroutine( routine );
			}
			Physics.TriggerPass();
			foreach( MonoBehaviour b in live ) if( b.live && b.started ) Invoke( b, FrameMethods( b.GetType() )[0], null );
			RunCoroutines( false );
			foreach( MonoBehaviour b in live ) if( b.live && b.started ) Invoke( b, FrameMethods( b.GetType() )[1], null );
			RunCoroutines( true );
			for( int i = 0; i < destroyQueue.Count; )
			{
				if( destroyQueue[i].Value > Time.now ) { i++; continue; }
				Object o = destroyQueue[i].Key;
				destroyQueue.RemoveAt( i );
				DestroyNow( o );
			}
		}

		// Destroys every scene object (DontDestroyOnLoad ones too; not the assets) and resets time and the engine state.
		public static void Reset()
		{
			foreach( GameObject go in objects.ToArray() )
				if( !go.destroyed && go.transform.parent == null && !go.prefab ) Kill( go );
			destroyQueue.Clear();
			coroutines.Clear();
			built.Clear();
			building = false;
			pendingLevel = null;
			Physics.contacts.Clear();
			Time.Reset();
			Application.quitRequested = false;
			Application.loadedLevelName = "";
			RenderSettings.skybox = null;
		}

		internal static void Register( GameObject go )
		{
			objects.Add( go );
			if( !building ) return;
			go.pending = true;
			built.Add( go );
		}

		static void LoadLevelNow()
		{
			string level = pendingLevel;
			pendingLevel = null;
			Action build;
			if( !scenes.TryGetValue( level, out build ) )
			{
				Debug.LogError( "Level '" + level + "' couldn't be loaded because it has not been registered." );
				return;
			}
			foreach( GameObject go in objects.ToArray() )
				if( !go.destroyed && go.transform.parent == null && !go.prefab && !go.dontDestroy ) Kill( go );
			Application.loadedLevelName = level;
			Time.levelStart = Time.now;
			building = true;
			try { build(); }
			finally { building = false; }
			GameObject[] fresh = built.ToArray();
			built.Clear();
			foreach( GameObject go in fresh ) go.pending = false;
			foreach( GameObject go in fresh ) SyncObject( go );
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach( GameObject go in objects )
				foreach( Component c in go.components )
					if( c is MonoBehaviour && ( (MonoBehaviour)c ).live ) list.Add( (MonoBehaviour)c );
			return list;
		}

		// Brings the behaviours of one object in line with its state: Awake when first active in the hierarchy,
		// OnEnable/OnDisable as it is active and enabled or not; an inactive object's coroutines stop.
		internal static void SyncObject( GameObject go )
		{
			if( go.pending || go.destroyed || go.dying ) return;
			bool asset = go.IsAsset;
			foreach( Component c in go.components.ToArray() )
			{
				MonoBehaviour b = c as MonoBehaviour;
				if( b == null || b.destroyed ) continue;
				if( !asset && go.activeInHierarchy && !b.awoken )
				{
					b.awoken = true;
					Call( b, "Awake" );
				}
				bool active = !asset && go.activeInHierarchy && !b.destroyed && b.awoken;
				if( active && b.enabledState && !b.live )
				{
					b.live = true;
					Call( b, "OnEnable" );
				}
				else if( ( !active || !b.enabledState ) && b.live )
				{
					b.live = false;
					Call( b, "OnDisable" );
				}
				if( asset || !go.activeInHierarchy ) Stop( b, r => true );
			}
		}

		internal static void SyncTree( GameObject go )
		{
			SyncObject( go );
			foreach( Transform child in go.transform.children.ToArray() ) SyncTree( child.gameObject );
		}

		internal static void DestroyNow( Object o )
		{
			if( Object.IsNull( o ) ) return;
			if( o is GameObject ) Kill( (GameObject)o );
			else if( o is Transform ) Debug.LogError( "Destroying the Transform component is not permitted." );
			else if( o is Component ) KillComponent( (Component)o );
			else o.destroyed = true;
		}

		// OnDisable for the object, then its children are destroyed, then OnDestroy for the object (if it was awake).
		static void Kill( GameObject go )
		{
			if( go.destroyed || go.dying ) return;
			go.dying = true;
			foreach( Component c in go.components.ToArray() )
			{
				MonoBehaviour b = c as MonoBehaviour;
				if( b == null || !b.live ) continue;
				b.live = false;
				Call( b, "OnDisable" );
			}
			foreach( Transform child in go.transform.children.ToArray() ) Kill( child.gameObject );
			foreach( Component c in go.components.ToArray() )	// every component is still there for the others' OnDestroy
			{
				MonoBehaviour b = c as MonoBehaviour;
				if( b == null || !b.awoken ) continue;
				b.awoken = false;
				Call( b, "OnDestroy" );
			}
			foreach( Component c in go.components.ToArray() ) KillComponent( c );
			go.destroyed = true;
			if( go.transform.parent != null ) go.transform.parent.children.Remove( go.transform );
			objects.Remove( go );
		}

		static void KillComponent( Component c )
		{
			MonoBehaviour b = c as MonoBehaviour;
			if( b != null )
			{
				if( b.live )
				{
					b.live = false;
					Call( b, "OnDisable" );
				}
				if( b.awoken )
				{
					b.awoken = false;
					Call( b, "OnDestroy" );
				}
				Stop( b, r => true );
			}
			c.destroyed = true;
			c.owner.components.Remove( c );
		}

		// Calls a method of that name (public or private, declared by the behaviour's class or a base up to MonoBehaviour)
		// that takes no parameter or one; an exception in it is logged, as Unity does.
		internal static object Call( MonoBehaviour b, string name, object value = null )
		{
			MethodInfo[] m = Methods( b.GetType(), name );
			MethodInfo method = m[0];
			object[] args = null;
			if( m[1] != null && ( value != null || method == null ) )
			{
				Type p = m[1].GetParameters()[0].ParameterType;
				if( value == null || p.IsInstanceOfType( value ) )
				{
					method = m[1];
					args = new object[] { value ?? ( p.IsValueType ? Activator.CreateInstance( p ) : null ) };
				}
			}
			return Invoke( b, method, args );
		}

		static object Invoke( MonoBehaviour b, MethodInfo method, object[] args )
		{
			if( method == null ) return null;
			try { return method.Invoke( b, args ); }
			catch( TargetInvocationException e ) { Debug.LogException( e.InnerException ); return null; }
		}

		// Update, LateUpdate and OnTriggerEnter of a class, looked up once.
		static readonly Dictionary<Type, MethodInfo[]> frameMethods = new Dictionary<Type, MethodInfo[]>();

		static MethodInfo[] FrameMethods( Type type )
		{
			MethodInfo[] m;
			if( !frameMethods.TryGetValue( type, out m ) ) frameMethods[type] = m = new[] { Methods( type, "Update" )[0], Methods( type, "LateUpdate" )[0], Methods( type, "OnTriggerEnter" )[1] ?? Methods( type, "OnTriggerEnter" )[0] };
			return m;
		}

		// Whether a MonoBehaviour of the object has an OnTriggerEnter.
		internal static bool ReceivesTrigger( GameObject go )
		{
			foreach( Component c in go.components )
				if( c is MonoBehaviour && FrameMethods( c.GetType() )[2] != null ) return true;
			return false;
		}

		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Methods( Type type, string name )
		{
			var key = ( type, name );
			MethodInfo[] found;
			if( methodCache.TryGetValue( key, out found ) ) return found;
			found = new MethodInfo[2];
			for( Type t = type; t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
				foreach( MethodInfo mi in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					int n = mi.GetParameters().Length;
					if( mi.Name == name && n <= 1 && !mi.IsGenericMethodDefinition && found[n] == null ) found[n] = mi;
				}
			methodCache[key] = found;
			return found;
		}

		// Coroutines: a started one runs at once up to its first yield.
		internal static Coroutine Start( MonoBehaviour owner, string name, IEnumerator routine )
		{
			Coroutine c = new Coroutine { owner = owner, name = name };
			c.stack.Push( routine );
			coroutines.Add( c );
			Advance( c );
			return c;
		}

		internal static void Stop( MonoBehaviour owner, Predicate<Coroutine> which )
		{
			foreach( Coroutine c in coroutines )
				if( ReferenceEquals( c.owner, owner ) && which( c ) ) c.done = true;
		}

		static void Advance( Coroutine c )
		{
			while( !c.done )
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch( Exception e )
				{
					Debug.LogException( e );
					c.done = true;
					return;
				}
				if( c.done ) return;
				if( !more )
				{
					c.stack.Pop();
					if( c.stack.Count > 0 ) continue;
					c.done = true;
					foreach( Coroutine w in coroutines.ToArray() )	// those waiting for it go on at once
						if( !w.done && w.wait == c ) Advance( w );
					return;
				}
				object y = top.Current;
				if( y is IEnumerator )
				{
					c.stack.Push( (IEnumerator)y );
					continue;
				}
				c.wait = y as YieldInstruction;
				c.frame = Time.frameCount;
				c.yieldedAtEnd = atEndOfFrame;
				if( y is WaitForSeconds ) c.until = Time.now + ( (WaitForSeconds)y ).seconds;
				return;
			}
		}

		// null (or anything else) waits for the next frame, WaitForSeconds for the simulated time,
		// WaitForEndOfFrame for the end-of-frame pass, a Coroutine for its end.
		static bool Ready( Coroutine c, bool endPass )
		{
			if( c.wait is WaitForEndOfFrame ) return endPass && ( c.frame < Time.frameCount || !c.yieldedAtEnd );
			if( endPass ) return false;
			if( c.wait is Coroutine ) return ( (Coroutine)c.wait ).done;
			return c.frame < Time.frameCount && ( !( c.wait is WaitForSeconds ) || Time.now >= c.until );
		}

		static void RunCoroutines( bool endPass )
		{
			atEndOfFrame = endPass;
			foreach( Coroutine c in coroutines.ToArray() ) if( !c.done && Ready( c, endPass ) ) Advance( c );
			coroutines.RemoveAll( c => c.done );
			atEndOfFrame = false;
		}
	}

	// Simulated by the frame loop.
	public static class Time
	{
		internal static double now, levelStart;
		internal static int frameCount;
		static float delta;

		public static float deltaTime { get { return delta; } }
		public static float timeSinceLevelLoad { get { return (float)( now - levelStart ); } }
		public static float realtimeSinceStartup { get { return (float)now; } }

		internal static void Advance( float deltaTime )
		{
			frameCount++;
			delta = deltaTime;
			now += deltaTime;
		}

		internal static void Reset()
		{
			now = levelStart = 0;
			frameCount = 0;
			delta = 0;
		}
	}

	public static class Application
	{
		public static bool isEditor;
		public static bool runInBackground;
		public static bool quitRequested;
		public static string loadedLevelName { get; internal set; } = "";

		// The host registers how each scene is built; LoadLevel applies at the start of the next frame.
		public static void RegisterScene( string name, Action build ) { FrameLoop.scenes[name] = build; }
		public static void LoadLevel( string name ) { FrameLoop.pendingLevel = name; }
		public static void Quit() { quitRequested = true; }
		public static void OpenURL( string url ) { Console.WriteLine( "OpenURL: " + url ); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static void Register( string path, Object asset )
		{
			assets[path] = asset;
			if( asset is GameObject ) MakePrefab( (GameObject)asset );
		}

		public static Object Load( string path )
		{
			Object asset;
			return assets.TryGetValue( path, out asset ) ? asset : null;
		}

		// The object and its hierarchy become an asset: out of the scene, no life cycle, kept across LoadLevel.
		public static void MakePrefab( GameObject go )
		{
			go.transform.parent = null;
			go.prefab = true;
			FrameLoop.SyncTree( go );
		}
	}

	public static class Debug
	{
		public static void Log( object message ) { Console.WriteLine( message ); }
		public static void LogError( object message ) { Console.WriteLine( "Error: " + message ); }
		public static void LogException( Exception exception ) { Console.WriteLine( "Exception: " + exception ); }
	}

	public static class RenderSettings
	{
		public static Material skybox;
	}
}
