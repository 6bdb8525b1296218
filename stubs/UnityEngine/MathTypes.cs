// Stand-in for the Unity engine (UnityEngine), not Unity itself: its math value types and Random, with real math.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Vector, rotation, colour, box and ray value types, plus Mathf and a Random built on
	/// System.Random. The math is computed in full, with tolerances that mostly follow Unity's,
	/// while Vector4 holds only its fields.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
		public static Vector3 one { get { return new Vector3( 1, 1, 1 ); } }
		public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
		public static Vector3 down { get { return new Vector3( 0, -1, 0 ); } }
		public static Vector3 forward { get { return new Vector3( 0, 0, 1 ); } }
		public static Vector3 right { get { return new Vector3( 1, 0, 0 ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }
		public Vector3 normalized { get { return Normalize( this ); } }

		public static Vector3 Normalize( Vector3 v )
		{
			float m = v.magnitude;
			return m > 1e-5f ? v / m : zero;
		}
		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
		public static float Angle( Vector3 from, Vector3 to ) { return (float)Math.Acos( Mathf.Clamp( Dot( from.normalized, to.normalized ), -1f, 1f ) ) * Mathf.Rad2Deg; }
		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator *( float d, Vector3 a ) { return a * d; }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 1e-10f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }

		public override bool Equals( object o ) { return o is Vector3 && this == (Vector3)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 ); }
	}

	public struct Vector4
	{
		public float x, y, z, w;
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

		public static Quaternion AngleAxis( float angle, Vector3 axis )
		{
			axis = axis.normalized;
			double h = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin( h );
			return new Quaternion( axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos( h ) );
		}

		// Unity's order: z first, then x, then y.
		public static Quaternion Euler( float x, float y, float z ) { return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward ); }
		public static Quaternion Euler( Vector3 e ) { return Euler( e.x, e.y, e.z ); }

		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2 * ( y * z - w * x );
				double ex, ey, ez;
				if( Math.Abs( m12 ) < 0.99999f )
				{
					ex = Math.Asin( -m12 );
					ey = Math.Atan2( 2 * ( x * z + w * y ), 1 - 2 * ( x * x + y * y ) );
					ez = Math.Atan2( 2 * ( x * y + w * z ), 1 - 2 * ( x * x + z * z ) );
				}
				else
				{
					ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
					ey = Math.Atan2( -2 * ( x * z - w * y ), 1 - 2 * ( y * y + z * z ) );
					ez = 0;
				}
				return new Vector3( Deg( ex ), Deg( ey ), Deg( ez ) );
			}
		}

		static float Deg( double rad )
		{
			double d = rad * Mathf.Rad2Deg % 360;
			return (float)( d < 0 ? d + 360 : d );
		}

		public static Quaternion LookRotation( Vector3 forward ) { return LookRotation( forward, Vector3.up ); }
		public static Quaternion LookRotation( Vector3 forward, Vector3 upwards )
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity here without a message, whereas Unity returns identity
			// and also logs that the look rotation viewing vector is zero.
			if( f == Vector3.zero ) return identity;
			Vector3 r = Vector3.Cross( upwards, f ).normalized;
			if( r == Vector3.zero ) r = Vector3.Cross( Math.Abs( f.y ) < 0.9f ? Vector3.up : Vector3.right, f ).normalized;
			Vector3 u = Vector3.Cross( f, r );
			// rotation matrix with columns r, u, f
			float trace = r.x + u.y + f.z;
			if( trace > 0 )
			{
				float s = (float)Math.Sqrt( trace + 1 ) * 2;
				return new Quaternion( ( u.z - f.y ) / s, ( f.x - r.z ) / s, ( r.y - u.x ) / s, s / 4 );
			}
			if( r.x > u.y && r.x > f.z )
			{
				float s = (float)Math.Sqrt( 1 + r.x - u.y - f.z ) * 2;
				return new Quaternion( s / 4, ( u.x + r.y ) / s, ( f.x + r.z ) / s, ( u.z - f.y ) / s );
			}
			if( u.y > f.z )
			{
				float s = (float)Math.Sqrt( 1 + u.y - r.x - f.z ) * 2;
				return new Quaternion( ( u.x + r.y ) / s, s / 4, ( f.y + u.z ) / s, ( f.x - r.z ) / s );
			}
			float t = (float)Math.Sqrt( 1 + f.z - r.x - u.y ) * 2;
			return new Quaternion( ( f.x + r.z ) / t, ( f.y + u.z ) / t, t / 4, ( r.y - u.x ) / t );
		}

		public static Quaternion Inverse( Quaternion q )
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n > 0 ? new Quaternion( -q.x / n, -q.y / n, -q.z / n, q.w / n ) : identity;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = 2 * Vector3.Cross( u, v );
			return v + q.w * t + Vector3.Cross( u, t );
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs( float f ) { return Math.Abs( f ); }
		public static int Abs( int i ) { return Math.Abs( i ); }
		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Tan( float f ) { return (float)Math.Tan( f ); }
		public static float Asin( float f ) { return (float)Math.Asin( f ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static int Min( int a, int b ) { return a < b ? a : b; }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		public static float Clamp( float v, float min, float max ) { return v < min ? min : v > max ? max : v; }
		public static float Pow( float f, float p ) { return (float)Math.Pow( f, p ); }
		public static int RoundToInt( float f ) { return (int)Math.Round( f, MidpointRounding.ToEven ); }
		public static float DeltaAngle( float current, float target )
		{
			float d = ( target - current ) % 360f;
			if( d < 0 ) d += 360f;
			return d > 180f ? d - 360f : d;
		}
		public static float Clamp01( float v ) { return Clamp( v, 0f, 1f ); }
		public static bool Approximately( float a, float b ) { return Math.Abs( b - a ) < Math.Max( 1e-6f * Math.Max( Math.Abs( a ), Math.Abs( b ) ), float.Epsilon * 8 ); }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color( float r, float g, float b ) : this( r, g, b, 1f ) { }

		public static Color white { get { return new Color( 1, 1, 1, 1 ); } }
	}

	public struct Bounds
	{
		public Vector3 center, size;

		public Bounds( Vector3 center, Vector3 size ) { this.center = center; this.size = size; }

		public Vector3 extents { get { return size * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate( Vector3 p )
		{
			Vector3 lo = min, hi = max;
			this = Around( new[] { lo, hi, p } );
		}

		// The box around a set of points.
		internal static Bounds Around( Vector3[] points )
		{
			if( points == null || points.Length == 0 ) return new Bounds();
			Vector3 lo = points[0], hi = points[0];
			foreach( Vector3 p in points )
			{
				lo = new Vector3( Math.Min( lo.x, p.x ), Math.Min( lo.y, p.y ), Math.Min( lo.z, p.z ) );
				hi = new Vector3( Math.Max( hi.x, p.x ), Math.Max( hi.y, p.y ), Math.Max( hi.z, p.z ) );
			}
			return new Bounds( ( lo + hi ) * 0.5f, hi - lo );
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		Vector3 dir;

		public Ray( Vector3 origin, Vector3 direction ) { this.origin = origin; dir = direction.normalized; }

		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public Vector3 GetPoint( float distance ) { return origin + dir * distance; }
	}

	public static class Random
	{
		static System.Random rng = new System.Random( Environment.TickCount );

		/// <summary>
		/// This stub reseeds System.Random, so a given seed yields a different sequence than
		/// Unity's generator would, and the seed cannot be read back here.
		/// </summary>
		public static int seed { set { rng = new System.Random( value ); } }

		// max is exclusive; a max below min gives a value in (max, min], as Unity does.
		public static int Range( int min, int max )
		{
			if( min == max ) return min;
			return max > min ? rng.Next( min, max ) : min - rng.Next( min - max );
		}

		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned in this stub, whereas Unity's
		/// float Range includes max.
		/// </summary>
		public static float Range( float min, float max ) { return min + (float)rng.NextDouble() * ( max - min ); }

		public static Vector3 insideUnitSphere
		{
			get
			{
				while( true )
				{
					Vector3 v = new Vector3( Range( -1f, 1f ), Range( -1f, 1f ), Range( -1f, 1f ) );
					if( v.sqrMagnitude <= 1f ) return v;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while( true )
				{
					Vector3 v = insideUnitSphere;
					if( v.sqrMagnitude > 1e-4f ) return v.normalized;
				}
			}
		}
	}
}
