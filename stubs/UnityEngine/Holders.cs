// Stand-in for the Unity engine (UnityEngine), not Unity itself: audio, particles, renderers, materials, textures and
// meshes as plain holders of their state (nothing is heard or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		float seconds;
		public float length { get { return seconds; } }
		AudioClip() { }

		public static AudioClip Create( string name, int lengthSamples, int channels, int frequency, bool stream )
		{
			return new AudioClip { name = name, seconds = (float)lengthSamples / frequency };
		}
	}

	// Plays over its clip's length in simulated time (or until stopped, when looping).
	public class AudioSource : Behaviour
	{
		bool playing;
		double startedAt, oneShotEnd;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying { get { return ( playing && clip != null && ( loop || Time.now < startedAt + clip.length ) ) || Time.now < oneShotEnd; } }
		public void Play() { playing = true; startedAt = Time.now; }
		public void Stop() { playing = false; oneShotEnd = 0; }
		public void PlayOneShot( AudioClip clip, float volumeScale = 1f ) { if( clip != null ) oneShotEnd = Math.Max( oneShotEnd, Time.now + clip.length ); }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		// The world box of the mesh beside it (a point at the position without one).
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return transform.WorldBox( filter != null && filter.mesh != null ? filter.mesh.bounds : new Bounds(), new Dictionary<Transform, Transform.Affine>() );
			}
		}

		// As in Unity, the first use of material gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if( sharedMaterial != null && !ReferenceEquals( sharedMaterial.owner, this ) )
					sharedMaterial = new Material( sharedMaterial ) { owner = this };
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];

		public void SetPosition( int index, Vector3 position )
		{
			if( index >= positions.Length ) Array.Resize( ref positions, index + 1 );
			positions[index] = position;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		internal Renderer owner;	// the renderer whose own copy this is

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }

		Material() { }
		public Material( Material source )
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>( source.floats );
		}

		public void SetFloat( string propertyName, float value ) { floats[propertyName] = value; }
		public float GetFloat( string propertyName ) { float v; return floats.TryGetValue( propertyName, out v ) ? v : 0f; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		protected Texture() { }
	}

	public class Texture2D : Texture
	{
		public Texture2D( int width, int height ) { this.width = width; this.height = height; }
	}

	public class Mesh : Object
	{
		Vector3[] points = new Vector3[0];

		public Vector3[] vertices { get { return points; } set { points = value ?? new Vector3[0]; bounds = Bounds.Around( points ); } }
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Bounds bounds { get; private set; }

		// Per vertex: the normalised sum of the normals of the triangles around it.
		public void RecalculateNormals()
		{
			var n = new Vector3[points.Length];
			for( int i = 0; i + 2 < triangles.Length; i += 3 )
			{
				int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
				Vector3 face = Vector3.Cross( points[b] - points[a], points[c] - points[a] );
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for( int i = 0; i < n.Length; i++ ) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
