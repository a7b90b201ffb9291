using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound effects and hands music to MusicController. There is no audio output:
/// what would play is recorded (Played, Loops). Sounds are skipped while SaveData.SoundMuted is 1.
/// </summary>
public class AudioController : SingletonMonoBehaviour<AudioController>
{
	/// <summary>
	/// Every sound that played, oldest first.
	/// </summary>
	public List<string> Played = new List<string>();
	/// <summary>
	/// Looping sounds by name with their volume scale (0 to 1).
	/// </summary>
	public Dictionary<string, float> Loops = new Dictionary<string, float>();

	public static AudioController Main
	{
		get { return Instance; }
	}

	public void PlaySound(string soundName, bool loop = false)
	{
		if (SaveData.SoundMuted == 1)
			return;

		Played.Add(soundName);
		if (loop)
		{
			Loops[soundName] = 1.0f;
		}
	}

	/// <summary>
	/// Sets a looping sound's volume; a scale of 0 silences it and a positive scale keeps it
	/// playing at that volume.
	/// </summary>
	public void ScaleLoopVolume(string soundName, float scale)
	{
		scale = Mathf.Clamp01(scale);
		if (scale <= 0f || SaveData.SoundMuted == 1)
		{
			Loops.Remove(soundName);
		}
		else
		{
			Loops[soundName] = scale;
		}
	}

	public void PlayMusic(string musicName)
	{
		MusicController.Main.Play(musicName);
	}
}
