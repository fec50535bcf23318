/*
 * Plays a level's music with an optional pad layer started on the same DSP time, and plays
 * flourishes on demand, optionally snapped to the song's beat grid. UpdatePadMix sets the main and
 * pad volumes from the environment's mix values and applies the fade factor during a fade-out.
 * FadeOut lowers that factor over 1.5 s of unscaled time, then stops the layers. A Play request
 * made during the fade is remembered and run when it ends. Flourish fading is separate and only
 * changes pool volumes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Song : MonoBehaviour
{
    private const float fadeTime = 1.5f;

    public SoundCollection music;
    public SoundCollection pad;
    public SoundCollection flourish;
    public SoundCollection flourish2;
    public SoundCollection endingFlourish;
    public SoundCollection pulse;

    private bool fadingOut;
    private bool wantsPlay;

    public bool syncFlourishesToBeat = false;
    public double averageFlourishDelay = 0.5f;
    public double bpm = 90;

    private double syncedDspTime;

    private float currentMainSongVolume = 1f;
    private float currentPadVolume;

    private float fade = 1f;

    public void Play()
    {
        if (music == null)
            return;

        // Play during a fade-out is deferred; fadeOut_cr calls Play again when the fade finishes.
        if (fadingOut)
            wantsPlay = true;
        else
        {
            // Music and pad share one DSP start time so they stay aligned, and that time is the
            // origin for beat-synced flourishes.
            syncedDspTime = AudioSettings.dspTime + music.delay;
            music.Play(Vector3.zero, 1, true, syncedDspTime);

            // The pad starts silent; UpdatePadMix raises it to the environment's pad mix.
            if (pad != null)
                pad.Play(Vector3.zero, 0, false, syncedDspTime);

            wantsPlay = false;
        }
    }

    public bool IsPlaying()
    {
        return music.audioSourcePool[0].isPlaying;
    }

    public void FadeOut()
    {
        if (music == null)
            return;

        StartCoroutine(fadeOut_cr());
    }

    public void FadeOutFlourishes()
    {
        if (flourish == null)
            return;

        StartCoroutine(fadeOutFlourishes_cr());
    }

    public void PlayFlourish(Vector3 pos)
    {
        if (flourish == null)
            return;

        if (syncFlourishesToBeat)
        {
            double delaySinceStart = AudioSettings.dspTime - syncedDspTime;
            // The target is averageFlourishDelay from now, measured from the song start, and
            // rounded to the nearest beat. At 90 bpm a beat is 0.667 s, so a 10.2 s target rounds
            // to beat 15 at 10.0 s, plus flourish.delay.
            double delay = delaySinceStart + averageFlourishDelay;
            double beatInterval = 60.0 / bpm;
            // correct jitter from sample delay rounding
            double noJitterDelay = ((int)(delay / beatInterval + 0.5) * beatInterval) + flourish.delay;
            if (noJitterDelay < delaySinceStart)
                noJitterDelay += beatInterval;// skip to the next beat if we've already passed the target time.

            flourish.Play(pos, 1, true, syncedDspTime + noJitterDelay);

            // The ending flourish plays only on the level at index Count - 2, once that level is
            // complete.
            if (endingFlourish != null && LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 2 && LevelManager.Instance.currentLevel.complete)
                endingFlourish.Play(pos, 1, true, syncedDspTime + noJitterDelay);

            // The second flourish is scaled by pad mix and skipped when pad mix is zero.
            if (flourish2 != null && Environment.Instance.padMix > 0)
            {
                flourish2.Play(pos, Environment.Instance.padMix, true, syncedDspTime + noJitterDelay);
            }
        }
        else
        {
            flourish.Play(pos, 1);

            if (endingFlourish != null && LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 2 && LevelManager.Instance.currentLevel.complete)
                endingFlourish.Play(pos, 1);

            if (flourish2 != null && Environment.Instance.padMix > 0)
            {
                flourish2.Play(pos, Environment.Instance.padMix);
            }
        }
    }

    public void UpdatePadMix()
    {
        // While paused, the last applied volumes are kept.
        if (LevelManager.Instance.paused)
            return;

        // Only the first pooled source of each layer is checked and set.
        if (pad != null && pad.audioSourcePool[0].isPlaying)
        {
            currentMainSongVolume = Environment.Instance.mainSongMix;
            currentPadVolume = Environment.Instance.padMix;

            // During a fade-out the mix is scaled by the fade factor, so these updates don't undo
            // the fade.
            if (fadingOut)
            {
                currentMainSongVolume *= fade;
                currentPadVolume *= fade;
            }

            music.audioSourcePool[0].volume = music.volume * currentMainSongVolume;
            pad.audioSourcePool[0].volume = pad.volume * currentPadVolume;
        }
    }

    System.Collections.IEnumerator fadeOut_cr()
    {
        fade = 1;
        fadingOut = true;
        while (fade > 0)
        {
            // Unscaled time keeps the fade running while the game is paused or slowed.
            fade -= Time.unscaledDeltaTime / fadeTime;

            // Without a pad the coroutine fades the music itself; with a pad the fade is applied
            // only through UpdatePadMix.
            if (pad == null)
                music.audioSourcePool[0].volume = music.volume * fade;

            yield return null;
        }

        music.Stop();

        if (pad != null)
            pad.Stop();

        fadingOut = false;

        if (wantsPlay)
            Play();
    }

    System.Collections.IEnumerator fadeOutFlourishes_cr()
    {
        // A local fade, separate from the field, so flourish fading runs independently of the
        // music fade.
        float fade = 1;
        while (fade > 0)
        {
            fade -= Time.unscaledDeltaTime / fadeTime;

            for (int i = 0; i < flourish.audioSourcePool.Length; i++)
                flourish.audioSourcePool[i].volume = flourish.volume * fade;

            if (flourish2 != null)
            {
                for (int i = 0; i < flourish2.audioSourcePool.Length; i++)
                    flourish2.audioSourcePool[i].volume = flourish2.volume * Environment.Instance.padMix * fade;
            }

            if (endingFlourish != null)
            {
                // Only the first ending-flourish source is faded.
                endingFlourish.audioSourcePool[0].volume = endingFlourish.volume * fade;
            }

            yield return null;
        }
    }
}
