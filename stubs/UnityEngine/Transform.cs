// Stand-in for the Unity engine (UnityEngine), not Unity itself: Transform, position/rotation/scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent( value, true ); } }

		public void SetParent( Transform newParent, bool worldPositionStays = true )
		{
			if( newParent == parentTransform ) return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			if( parentTransform != null ) parentTransform.children.Remove( this );
			parentTransform = newParent;
			if( newParent != null ) newParent.children.Add( this );
			if( worldPositionStays )
			{
				position = p;
				rotation = r;
				Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
				localScale = new Vector3( Div( s.x, ps.x ), Div( s.y, ps.y ), Div( s.z, ps.z ) );
			}
			FrameLoop.SyncTree( gameObject );
		}

		static float Div( float a, float b ) { return b == 0 ? 0 : a / b; }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint( localPosition ); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse( parentTransform.rotation ) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler( value ); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler( value ); } }
		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale( parentTransform.lossyScale, localScale ); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint( Vector3 p )
		{
			p = localRotation * Vector3.Scale( localScale, p ) + localPosition;
			return parentTransform == null ? p : parentTransform.TransformPoint( p );
		}

		public Vector3 InverseTransformPoint( Vector3 p )
		{
			if( parentTransform != null ) p = parentTransform.InverseTransformPoint( p );
			p = Quaternion.Inverse( localRotation ) * ( p - localPosition );
			return new Vector3( Div( p.x, localScale.x ), Div( p.y, localScale.y ), Div( p.z, localScale.z ) );
		}

		public void LookAt( Transform target, Vector3 worldUp ) { LookAt( target.position, worldUp ); }
		public void LookAt( Vector3 worldPosition ) { LookAt( worldPosition, Vector3.up ); }
		public void LookAt( Vector3 worldPosition, Vector3 worldUp )
		{
			Vector3 d = worldPosition - position;
			if( d != Vector3.zero ) rotation = Quaternion.LookRotation( d, worldUp );
		}

		// The map from local to world space: world = x * p.x + y * p.y + z * p.z + t.
		internal struct Affine
		{
			public Vector3 x, y, z, t;
			public Vector3 Vector( Vector3 p ) { return x * p.x + y * p.y + z * p.z; }
			public Vector3 Point( Vector3 p ) { return Vector( p ) + t; }
		}

		// Memoised for the transforms of one pass (nothing moves during it).
		internal Affine ToWorld( Dictionary<Transform, Affine> memo )
		{
			Affine m;
			if( memo.TryGetValue( this, out m ) ) return m;
			Quaternion r = localRotation;
			Vector3 s = localScale;
			m = new Affine { x = r * new Vector3( s.x, 0, 0 ), y = r * new Vector3( 0, s.y, 0 ), z = r * new Vector3( 0, 0, s.z ), t = localPosition };
			if( parentTransform != null )
			{
				Affine p = parentTransform.ToWorld( memo );
				m = new Affine { x = p.Vector( m.x ), y = p.Vector( m.y ), z = p.Vector( m.z ), t = p.Point( m.t ) };
			}
			memo[this] = m;
			return m;
		}

		// The world box around a box of this transform's space.
		internal Bounds WorldBox( Bounds local, Dictionary<Transform, Affine> memo )
		{
			Affine m = ToWorld( memo );
			Vector3 e = local.extents;
			Vector3 h = Abs( m.x ) * e.x + Abs( m.y ) * e.y + Abs( m.z ) * e.z;
			return new Bounds( m.Point( local.center ), h * 2 );
		}

		static Vector3 Abs( Vector3 v ) { return new Vector3( System.Math.Abs( v.x ), System.Math.Abs( v.y ), System.Math.Abs( v.z ) ); }

		public int childCount { get { return children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException in this stub,
		/// whereas Unity throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild( int index ) { return children[index]; }

		// A path of child names, "a/b"; inactive children are found too.
		public Transform Find( string name )
		{
			Transform t = this;
			foreach( string part in name.Split( '/' ) )
			{
				Transform next = null;
				foreach( Transform c in t.children ) if( c.gameObject.name == part ) { next = c; break; }
				if( next == null ) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild( string name ) { return Find( name ); }

		/// <summary>
		/// This stub walks a copy of the children taken when the loop starts, so reparenting
		/// children inside a foreach does not change which children the loop visits. Unity's
		/// enumerator instead reads the live child list by index at each step.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
