using UnityEngine;

/// <summary>
/// The music track: PlayMusic switches it, Mute silences it without forgetting it. Starts muted
/// when SaveData.MusicMuted is 1. There is no audio output; CurrentMusic and IsPlaying tell what
/// would be heard.
/// </summary>
public class MusicController : SingletonMonoBehaviour<MusicController>
{
	public string CurrentMusic;
	public bool Muted;

	public static MusicController Main
	{
		get { return Instance; }
	}

	public bool IsPlaying
	{
		get { return !Muted && !string.IsNullOrEmpty(CurrentMusic); }
	}

	protected override void Init()
	{
		Muted = SaveData.MusicMuted == 1;
	}

	public void Play(string musicName)
	{
		CurrentMusic = musicName;
	}

	public void Mute(bool mute)
	{
		Muted = mute;
	}
}
