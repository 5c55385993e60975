using UnityEngine;

/// <summary>
/// Plays one looping ambience clip. Game keeps two and alternates between them when the ground
/// type's clip changes.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AmbienceManager : MonoBehaviour
{
	AudioSource audioSource;

	void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		audioSource.loop = true;
	}

	public AudioClip GetClip()
	{
		return audioSource.clip;
	}

	/// <summary>
	/// Starts the clip looping; the same clip already playing goes on, a null clip stops the sound.
	/// </summary>
	public void StartAmbience(AudioClip clip)
	{
		if(clip == audioSource.clip && audioSource.isPlaying)
		{
			return;
		}
		audioSource.Stop();
		audioSource.clip = clip;
		if(clip != null)
		{
			audioSource.Play();
		}
	}

	public void StopAmbience()
	{
		audioSource.Stop();
		audioSource.clip = null;
	}
}
