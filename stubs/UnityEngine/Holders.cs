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

	// Plays over its clip's length in simulated time.
	public class AudioSource : Behaviour
	{
		bool playing;
		double startedAt, oneShotEnd;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;

		public bool isPlaying { get { return ( playing && clip != null && Time.now < startedAt + clip.length ) || Time.now < oneShotEnd; } }
		public void Play() { playing = true; startedAt = Time.now; }
		public void Stop() { playing = false; oneShotEnd = 0; }
		public void PlayOneShot( AudioClip clip, float volumeScale = 1f ) { if( clip != null ) oneShotEnd = Math.Max( oneShotEnd, Time.now + clip.length ); }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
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
		internal Renderer owner;	// the renderer whose own copy this is

		Material() { }
		public Material( Material source )
		{
			name = source.name;
		}

		public void SetFloat( string propertyName, float value ) { }
	}

	public class Texture : Object
	{
		protected Texture() { }
	}

	public class Texture2D : Texture
	{
		public Texture2D( int width, int height ) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { set { bounds = Bounds.Around( value ); } }
		public int[] triangles { get; set; }
		public Bounds bounds { get; private set; }

		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
