// The environment and the sound: Environment with its winds, particle systems, timeline and
// backgrounds, the clouds, scrolling backgrounds, parallax doodad and leaves; the AudioManager with
// its mixer, effects and songs, and the water, wind, rain and bird sounds.
using UnityEngine;
using UnityEngine.Audio;

public partial class SceneBuilder
{
    /// <summary>
    /// These four mixer groups are created in BuildSound and passed to every sound collection it
    /// makes.
    /// </summary>
    public AudioMixerGroup soundEffectGroup, musicGroup, flourishGroup, premasteredGroup;
    public WaterSound waterSound;
    public WindSound windSound;
    public RainSound rainSound;
    public BirdSound birdSound;

    /// <summary>Length of each placeholder song and its pad.</summary>
    public const float SongLength = 30f;
    /// <summary>Length of every other placeholder clip.</summary>
    public const float SoundLength = 1f;

    /// <summary>
    /// Fills Environment with simple tuning values, builds its child systems and sprites, and then
    /// builds the sound last.
    /// </summary>
    partial void BuildEnvironment()
    {
        var root = Root("Environment");
        environment = Add<Environment>(root);

        environment.cloudTexture = Tex("Clouds");
        environment.cloudScale = 1f;
        environment.backgroundCloudTexture = Tex("Background Clouds");
        environment.backgroundCloudScale = 1f;
        // The gust and cloud winds are plain, while both detail winds have gustMultiply set.
        environment.gustWind = NewWind(false);
        environment.detailWind = NewWind(true);
        environment.detailWind2 = NewWind(true);
        environment.cloudWind = NewWind(false);
        environment.exposure = 1f;
        environment.fogTexture = Tex("Fog");
        // The fog runs from white and gray at the top to gray and black at the bottom.
        environment.fogColorTop1 = Color.white;
        environment.fogColorTop2 = Color.gray;
        environment.fogColorBottom1 = Color.gray;
        environment.fogColorBottom2 = Color.black;
        environment.fogColorChangePeriod = 1f;
        environment.fogDistance = 1f;
        environment.fogHeight = 1f;
        environment.distanceFogEndValue = 1f;
        environment.heightFogEndValue = 1f;
        environment.rainWindCoefficient = 1f;
        environment.padMix = 1f;
        environment.windVolume = 1f;
        environment.birdVolume = 1f;

        // Rain comes and goes with the weather: its GameObject wakes when it starts.
        var rain = Child(root, "Rain");
        rain.SetActive(false);
        environment.rain = Add<ParticleSystem>(rain);
        // The emission module is a view onto the system, so changes made through this copy reach
        // the rain system; a rate of zero means nothing is emitted over time even once the object
        // is active.
        var rainEmission = environment.rain.emission;
        rainEmission.rateOverTime = 0f;
        environment.rainSplash = BurstParticles(root, "Rain Splash");
        environment.petals = BurstParticles(root, "Petals");
        environment.grass = BurstParticles(root, "Grass");
        environment.grassSunny = BurstParticles(root, "Grass Sunny");

        // Environment poses the timeline by hand: one clip spanning the whole fall. The stand-in
        // Animator has no curves, so the pose changes nothing: backgroundIndex, padMix, mainSongMix,
        // windVolume and birdVolume keep the values set here.
        var timeline = new RuntimeAnimatorController { name = "Environment Timeline" };
        timeline.AddState("Environment", 1f);
        environment.timeline = Add<Animator>(root);
        environment.timeline.runtimeAnimatorController = timeline;

        var backgrounds = Child(root, "Backgrounds");
        environment.backgroundRoot = backgrounds.transform;
        var backgroundManager = Add<BackgroundManager>(backgrounds);
        // There are two backgrounds, each with a sprite and a parallax of 0.5, stored in child
        // order.
        backgroundManager.backgrounds = new Transform[2];
        for (int i = 0; i < backgroundManager.backgrounds.Length; i++)
        {
            var background = Child(backgrounds, "Background " + i);
            Add<SpriteRenderer>(background);
            Add<ScrollingBackground>(background).parallax = 0.5f;
            backgroundManager.backgrounds[i] = background.transform;
        }

        var clouds = Child(root, "Clouds");
        for (int i = 0; i < 2; i++)
        {
            // Cloud is passed to Scroll, so it is a ScrollingSprite and gets the same range, speed
            // and parallax as the haze.
            var cloud = Add<Cloud>(Child(clouds, "Cloud " + i));
            cloud.spriteRenderer = Add<SpriteRenderer>(cloud.gameObject);
            Scroll(cloud);
        }
        var haze = Add<ScrollingSprite>(Child(root, "Haze"));
        Add<SpriteRenderer>(haze.gameObject);
        Scroll(haze);

        Add<DoodadParallax>(Child(root, "Parallax Doodad"));

        var leaves = Add<Leaves>(Child(root, "Leaves"));
        // Every leaf range is zero, from zero to zero.
        leaves.heightRange = new FloatRange(0f, 0f);
        leaves.generationDistance = new FloatRange(0f, 0f);
        leaves.clusterSize = new IntRange(0, 0);
        leaves.clusterDistance = new FloatRange(0f, 0f);
        leaves.size = new FloatRange(0f, 0f);
        leaves.squish = new FloatRange(0f, 0f);
        leaves.postSquish = new FloatRange(0f, 0f);
        leaves.leavesMesh = Add<MeshFilter>(leaves.gameObject);
        // The leaf meshes start empty and are given new Mesh objects with no geometry.
        leaves.leavesMesh.sharedMesh = new Mesh { name = "Leaves" };
        leaves.meshRenderer = Add<MeshRenderer>(leaves.gameObject);
        leaves.meshRenderer.sharedMaterial = Mat("Leaves");
        leaves.leafMesh = new Mesh { name = "Leaf" };

        // Called only at the end, after the whole environment is built.
        BuildSound();
    }

