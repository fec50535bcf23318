/*
 * Pushes the scene's look to global shader properties every frame: scrolling cloud layers, tint
 * and burn colours with fade-in and fade-out, fog colours that drift between two pairs, and bloom.
 * While playing, it also drives a disabled Animator timeline from how far the camera root has
 * moved through the levels, picks song indices from level boundaries, and ramps rain particles up
 * or down by each level's weather. Other scripts read it through the static Instance. They sample
 * its shared Wind fields and call its burst helpers to emit rain splashes, petals and grass. Wind
 * is a Perlin noise field that Update moves along by its velocity.
 */
using UnityEngine;

/// <summary>
/// Update also runs in the editor, so the shader globals reach the scene view; the
/// Application.isPlaying block holds the parts that need LevelManager, the camera and the timeline.
/// </summary>
[ExecuteInEditMode]
public class Environment : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so if more than one instance exists, the last one to wake wins.
    /// </summary>
    public static Environment Instance;

    /// <summary>
    /// cloudVelocity scrolls the clouds by unscaled time; cloudWindAmount is the strength passed
    /// when sampling cloudWind for the extra cloud offset.
    /// </summary>
    public Vector2 cloudVelocity;
    public Texture2D cloudTexture;
    public float cloudWindAmount;
    public float cloudScale;

    public Vector2 backgroundCloudVelocity;
    public Texture2D backgroundCloudTexture;
    public float backgroundCloudScale;
    /// <summary>
    /// Multiplies the horizontal background-cloud shift caused by the camera root sitting above or
    /// below the current level's height.
    /// </summary>
    public float backgroundCloudParallax;

    Light directionalLight;

    /// <summary>
    /// Applied once in Start to the light found there.
    /// </summary>
    public int shadowResolution;

    public Wind gustWind;
    public Wind detailWind;
    public Wind detailWind2;
    public Wind cloudWind;

    public float exposure;
    public Color burnColorTop = Color.white;
    public Color burnColorBottom = Color.white;
    public Color tintColor = Color.white;

    public Texture2D fogTexture;

    public Color fogColorTop1;
    public Color fogColorTop2;

    public Color fogColorBottom1;
    public Color fogColorBottom2;

    /// <summary>
    /// Recomputed in linear space on every Update; GetFogColour blends between these last values.
    /// </summary>
    Color fogColorTop;
    Color fogColorBottom;

    /// <summary>
    /// Time is divided by this before sampling Perlin noise, so a larger period makes the fog
    /// colours drift more slowly.
    /// </summary>
    public float fogColorChangePeriod;

    public float fogStartDistance;
    public float fogDistance;

    public float fogStartHeight;
    public float fogHeight;

    public float distanceFogStartValue;
    public float distanceFogEndValue;

    public float heightFogStartValue;
    public float heightFogEndValue;

    /// <summary>
    /// 0 means no rain, 0.5 light rain and 1 heavy rain; the emission rate is this times
    /// rainParticleRate.
    /// </summary>
    public float currentRainLevel;
    public float rainParticleRate = 1000f;
    /// <summary>
    /// Ramp times are in seconds for a full 0-to-1 change, so rising from 0 to 0.5 at rainStartTime
    /// 3 takes 1.5 s. A rain weather waits rainStartWaitTime seconds before ramping up, and
    /// rainEndTime is the time for a full 1-to-0 fall.
    /// </summary>
    public float rainStartTime = 3f;
    public float rainStartWaitTime = 1.5f;
    public float rainEndTime = 3f;

    public float rainWindCoefficient;
    public IntRange rainSplashNumParticles = new IntRange(2,5);
    public IntRange petalBurstNumParticles = new IntRange(5,8);
    public IntRange grassNumParticles = new IntRange(5,8);

    [SerializeField]
    float backgroundIndex;
    /// <summary>
    /// Rounds up after subtracting 0.01, so values up to 0.01 past an integer still count as that
    /// integer: 2.005 gives 2, and 2.3 gives 3.
    /// </summary>
    public int BackgroundIndex => Mathf.CeilToInt(backgroundIndex - 0.01f);

    public ParticleSystem rain;
    public ParticleSystem rainSplash;
    public ParticleSystem petals;
    public ParticleSystem grass;
    public ParticleSystem grassSunny;
    /// <summary>
    /// Reset on clear weather and summed while a rain weather is active; rain only starts rising
    /// once it passes rainStartWaitTime.
    /// </summary>
    float rainTimeWaited = 0f;
    public Animator timeline;
    /// <summary>
    /// changeVelocity holds the SmoothDamp velocity between frames, and timelinePosition is in the
    /// same units as the mappedFloor value in Update.
    /// </summary>
    float changeVelocity;
    float timelinePosition;

    public Transform backgroundRoot;

    /// <summary>
    /// Read in order; the first entry greater than the current level index chooses song and
    /// earlySong.
    /// </summary>
    public int[] songChangeLevelIndices;
    public int song;
    public int earlySong;
    public float changeTime = 2f;
    public float padMix;
    public float windVolume;
    public float birdVolume;
    public float mainSongMix = 1f;

    /// <summary>
    /// startupFrames counts up to 2 and holds rain off for the first Update calls. t is the clock,
    /// in scaled seconds, for the fade-in and fade-out.
    /// </summary>
    int startupFrames = 0;
    float t = 0f;

    /// <summary>
    /// FadeOut sets these, and fadeTime stores the value of t at that moment.
    /// </summary>
    bool fadingOut;
    float fadeTime;

    [Range(0f, 4f)]
    public float bloomIntensity = 0.5f;

    void Awake() {
        Instance = this;
    }
    void Start() {
        // Takes whatever Light FindObjectOfType returns and uses it as the light for shadows and
        // cloud directions.
        directionalLight = FindObjectOfType<Light>();
        directionalLight.shadowCustomResolution = shadowResolution;
        // With the Animator disabled it never advances on its own; Update poses it each frame with
        // Play followed by Update(0).
        timeline.enabled = false;
    }
    Vector2 cloudPosition;
    Vector2 backgroundCloudPosition;
    void Update() {
        if (startupFrames >= 0)
            t += Time.deltaTime;

        // Local copies, so the fades change only this frame's shader values and never the
        // serialized colours.
        var tint = tintColor;
        var burnTop = burnColorTop;
        var burnBottom = burnColorBottom;

        // Unscaled time keeps the clouds drifting even when the time scale is zero.
        cloudPosition += cloudVelocity * Time.unscaledDeltaTime;
        backgroundCloudPosition += backgroundCloudVelocity * Time.unscaledDeltaTime;
        Vector2 cloudPos = cloudPosition;
        Vector2 backgroundCloudPos = backgroundCloudPosition;
        if (Application.isPlaying) {
            // Fade-in over the first 1.5 s of t. At t = 0.75, fade is 0.5, so the tint is halved
            // and each burn colour sits halfway from white. Alpha is forced back to 1.
            if (t < 1.5f) {
                float fade = Mathf.Clamp01(t / 1.5f);
                tint *= fade;
                tint.a = 1f;
                burnTop = Color.Lerp(Color.white, burnColorTop, fade);
                burnBottom = Color.Lerp(Color.white, burnColorBottom, fade);
            } else if (fadingOut) {
                // Leaving a level other than the last clears the flag, so the fade-out persists
                // only on the last level; this frame's fade is still applied.
                if (!LevelManager.Instance.onLastLevel)
                    fadingOut = false;
                // The square root makes the fade fast at first. 1.25 s after FadeOut, the clamped
                // value is 0.25 and its root is 0.5, so fade is 0.5. After 5 s, fade is 0: the
                // tint goes black and the burn goes white.
                float fade = Mathf.Sqrt(Mathf.Clamp01((t - fadeTime) / 5f));
                fade = 1f - fade;
                tint *= fade;
                tint.a = 1f;
                burnTop = Color.Lerp(Color.white, burnColorTop, fade);
                burnBottom = Color.Lerp(Color.white, burnColorBottom, fade);
            }

            int currentLevelIndex = LevelManager.Instance.currentLevelIndex;
            // Once the current level is complete, the next level counts as the desired one.
            int desiredLevelIndex = LevelManager.Instance.currentLevel.complete ? currentLevelIndex + 1 : currentLevelIndex;
            
            // With entries {5, 10}, current level 4 and level 4 complete, the desired level is 5:
            // song becomes 0 and earlySong becomes 1. If the current index is at or past every
            // entry, neither value changes.
            for (int i = 0; i < songChangeLevelIndices.Length; i++) {
                int changeIndex = songChangeLevelIndices[i];
                if (currentLevelIndex < changeIndex) {
                    song = i;
                    if (desiredLevelIndex < changeIndex) {
                        earlySong = i;
                        break;
                    } else {
                        earlySong = i + 1;
                        break;
                    }
                }
            }
            // The gap between the current level's height (index × transitionMoveDistance) and the
            // camera root's y; it is nonzero while the camera moves between levels.
            float backgroundHeight = LevelManager.Instance.currentLevelIndex * HexFallsCamera.transitionMoveDistance - HexFallsCamera.Instance.rootTransform.position.y;
            // The z component of Vector3.back in backgroundRoot's local space, used to scale the
            // cloud shifts by how the root is turned.
            float backgroundZ = (Quaternion.Inverse(backgroundRoot.rotation) * Vector3.back).z;
            backgroundCloudPos.x += backgroundZ * backgroundHeight * backgroundCloudParallax;
            // Foreground clouds shift only by whole levels, not by the camera's position between
            // them.
            cloudPos.x += LevelManager.Instance.currentLevelIndex * HexFallsCamera.transitionMoveDistance * backgroundZ;

            float timelineLength = timeline.GetCurrentAnimatorStateInfo(0).length;
            // For level index 6 and a camera root y of 0, mappedFloor is 6 / 60 = 0.1.
            float mappedFloor = (LevelManager.Instance.currentLevelIndex - HexFallsCamera.Instance.rootTransform.position.y / HexFallsCamera.transitionMoveDistance) / 60f;

            // Jumps larger than 1/60 snap at once instead of easing, as do level select and editor
            // mode; those snaps also make the rain change instantly.
            if (LevelSelect.Instance.showing || LevelManager.Instance.editorMode || Mathf.Abs(mappedFloor - timelinePosition) > 1f / 60f) {
                timelinePosition = mappedFloor;
                changeVelocity = 0f;
                UpdateRain(true);
            } else {
                // Otherwise the position eases toward the target over about changeTime seconds.
                timelinePosition = Mathf.SmoothDamp(timelinePosition, mappedFloor, ref changeVelocity, changeTime);
                UpdateRain(false);
            }
            // Play takes a normalized time, so the position is divided by the state's length;
            // Update(0) applies the pose in this same frame.
            timeline.Play("Environment", 0, timelinePosition / timelineLength);
            timeline.Update(0f);
        }

        // The cloud offset is sampled before the winds advance, so it uses last frame's wind
        // positions.
        Vector2 cloudOffset = cloudWind.sample(Vector3.zero, cloudWindAmount);
        gustWind.Update(Time.unscaledDeltaTime);
        detailWind.Update(Time.unscaledDeltaTime);
        detailWind2.Update(Time.unscaledDeltaTime);
        cloudWind.Update(Time.unscaledDeltaTime);

        Shader.SetGlobalVector("_CloudPosition", cloudPos + cloudOffset);
        Shader.SetGlobalTexture("_CloudTexture", cloudTexture);
        Shader.SetGlobalFloat("_CloudScale", cloudScale);
        Shader.SetGlobalVector("_BackgroundCloudPosition", backgroundCloudPos);
        Shader.SetGlobalTexture("_BackgroundCloudTexture", backgroundCloudTexture);
        Shader.SetGlobalFloat("_BackgroundCloudScale", backgroundCloudScale);
        // The cloud texture axes rotate with the light; each Vector2 is widened to a Vector3 with
        // z = 0 before the rotation.
        Shader.SetGlobalVector("_CloudUDirection", directionalLight.transform.rotation * Vector2.right);
        Shader.SetGlobalVector("_CloudVDirection", directionalLight.transform.rotation * Vector2.up);

        // Sent as white minus the colour, so a white burn colour means no burn; this is why the
        // fades move the burn toward white.
        Shader.SetGlobalColor("_BurnColorTop", (Color.white - burnTop).linear);
        Shader.SetGlobalColor("_BurnColorBottom", (Color.white - burnBottom).linear);
        // Sent as a vector in linear space, so exposure can push the components above 1.
        Shader.SetGlobalVector("_TintColor", tint.linear * exposure);
        Shader.SetGlobalFloat("_BloomIntensity", bloomIntensity);
        Shader.SetGlobalTexture("_FogTexture", fogTexture);

        // Rows 0 and 100 of the noise give the top and bottom colours separate drifts.
        float fogPerlinT = Mathf.PerlinNoise(Time.timeSinceLevelLoad / fogColorChangePeriod, 0f);
        float fogPerlinB = Mathf.PerlinNoise(Time.timeSinceLevelLoad / fogColorChangePeriod, 100);
        fogColorTop = Color.Lerp(fogColorTop1.linear, fogColorTop2.linear, fogPerlinT);
        fogColorBottom = Color.Lerp(fogColorBottom1.linear, fogColorBottom2.linear, fogPerlinB);
        Shader.SetGlobalColor("_FogColorTop", fogColorTop);
        Shader.SetGlobalColor("_FogColorBottom", fogColorBottom);

        Shader.SetGlobalFloat("_FogStartDistance", fogStartDistance);
        Shader.SetGlobalFloat("_FogDistance", fogDistance);

        Shader.SetGlobalFloat("_FogStartHeight", fogStartHeight);
        Shader.SetGlobalFloat("_FogHeight", fogHeight);

        Shader.SetGlobalFloat("_DistanceFogStartValue", distanceFogStartValue);
        Shader.SetGlobalFloat("_DistanceFogEndValue", distanceFogEndValue);

        Shader.SetGlobalFloat("_HeightFogStartValue", heightFogStartValue);
        Shader.SetGlobalFloat("_HeightFogEndValue", heightFogEndValue);

        // Stops at 2. UpdateRain needs a value above 1, so rain can switch on from the third
        // Update onward.
        if (startupFrames < 2)
            startupFrames++;
    }
    public void FadeIn() {
        // Restarting the clock replays the 1.5 s fade-in.
        t = 0f;
        fadingOut = false;
    }
    public void FadeOut() {
        // The fade-out branch is an else-if, so while t is still under 1.5 the fade-in takes
        // priority.
        fadingOut = true;
        fadeTime = t;
    }

    /// <summary>
    /// On the title screen, a heavy-rain level that follows a clear level shows the clear weather.
    /// Level select uses the selected level's data with the same rule and always switches
    /// instantly.
    /// </summary>
    void UpdateRain(bool instant) {
        LevelData currentLevelData = LevelManager.Instance.currentLevel.data;
        if (Title.Instance.show) {
            if (currentLevelData.weather == LevelData.Weather.HeavyRain) {
                LevelData previousLevelData = LevelManager.Instance.levels[LevelManager.Instance.currentLevelIndex - 1];
                if (previousLevelData.weather == LevelData.Weather.Clear)
                    currentLevelData = previousLevelData;
            }
        }
        if (LevelSelect.Instance.showing) {
            currentLevelData = LevelManager.Instance.levels[LevelSelect.Instance.selectedIndex];
            if (currentLevelData.weather == LevelData.Weather.HeavyRain) {
                LevelData previousLevelData = LevelManager.Instance.levels[LevelSelect.Instance.selectedIndex - 1];
                if (previousLevelData.weather == LevelData.Weather.Clear)
                    currentLevelData = previousLevelData;
            }
            instant = true;
        }
        // In clear weather the level falls at 1/rainEndTime per second, so 3 s takes it from 1 to
        // 0. Light rain rises to 0.5 after the wait, or falls back to 0.5 from above. Heavy rain
        // rises to 1.
        switch (currentLevelData.weather) {
            case LevelData.Weather.Clear: {
                // Resetting here means the next rain weather waits the full delay again.
                rainTimeWaited = 0f;
                if (currentRainLevel > 0f)
                    currentRainLevel = Mathf.Max(0f, currentRainLevel - Time.deltaTime / rainEndTime);
                if (instant)
                    currentRainLevel = 0f;
            }
            break;
            case LevelData.Weather.LightRain: {
                // The wait carries over from light to heavy rain, so moving between them ramps at
                // once.
                rainTimeWaited += Time.deltaTime;
                if (currentRainLevel < .5f && rainTimeWaited > rainStartWaitTime)
                    currentRainLevel = Mathf.Min(.5f, currentRainLevel + Time.deltaTime / rainStartTime);
                else if (currentRainLevel > .5f)
                    currentRainLevel = Mathf.Max(.5f, currentRainLevel - Time.deltaTime / rainEndTime);
                if (instant)
                    currentRainLevel = 0.5f;
            }
            break;
            case LevelData.Weather.HeavyRain: {
                rainTimeWaited += Time.deltaTime;
                if (currentRainLevel < 1f && rainTimeWaited > rainStartWaitTime)
                    currentRainLevel = Mathf.Min(1f, currentRainLevel + Time.deltaTime / rainStartTime);
                if (instant)
                    currentRainLevel = 1f;
            }
            break;
        }
        // && binds tighter than ||: the rain object stays active while any particles are alive, so
        // drops already falling finish after the rain stops.
        rain.gameObject.SetActive(startupFrames > 1 && currentRainLevel > 0f || rain.particleCount > 0);
        // An instant switch to no rain removes the drops still falling.
        if (instant && currentRainLevel == 0f && rain.particleCount > 0) {
            rain.Clear();
            rain.gameObject.SetActive(false);
        }
        var rainEmission = rain.emission;
        // At level 0.5 and the default rate of 1000, this gives 500 particles per second.
        rainEmission.rateOverTime = currentRainLevel * rainParticleRate;

        var rainForceOverLifetime = rain.forceOverLifetime;
        // The wind's x and y become sideways forces on the particle x and z axes.
        Vector2 rainWind = gustWind.sample(Vector3.zero) * rainWindCoefficient;
        rainForceOverLifetime.x = rainWind.x;
        rainForceOverLifetime.z = rainWind.y;
    }

    /// <summary>
    /// Projects the world point into the viewport, reads the fog texture's alpha at the matching
    /// pixel, and blends from the bottom to the top fog colour. A viewport point of (0.5, 0.25) on
    /// a 256×256 texture reads pixel (128, 64). The colours are stored linear, so the result is
    /// converted back to gamma; GetPixel needs a CPU-readable texture.
    /// </summary>
    public Color GetFogColour(Vector3 pos) {
        Vector3 viewCoords = HexFallsCamera.Instance.camera.WorldToViewportPoint(pos);
        int x = Mathf.RoundToInt(viewCoords.x * fogTexture.width);
        int y = Mathf.RoundToInt(viewCoords.y * fogTexture.height);
        float t = fogTexture.GetPixel(x, y).a;
        Color color = Color.Lerp(fogColorBottom, fogColorTop, t);
        return color.gamma;
    }

    public void MakeRainSplash(Vector3 pos) {
        // Moves the shape module's offset to the requested point before emitting, so each burst
        // starts where the caller asked.
        var shape = rainSplash.shape;
        shape.position = pos;

        rainSplash.Emit(rainSplashNumParticles.Random());
    }

    public void MakePetalBurst(Vector3 pos, Vector3 rotation, Color color1, Color color2) {
        var main = petals.main;
        // Each particle gets a random colour between the two given colours. This setting, like the
        // shape offset, stays on the shared system for later bursts.
        main.startColor = new ParticleSystem.MinMaxGradient(color1, color2);

        var shape = petals.shape;
        shape.position = pos;

        petals.Emit(petalBurstNumParticles.Random());
    }

    public void MakeGrassBurst(Vector3 pos, bool sunny, Color color, bool extraSpeed) {
        // Chooses the sunny or the normal system. The colour, offset and velocity-over-lifetime
        // switch set here persist on that system until the next call.
        ParticleSystem burst = sunny ? grassSunny : grass;

        var main = burst.main;
        main.startColor = color;

        var shape = burst.shape;
        shape.position = pos;

        var velocity = burst.velocityOverLifetime;
        velocity.enabled = extraSpeed;

        burst.Emit(grassNumParticles.Random());
    }
}




