// Stand-in for NGUI (Tasharen Entertainment): NGUITools, the sound and camera helpers the game calls.
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume = 1f;

	static AudioSource soundSource;

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f); }

	/// <summary>Plays the clip once on a shared audio source; null when there is no clip or the sound is off.</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f) return null;
		if (soundSource == null)
			soundSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
		soundSource.PlayOneShot(clip, volume);
		return soundSource;
	}

	/// <summary>The first active, enabled camera whose culling mask holds the layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in Camera.allCameras)
			if ((cam.cullingMask & mask) != 0) return cam;
		return null;
	}
}
