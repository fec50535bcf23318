/*
 * Fades rain on the first pooled source toward volume times Environment's rain level, starting
 * from silence and stopping once faded out.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using UnityEngine;

public class RainSound : SoundCollection
{
	private void Update()
	{
		AudioSource audioSource = this.audioSourcePool[0];
		if (Environment.Instance.currentRainLevel > 0f)
		{
			if (!audioSource.isPlaying)
			{
				this.Play();
				audioSource.volume = 0f;
			}
			float targetVolume = this.volume * Environment.Instance.currentRainLevel;
			if (audioSource.volume < targetVolume)
			{
				// Rises by volume per fadeInTime seconds, capped at the target: with volume 1,
				// fadeInTime 1 and a 0.5 rain level, it reaches 0.5 in half a second. A source
				// above target is not lowered.
				audioSource.volume = Mathf.Min(targetVolume, audioSource.volume + this.volume * Time.unscaledDeltaTime / this.fadeInTime);
				return;
			}
		}
		else if (audioSource.isPlaying)
		{
			float fadedVolume = audioSource.volume - this.volume * Time.unscaledDeltaTime / this.fadeOutTime;
			// Stops playback instead of leaving a silent source running.
			if (fadedVolume <= 0f)
			{
				this.Stop();
				return;
			}
			audioSource.volume = fadedVolume;
		}
	}

	public float fadeInTime = 1f;

	public float fadeOutTime = 0.5f;
}