[System.Serializable]
public class Wind {
    public Vector2 velocity;

    public bool gustMultiply;
    public float gustScale;
    public float gustOffset;

    public float sampleOffset;
    public float scale;
    public float intensity;
    public int octaves;
    public float octaveIntensity;

    Vector2 position;

    /// <summary>
    /// Moves the whole field by velocity × dt, so every sample point sees the noise drift past.
    /// </summary>
    public void Update(float dt) {
        position += velocity * dt;
    }
    Vector2 sampleUnscaled(Vector3 pos, bool overrideGust = false) {
        // Samples the XZ plane of pos, shifted by the field's position. The gust comes from
        // another area of the noise (x − 10000) at gustScale, plus gustOffset, floored at 0. Each
        // octave divides the sample point by s, and s halves each time: with scale 4, the point
        // becomes pos/4, pos/8, pos/8, pos/4. The offsets 10000 × o and +5000 keep the octaves and
        // the x and y lanes apart. Amplitude starts at the gust (or 1) and is multiplied by
        // octaveIntensity each octave. With 0 octaves the result is zero.
        Vector2 samplePosition = new Vector2(pos.x, pos.z) + position;
        Vector2 gustSamplePosition = samplePosition / gustScale;
        float gust = Mathf.PerlinNoise(gustSamplePosition.x - 10000, gustSamplePosition.y);
        gust = Mathf.Max(0f, gust + gustOffset);
        float x = 0f;
        float y = 0f;
        float s = scale;
        float amplitude = gustMultiply && !overrideGust ? gust : 1f;
        for (int o = 0; o < octaves; o++) {
            samplePosition /= s;
            x += amplitude * Mathf.PerlinNoise(samplePosition.x + (10000 * o) + sampleOffset, samplePosition.y);
            y += amplitude * Mathf.PerlinNoise(samplePosition.x + (10000 * o) + 5000 + sampleOffset, samplePosition.y);
            s *= 0.5f;
            amplitude *= octaveIntensity;
        }
        return new Vector2(x, y);
    }
    public Vector2 sample(Vector3 pos) {
        // Uses the field's own intensity.
        return sampleUnscaled(pos) * intensity;
    }
    /// <summary>
    /// The intensity given here replaces the field's own, and overrideGust keeps the gust from
    /// scaling the octaves.
    /// </summary>
    public Vector2 sample(Vector3 pos, float intensity, bool overrideGust = false) {
        return sampleUnscaled(pos, overrideGust) * intensity;
    }
}
