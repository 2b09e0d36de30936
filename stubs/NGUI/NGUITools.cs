// Stand-in for NGUI's NGUITools helpers: the called ones, on the engine stand-in's objects.
using UnityEngine;

public static class NGUITools
{
	static AudioSource mSource;

	// Plays the clip once on NGUI's own audio source (made on first use) and returns that source.
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null)
			return null;
		if (mSource == null)
			mSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
		mSource.PlayOneShot(clip);
		return mSource;
	}
}
