/*
 * Keeps the bird loop on the first pooled source playing while Environment's bird volume is
 * positive, scaling its volume each frame, and stops it at zero.
 */
using System;
using System.CodeDom.Compiler;
using UnityEngine;

public class BirdSound : SoundCollection
{
	private void Update()
	{
		if (Environment.Instance.birdVolume > 0f)
		{
			if (!this.audioSourcePool[0].isPlaying)
			{
				this.Play();
			}
			this.audioSourcePool[0].volume = this.volume * Environment.Instance.birdVolume;
			return;
		}
		if (this.audioSourcePool[0].isPlaying)
		{
			this.Stop();
		}
	}
}
