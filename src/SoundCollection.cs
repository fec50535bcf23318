/*
 * Owns a fixed pool of AudioSource children created in Awake and plays clips through them in
 * round-robin order. Clips play in list order and are reshuffled each time the list wraps. Each
 * play applies random volume and pitch variation plus a semitone shift. Playback is scheduled on
 * the DSP clock, delayed, or immediate.
 */
using UnityEngine.Audio;
using System;
using UnityEngine;

public class SoundCollection : MonoBehaviour
{
    public AudioClip[] clips;

    [NonSerialized]
    public AudioSource[] audioSourcePool;
    public AudioMixerGroup audioGroup;
    public float volume = 1f;
    public int poolSize = 1;

    public float spatialBlend;
    public float pitchVariation;
    public float volumeVariation;
    public float delay;
    public int semitoneAdjust;

    /// <summary>
    /// The twelfth root of two, one equal-tempered semitone as a pitch ratio.
    /// </summary>
    private const float semitoneRatio = 1.0594629833651f;

    public bool loop = false;
    public bool dontInterrupt = false;

    private int currentClipIndex;
    private int currentSourceIndex;

    private const float fixedDelay = 1f / 30f;

    void Awake()
    {
        // poolSize must be at least 1, since Play and Stop index into the pool.
        audioSourcePool = new AudioSource[poolSize];
        for (int i = 0; i < poolSize; i++)
        {
            GameObject go = new GameObject("AudioSource");
            go.transform.parent = transform;
            AudioSource source = go.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = audioGroup;
            source.loop = loop;
            source.spatialBlend = spatialBlend;
            // Distance attenuation begins only beyond 1000 units.
            source.minDistance = 1000;
            source.dopplerLevel = 0;
            source.spread = 30;
            source.playOnAwake = false;

            audioSourcePool[i] = source;
        }
        if (clips.Length > 1)
            MathUtils.Shuffle(clips);
    }

    public virtual void Play()
    {
        Play(Vector3.zero, 1, false, 0);
    }

    public void Play(Vector3 position, float volumeScale = 1, bool scheduled = false, double scheduledTime = 0)
    {
        // dontInterrupt checks only the first source.
        if (dontInterrupt && audioSourcePool[0].isPlaying)
            return;

        // Variation only lowers volume: with volumeVariation 0.2 the scale is multiplied by a
        // random value from 0.8 to 1.
        volumeScale *= UnityEngine.Random.Range(1 - volumeVariation, 1f);
        AudioClip clip = clips[currentClipIndex];
        if (clips.Length > 1)
        {
            currentClipIndex++;
            if (currentClipIndex >= clips.Length)
            {
                currentClipIndex = 0;
                // When the index wraps, the list is reordered with MathUtils.SpecialShuffle before
                // the next cycle.
                MathUtils.SpecialShuffle(clips);
            }

        }

        float pitch = UnityEngine.Random.Range(1 - pitchVariation, 1 + pitchVariation);
        // A semitoneAdjust of 12 doubles the pitch and -12 halves it.
        pitch *= Mathf.Pow(semitoneRatio, semitoneAdjust);

        AudioSource source = audioSourcePool[currentSourceIndex];
        // Sources rotate, so the pool size caps overlapping plays; a new play reuses the next
        // source in turn.
        currentSourceIndex = (currentSourceIndex + 1) % audioSourcePool.Length;

        source.transform.position = position;
        source.clip = clip;
        source.volume = volume * volumeScale;
        source.pitch = pitch;
        // A scheduled play ignores delay, so callers include it in scheduledTime, as Song does.
        if (scheduled)
        {
            source.PlayScheduled(scheduledTime);
        }
        else if (delay > 0)
        {
            source.PlayDelayed(delay);
        }
        else source.Play();

    }

    public void Stop()
    {
        // Stops the source that the next Play will use; with a pool of one, that is the source
        // just played.
        audioSourcePool[currentSourceIndex].Stop();
    }
}
