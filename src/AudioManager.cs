/*
 * Plays sound effects in response to game events, maps the sound and music settings onto mixer
 * volumes, and follows the song choice published by Environment. Awake stores the singleton and
 * subscribes handlers that play SoundCollections at world positions, some with haptics. Update
 * polls the settings every frame and, after a one-second delay, switches, fades or restarts songs.
 * MossGrow sounds are scheduled on the audio DSP clock, relying on the time pair captured by
 * SyncAudioFixedTime.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
	private void Awake()
	{
		AudioManager.instance = this;
		GameEvents.tilePressed.listener += this.TilePressed;
		GameEvents.tileHitBottom.listener += this.TilePressed;
		GameEvents.tileMove.listener += this.TileMove;
		GameEvents.mossGrow.listener += this.MossGrow;
		GameEvents.flowerGrow.listener += this.FlowerGrow;
		GameEvents.flowerBloom.listener += this.FlowerBloom;
		GameEvents.flowerDie.listener += this.FlowerDie;
		GameEvents.bigMossGrow.listener += this.BigMossGrow;
		GameEvents.levelComplete.listener += this.LevelComplete;
		GameEvents.puddleAbsorb.listener += this.PuddleAbsorb;
		GameEvents.levelTransition.listener += this.LevelTransition;
		GameEvents.gameStart.listener += this.GameStart;
		GameEvents.undo.listener += this.Undo;
	}

	/// <summary>
	/// Captures the game clock and DSP clock at the same moment so game times can be converted to
	/// DSP times.
	/// </summary>
	public void SyncAudioFixedTime()
	{
		this.syncedGameTime = Time.fixedTime;
		this.syncedDspTime = AudioSettings.dspTime;
	}

	private void GameStart()
	{
	}

	private void Undo(Tile tile, Vector3 pos)
	{
		this.undoSound.Play(pos, 1f, false, 0.0);
		// Haptics default to on when the setting is missing.
		if (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Haptics, 1) == 1)
		{
			Taptic.Selection();
		}
	}

	/// <summary>
	/// Also handles tiles hitting the bottom, played at half volume.
	/// </summary>
	private void TilePressed(Tile tile, Vector3 pos)
	{
		if (tile.type == Tile.Type.Rock)
		{
			this.rockSound.Play(pos, 0.5f, false, 0.0);
			return;
		}
		this.dirtSound.Play(pos, 0.5f, false, 0.0);
	}

	private void TileMove(Tile tile, Vector3 pos)
	{
		if (tile.type == Tile.Type.Rock)
		{
			this.rockSound.Play(pos, 1f, false, 0.0);
		}
		else
		{
			this.dirtSound.Play(pos, 1f, false, 0.0);
		}
		if (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Haptics, 1) == 1)
		{
			Taptic.Medium();
		}
	}

	private void MossGrow(Tile tile, Vector3 pos, float time)
	{
		// Converts a game time to a DSP start time: with syncedDspTime 100.0, syncedGameTime 20.0,
		// time 21.5 and delay 0.2, playback starts at 101.7.
		this.mossGrowSound.Play(pos, 1f, true, this.syncedDspTime + (time + this.mossGrowSound.delay - this.syncedGameTime));
	}

	private void FlowerGrow(Tile tile, Vector3 pos)
	{
		this.flowerGrowSound.Play(pos, 1f, false, 0.0);
		if (this.song != null)
		{
			this.song.PlayFlourish(pos);
		}
	}

	private void FlowerBloom(Tile tile, Vector3 pos)
	{
		this.flowerBloomSound.Play(pos, 1f, false, 0.0);
	}

	private void FlowerDie(Tile tile, Vector3 pos)
	{
		this.flowerDieSound.Play(pos, 1f, false, 0.0);
	}

	private void BigMossGrow(Tile tile, Vector3 pos)
	{
		this.bigMossGrowSound.Play(pos, 1f, false, 0.0);
	}

	private void PuddleAbsorb(Tile tile, Vector3 pos)
	{
		if (tile.type == Tile.Type.Rock && !tile.mossy)
		{
			this.rockPuddleSound.Play(pos, 1f, false, 0.0);
			return;
		}
		this.puddleSound.Play(pos, 1f, false, 0.0);
	}

	private void LevelComplete()
	{
	}

	private void LevelTransition()
	{
		this.levelTransitionSound.Play();
	}

	private void Update()
	{
		// A setting of 0 means off and maps to -80 dB, the mixer's floor; a missing key counts as
		// on.
		float newSoundEffectVolume = (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Sound, 1) != 0) ? 0f : -80f;
		float newMusicVolume = (SettingsManager.Instance.GetInt(SettingsManager.SaveKey.Music, 1) != 0) ? 0f : -80f;
		// Writes to the mixer only on change; since the fields start at 0, an enabled setting
		// leaves the mixer's own value untouched.
		if (newSoundEffectVolume != this.soundEffectVolume)
		{
			this.soundEffectVolume = newSoundEffectVolume;
			this.mixer.SetFloat("SoundEffectVolume", this.soundEffectVolume);
		}
		if (newMusicVolume != this.musicVolume)
		{
			this.musicVolume = newMusicVolume;
			this.mixer.SetFloat("MusicVolume", this.musicVolume);
			this.mixer.SetFloat("FlourishVolume", this.musicVolume);
			this.mixer.SetFloat("PremasteredVolume", this.musicVolume);
		}
		// The first frame only applies volumes and skips song handling.
		if (this.firstFrame)
		{
			this.firstFrame = false;
			return;
		}
		// t is never reset, so song handling waits one unscaled second after start and then runs
		// every frame, even while time is scaled to zero.
		this.t += Time.unscaledDeltaTime;
		if (this.t < 1f)
		{
			return;
		}
		// A new early song only fades out the current song; the replacement comes from the song
		// index below.
		if (Environment.Instance.earlySong != this.earlySongIndex)
		{
			this.earlySongIndex = Environment.Instance.earlySong;
			if (this.song != null)
			{
				this.song.FadeOut();
			}
		}
		if (Environment.Instance.song != this.songIndex)
		{
			this.songIndex = Environment.Instance.song;
			// -1 means no song and clears the reference without fading it.
			if (this.songIndex == -1)
			{
				this.song = null;
			}
			else
			{
				if (this.song != null)
				{
					this.song.FadeOutFlourishes();
				}
				// The index wraps, so index 5 with three songs picks songs[2].
				this.song = this.songs[this.songIndex % this.songs.Length];
				this.song.Play();
			}
		}
		if (this.song == null)
		{
			return;
		}
		// Restarts a stopped song only when both indices agree, it has music, and the last level
		// is not active.
		if (this.songIndex == this.earlySongIndex && this.song.music != null && !this.song.IsPlaying() && !LevelManager.Instance.onLastLevel)
		{
			this.song.Play();
		}
		this.song.UpdatePadMix();
	}

	public static AudioManager instance;

	public Song[] songs;

	/// <summary>
	/// Starts at -1 so the first Environment song always counts as a change.
	/// </summary>
	public int songIndex = -1;

	public int earlySongIndex = -1;

	public Song song;

	public SoundCollection puddleSound;

	public SoundCollection rockPuddleSound;

	public SoundCollection rockSound;

	public SoundCollection dirtSound;

	public SoundCollection mossGrowSound;

	public SoundCollection flowerGrowSound;

	public SoundCollection flowerBloomSound;

	public SoundCollection flowerDieSound;

	public SoundCollection bigMossGrowSound;

	public SoundCollection levelTransitionSound;

	public SoundCollection undoSound;

	public AudioMixer mixer;

	public double syncedGameTime;

	public double syncedDspTime;

	private float t;

	private bool firstFrame = true;

	private float soundEffectVolume;

	private float musicVolume;
}
