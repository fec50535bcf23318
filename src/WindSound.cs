/*
 * A wind layer that skips its first frame, waits for delay, fades in over fadeTime, and then sets
 * volume, position and pitch each frame. The values come from the environment's gust and detail
 * wind fields, sampled on either side of the origin. The sample point slides with the camera
 * root's height, and vertical camera velocity scales the intensity. The sound starts when the
 * computed volume is positive and stops otherwise.
 */
using UnityEngine;

public class WindSound : SoundCollection
{
    public Vector3 windSampleOffset;

    public float gustWindStrength;
    public float detailWindStrength;

    public float fadeTime;

    public float cameraMovementIntensityModifier;
    public float cameraMovementSpeedModifier;

    private float timePlayed;

    public override void Play()
    {
        // Play resets the timer, so each restart after silence waits for delay and fades in again.
        timePlayed = 0;
        base.Play();
    }

    bool firstFrame = true;

    void Update()
    {
        if (firstFrame)
        {
            firstFrame = false;
            return;
        }

        // fade in over an amount of time after delaying for delay
        timePlayed += Time.unscaledDeltaTime;
        // The source is held silent during the delay.
        if (timePlayed < delay)
        {
            audioSourcePool[0].volume = 0;
            return;
        }

        float fade = 1;
        if (timePlayed < fadeTime + delay)
        {
            // With delay 1 and fadeTime 2, fade is 0.5 after 2 s of play.
            fade = (timePlayed - delay) / fadeTime;
        }

        Vector3 samplePosOffset = new Vector3(0, 0, Mathf.Abs(HexFallsCamera.Instance.rootTransform.position.y) * cameraMovementSpeedModifier);

        // calculate wind intensity from wind height-map
        // more wind intensity = higher volume, higher speed
        // we're returning wind strengths as negative values, so just add their signed values to 1
        var val = Environment.Instance.gustWind.sample(windSampleOffset + samplePosOffset, gustWindStrength, false);
        float a1 = val.x + Environment.Instance.detailWind.sample(windSampleOffset + samplePosOffset, detailWindStrength, false).x;

        val = Environment.Instance.gustWind.sample(-windSampleOffset + samplePosOffset, gustWindStrength, false);
        float a2 = val.x + Environment.Instance.detailWind.sample(-windSampleOffset + samplePosOffset, detailWindStrength, false).x;
        float highest = gustWindStrength + detailWindStrength;

        // x1 and x2 are the intensities at the positive and negative sample offsets.
        float x1 = 1 + a1 - highest;
        float x2 = 1 + a2 - highest;

        // add additional wind volume based on camera vertical velocity
        float yIntensity = 1 - cameraMovementIntensityModifier * HexFallsCamera.Instance.yVelocity;

        // While paused, the velocity term is dropped and intensity comes from the wind alone.
        if (LevelManager.Instance.paused)
            yIntensity = 1;

        x1 *= yIntensity;
        x2 *= yIntensity;

        // The louder side sets the volume.
        float intensity = Mathf.Max(x1, x2);

        float vol = intensity * volume * fade * Environment.Instance.windVolume;
        if (vol > 0)
        {
            if (!audioSourcePool[0].isPlaying)
                Play();

            audioSourcePool[0].volume = vol;
            // The sound leans toward the louder side: x1 0.6 and x2 0.4 place it at (1 - 0.667) =
            // 0.333 of windSampleOffset.
            transform.position = windSampleOffset * (x1 / intensity) - windSampleOffset * (x2 / intensity);
            // Pitch maps intensity 0 to 1 onto the variation range, unclamped, so intensity above
            // 1 goes past it.
            audioSourcePool[0].pitch = Mathf.LerpUnclamped(1 - pitchVariation, 1 + pitchVariation, intensity);
        }
        else
        {
            if (audioSourcePool[0].isPlaying)
                Stop();
        }
    }
}
