// Stand-in for the Unity engine (UnityEngine), not Unity itself: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { set { } }
		public override string name { get { return owner.name; } set { owner.name = value; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return owner.GetComponent( type ); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>( bool includeInactive = false ) { return owner.GetComponentInChildren<T>( includeInactive ); }
		public T[] GetComponentsInChildren<T>( bool includeInactive = false ) { return owner.GetComponentsInChildren<T>( includeInactive ); }
		public void SendMessage( string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver ) { owner.SendMessage( methodName, value, options ); }
	}

	public class Behaviour : Component
	{
		internal bool enabledState = true;

		// A MonoBehaviour gets OnEnable/OnDisable when this changes on an active object.
		public bool enabled
		{
			get { return enabledState; }
			set
			{
				if( enabledState == value ) return;
				enabledState = value;
				if( this is MonoBehaviour && !destroyed ) FrameLoop.SyncObject( owner );
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;	// live: OnEnable sent, OnDisable not yet

		public Coroutine StartCoroutine( string methodName ) { return StartCoroutine( methodName, null ); }

		public Coroutine StartCoroutine( string methodName, object value )
		{
			if( !CanStart() ) return null;
			IEnumerator routine = FrameLoop.Call( this, methodName, value ) as IEnumerator;
			if( routine == null )
			{
				Debug.LogError( "Coroutine '" + methodName + "' couldn't be started!" );
				return null;
			}
			return FrameLoop.Start( this, methodName, routine );
		}

		public Coroutine StartCoroutine( IEnumerator routine )
		{
			return CanStart() ? FrameLoop.Start( this, null, routine ) : null;
		}

		bool CanStart()
		{
			if( !destroyed && owner.activeInHierarchy ) return true;
			Debug.LogError( "Coroutine couldn't be started because the the game object '" + name + "' is inactive!" );
			return false;
		}

		public void StopCoroutine( string methodName ) { FrameLoop.Stop( this, c => c.name == methodName ); }
	}

	public class YieldInstruction { }

	// A running coroutine: a stack of IEnumerators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string name;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;		// null (next frame), WaitForSeconds, WaitForEndOfFrame or Coroutine
		internal int frame;			// the frame of the yield
		internal bool yieldedAtEnd;	// yielded during the end-of-frame pass
		internal double until;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds( float seconds ) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
