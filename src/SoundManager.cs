/*
 * Persistent sound hub reached through static methods. Sounds are named by GameSound and looked up
 * linearly in soundDict, where the first match wins and a missing entry plays nothing. One 2D
 * AudioSource handles one-shots and loops, and a separate source carries menu music or wind.
 * Positional sounds are turned into attenuated 2D one-shots while a FollowPlayer exists.
 * StopMenuMusic starts a fade that Update carries out.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {
    [System.Serializable]
    public class GameSoundEntry {
        public GameSound gameSound;
        public AudioClip soundClip;
    }

	[SerializeField]
	private List<GameSoundEntry> soundDict;

	[SerializeField]
	private AudioSource audioSource2D;

	[SerializeField]
	private AudioSource menuMusic;

	[SerializeField]
	private AudioClip music;

	[SerializeField]
	private AudioClip wind;

    [SerializeField]
    private float attenuationFalloffStart;

    [SerializeField]
    private float attenuationFalloffEnd;

    [SerializeField]
    private AnimationCurve attenuationFalloffCurve;

	private static SoundManager soundManager;

	/// <summary>
	/// Static methods use this instance, so it must wake before any of them are called.
	/// </summary>
	private void Awake() {
		DontDestroyOnLoad(gameObject);
		soundManager = this;
	}

	/// <summary>
	/// Volumes of zero or less return at once. With a followed player, distance attenuation scales
	/// the volume. Without one, the clip plays as a 3D sound at pos.
	/// </summary>
	public static void PlaySoundAt(GameSound sound, Vector3 pos, float vol = 1f) {
        if (vol <= 0)
            return;

        FollowPlayer follow = FollowPlayer.Instance();
        if (follow != null) {
            PlaySound2D(sound, soundManager.Attenuate(follow.transform.position, pos) * vol);
        } else {
            foreach (GameSoundEntry entry in soundManager.soundDict) {
                if (entry.gameSound == sound) {
                    AudioSource.PlayClipAtPoint(entry.soundClip, pos, vol);
                    return;
                }
            }
        }
	}

    /// <summary>
    /// Uses only horizontal XZ distance. Example: start 10, end 30, distance 20 gives t = 0.5 and
    /// the curve's value at 0.5, while a distance of 5 gives 1.
    /// </summary>
    private float Attenuate(Vector3 listenerPos, Vector3 soundPos) {

        float distance = Vector2.Distance(new Vector2(listenerPos.x, listenerPos.z), new Vector2(soundPos.x, soundPos.z));
        if(distance < attenuationFalloffStart) {
            return 1;
        } else if (distance > attenuationFalloffEnd) {
            return 0;
        } else {
            float t = Mathf.InverseLerp(attenuationFalloffStart, attenuationFalloffEnd, distance);
            return attenuationFalloffCurve.Evaluate(t);
        }
    }

	public void PlayMenuSound(bool forward) {
		if (forward)
            PlaySound2D(GameSound.Menu_Forward);
		else
            PlaySound2D(GameSound.Menu_Back);
	}

	public void PlayMenuError() {
		PlaySound2D(GameSound.Menu_Error);
	}

	public static void PlayMenuSoundStatic(bool forward) {
		if (soundManager != null) {
			soundManager.PlayMenuSound(forward);
		}
	}

	public static void PlaySound2D(GameSound sound, float vol = 1f) {
        if (vol <= 0)
            return;
		foreach (GameSoundEntry entry in soundManager.soundDict) {
            if (entry.gameSound == sound) {
                soundManager.audioSource2D.loop = false;
                // PlayOneShot's volume multiplies the source volume. A volume left by PlayLoop2D
                // therefore also scales later one-shots.
                soundManager.audioSource2D.PlayOneShot(entry.soundClip, vol);
                return;
            }
        }
	}

    public static void PlayLoop2D(GameSound sound, float vol = 1f) {
        foreach (GameSoundEntry entry in soundManager.soundDict) {
            if (entry.gameSound == sound) {
                // Replaces the source's clip and volume and loops it until StopSound2D or the next
                // PlaySound2D clears the loop flag.
                soundManager.audioSource2D.clip = entry.soundClip;
                soundManager.audioSource2D.volume = vol;
                soundManager.audioSource2D.loop = true;
                soundManager.audioSource2D.Play();
                return;
            }
        }
    }

    public static void StopSound2D() {
        if (soundManager.audioSource2D.isPlaying) {
            soundManager.audioSource2D.Stop();
        }
    }

	public static void StopMenuMusic() {
		// Update fades the music out; PlayMenuMusic and PlayWindLoop cancel the fade.
		soundManager.fading = true;
	}

	/// <summary>
	/// Cancels any fade and swaps in the music clip. Playback restarts only if the source is not
	/// already playing.
	/// </summary>
	public static void PlayMenuMusic() {
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.music;
		if (!soundManager.menuMusic.isPlaying) {
			soundManager.menuMusic.Play();
		}
	}

	public static void PlayWindLoop() {
		soundManager.fading = false;
		soundManager.menuMusic.clip = soundManager.wind;
		if (!soundManager.menuMusic.isPlaying) {
			soundManager.menuMusic.Play();
		}
	}

	private bool fading;

	/// <summary>
	/// Volume falls by one unit per second, so a fade from 0.3 takes about 0.3 s. The source is
	/// then stopped and its volume reset to 0.3 for the next play.
	/// </summary>
	private void Update() {
		if (fading) {
			menuMusic.volume -= Time.deltaTime;
			if (menuMusic.volume <= 0) {
				menuMusic.Stop();
				menuMusic.volume = .3f;
				fading = false;
			}
		}
	}

}
