/*
 * Keeps the game's clips and its two sources; the first AudioManager awoken becomes instance until
 * it is destroyed. Both play methods set the volume first, and PlayClipTo also replaces the
 * source's clip and loop.
 */
using UnityEngine;
using Holoville.HOTween;

public class AudioManager : MonoBehaviour {
	public static AudioManager instance;
	public AudioClip rain;
	public AudioClip wind;
	public AudioClip thunder;
	public AudioSource background;
	public AudioSource environment;

	void Awake() {
		if (!instance) instance = this;
	}

	public void PlayClipTo(AudioClip clip, AudioSource source, float volume, bool loop, bool fadeIn) {
		source.clip = clip;
		source.loop = loop;
		SetVolume(source, volume, fadeIn);
		source.Play();
	}

	public void PlayClipOneShotTo(AudioClip clip, AudioSource source, float volume, bool fadeIn) {
		SetVolume(source, volume, fadeIn);
		source.PlayOneShot(clip, 1f);
	}

	// With fadeIn the volume rises from 0.
	void SetVolume(AudioSource source, float volume, bool fadeIn) {
		if (fadeIn) {
			source.volume = 0;
			// The rise from 0 takes 2 seconds.
			HOTween.To(source, 2f, new TweenParms().Prop("volume", volume));
		} else {
			source.volume = volume;
		}
	}
}
