using UnityEngine;

/// <summary>
/// The one audio object that lives through scene loads: it plays the music, muted while the music
/// setting is off, and carries the listener to earsTransform, the camera the player looks through.
/// </summary>
public class AudioSingleton : MonoBehaviour
{
	public static AudioSingleton instance;

	public AudioSource music;

	/// <summary>
	/// The music of each scene, by the scene's build index.
	/// </summary>
	public AudioClip[] levelMusic;

	public Transform earsTransform;

	void Awake()
	{
		if (null != instance && this != instance)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		earsTransform = transform;
	}

	public AudioClip LoadMusicByLevel(int level)
	{
		if (levelMusic == null || level < 0 || level >= levelMusic.Length)
			return null;
		return levelMusic[level];
	}

	public void PlayMusic(AudioClip clip, bool loop)
	{
		music.clip = clip;
		music.loop = loop;
		music.Play();
	}

	void LateUpdate()
	{
		if (null != music)
			music.mute = ProjectSettingsUser.musicOff;

		if (null != earsTransform && transform != earsTransform)
			transform.position = earsTransform.position;
	}
}