    /// <summary>One octave of unit noise drifting along x; the detail winds scale by the gusts.</summary>
    static Wind NewWind(bool gustMultiply)
    {
        // Each wind drifts along +x at unit speed with unit scale and intensity and a single
        // octave; only gustMultiply differs between callers.
        return new Wind
        {
            velocity = new Vector2(1f, 0f),
            gustMultiply = gustMultiply,
            gustScale = 1f,
            scale = 1f,
            intensity = 1f,
            octaves = 1,
            octaveIntensity = 1f
        };
    }

    /// <summary>A system that only emits what the code asks for.</summary>
    ParticleSystem BurstParticles(GameObject parent, string name)
    {
        var particles = Child<ParticleSystem>(parent, name);
        var emission = particles.emission;
        // Same view rule as the rain: disabling emission through the copy turns off timed emission
        // on the system itself.
        emission.enabled = false;
        return particles;
    }

    static void Scroll(ScrollingSprite sprite)
    {
        // Every scrolling sprite shares a range from -10 to 10 on x, a velocity of 1 and a
        // parallax of 0.5.
        sprite.minX = -10f;
        sprite.maxX = 10f;
        sprite.velocity = 1f;
        sprite.parallax = 0.5f;
    }

    void BuildSound()
    {
        // The mixer asset's exposed volumes, at their own level until the settings change them.
        mixer = new AudioMixer { name = "Mixer" };
        // All four exposed volumes start at 0, and the names must match the parameters the
        // settings change.
        mixer.SetFloat("SoundEffectVolume", 0f);
        mixer.SetFloat("MusicVolume", 0f);
        mixer.SetFloat("FlourishVolume", 0f);
        mixer.SetFloat("PremasteredVolume", 0f);
        soundEffectGroup = new AudioMixerGroup { name = "SoundEffects" };
        musicGroup = new AudioMixerGroup { name = "Music" };
        flourishGroup = new AudioMixerGroup { name = "Flourish" };
        premasteredGroup = new AudioMixerGroup { name = "Premastered" };

        var root = Root("Audio");
        audioManager = Add<AudioManager>(root);
        audioManager.mixer = mixer;
        // Each effect is a one-second, single-clip, non-looping collection on the sound effects
        // group.
        audioManager.puddleSound = Sound<SoundCollection>(root, "Puddle", soundEffectGroup);
        audioManager.rockPuddleSound = Sound<SoundCollection>(root, "Rock Puddle", soundEffectGroup);
        audioManager.rockSound = Sound<SoundCollection>(root, "Rock", soundEffectGroup);
        audioManager.dirtSound = Sound<SoundCollection>(root, "Dirt", soundEffectGroup);
        audioManager.mossGrowSound = Sound<SoundCollection>(root, "Moss Grow", soundEffectGroup);
        audioManager.flowerGrowSound = Sound<SoundCollection>(root, "Flower Grow", soundEffectGroup);
        audioManager.flowerBloomSound = Sound<SoundCollection>(root, "Flower Bloom", soundEffectGroup);
        audioManager.flowerDieSound = Sound<SoundCollection>(root, "Flower Die", soundEffectGroup);
        audioManager.bigMossGrowSound = Sound<SoundCollection>(root, "Big Moss Grow", soundEffectGroup);
        audioManager.levelTransitionSound = Sound<SoundCollection>(root, "Level Transition", soundEffectGroup);
        audioManager.undoSound = Sound<SoundCollection>(root, "Undo", soundEffectGroup);

        // One song per band of songChangeLevelIndices; the second syncs its flourishes to the beat.
        audioManager.songs = new Song[2];
        for (int i = 0; i < audioManager.songs.Length; i++)
        {
            var song = Child<Song>(root, "Song " + i);
            // Music and pad use 30-second clips on the music group, the two flourishes use the
            // flourish group, the ending flourish uses the premastered group, and the pulse stays
            // on music.
            song.music = Sound<SoundCollection>(song.gameObject, "Music", musicGroup, SongLength);
            song.pad = Sound<SoundCollection>(song.gameObject, "Pad", musicGroup, SongLength);
            song.flourish = Sound<SoundCollection>(song.gameObject, "Flourish", flourishGroup);
            song.flourish2 = Sound<SoundCollection>(song.gameObject, "Flourish 2", flourishGroup);
            song.endingFlourish = Sound<SoundCollection>(song.gameObject, "Ending Flourish", premasteredGroup);
            song.pulse = Sound<SoundCollection>(song.gameObject, "Pulse", musicGroup);
            // Only song index 1 syncs its flourishes to the beat; song 0 does not.
            song.syncFlourishesToBeat = i == 1;
            audioManager.songs[i] = song;
        }

        // The ambience loops; each part sets its own volume.
        waterSound = Child<WaterSound>(root, "Water");
        // Three looping flow layers are used, with peaks rising 1, 2 and 3 from low to high.
        waterSound.lowFlowSound = Sound<SoundCollection>(waterSound.gameObject, "Low Flow", soundEffectGroup, SoundLength, true);
        waterSound.mediumFlowSound = Sound<SoundCollection>(waterSound.gameObject, "Medium Flow", soundEffectGroup, SoundLength, true);
        waterSound.highFlowSound = Sound<SoundCollection>(waterSound.gameObject, "High Flow", soundEffectGroup, SoundLength, true);
        waterSound.lowFlowPeak = 1f;
        waterSound.mediumFlowPeak = 2f;
        waterSound.highFlowPeak = 3f;
        waterSound.minFlow = 1f;
        waterSound.minFlowWithConstant = 1f;
        waterSound.constantFlowMix = 1f;
        waterSound.flowIncreaseSmoothTime = 1f;
        waterSound.flowDecreaseSmoothTime = 1f;

        // Sound<T> requires a SoundCollection type, so WindSound, RainSound and BirdSound are
        // sound collections, built here as one-second loops.
        windSound = Sound<WindSound>(root, "Wind", soundEffectGroup, SoundLength, true);
        windSound.windSampleOffset = new Vector3(1f, 0f, 0f);
        windSound.gustWindStrength = 0.5f;
        windSound.detailWindStrength = 0.5f;
        windSound.fadeTime = 1f;

        rainSound = Sound<RainSound>(root, "Rain", soundEffectGroup, SoundLength, true);
        birdSound = Sound<BirdSound>(root, "Birds", soundEffectGroup, SoundLength, true);
    }

    /// <summary>A sound collection with one blank clip and one source.</summary>
    T Sound<T>(GameObject parent, string name, AudioMixerGroup group, float seconds = SoundLength, bool loop = false) where T : SoundCollection
    {
        // Makes a child object named for the sound, carrying component T.
        var sound = Child<T>(parent, name);
        // Holds exactly one clip, named like the sound and lasting the given seconds.
        sound.clips = new[] { Clip(name, seconds) };
        sound.audioGroup = group;
        sound.loop = loop;
        return sound;
    }

    partial void WireEnvironment()
    {
        // Two bands: the first half of the levels, then the rest through the ending.
        environment.songChangeLevelIndices = new[] { levels.Count / 2, levels.Count };
    }
}
